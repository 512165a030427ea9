/*
 * Teleports the player to another map in five timed stages. A 1500 ms warp-in spins and flickers
 * the player under a flash effect, then comes a 250 ms pause and a 500 ms reversed animation with
 * the player hidden. A 500 ms fade-out ends in LoadMap, and a 500 ms fade-in follows. stateTimer
 * drives the stages, with each stage's completion setting up the next, while spinTimer turns the
 * player on its own schedule. The destination comes from XML or from the public two-argument
 * BeginEvent.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;
using GaltaVik.Effects;

namespace GaltaVik.Events
{
    public class Warp : Event
    {
        #region VarsConst
        /// <summary>
        /// Listed in the order Update steps through them.
        /// </summary>
        private enum WarpState { Teleport1, TeleportPause, Teleport2, FadeOut, FadeIn };

        private FlashEffect flashEffect;
        protected string mapName;
        private int startPointID;

        private Timer stateTimer = new Timer();
        private Timer spinTimer = new Timer();
        /// <summary>
        /// Milliseconds between the player's direction changes while spinning.
        /// </summary>
        private float spinLength = 150f;

        private SpriteAnimation warpAnimation;
        private WarpState currentState;

        #endregion

        #region Constructors
        public Warp(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }
        #endregion

        /// <summary>
        /// Must run before BeginEvent, which installs flashEffect as the screen effect and
        /// overwrites the color, frequency and max opacity set here.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            flashEffect = new FlashEffect(fieldScreen);
            flashEffect.Initialize();
            flashEffect.Frequency = 60f;
            flashEffect.MinOpacity = 0.25f;
            flashEffect.MaxOpacity = 1f;
            flashEffect.Color = new Color(255, 192, 192);
            flashEffect.BlendState = BlendState.Additive;
        }

        public override void LoadContent()
        {
            warpAnimation = new SpriteAnimation(fieldScreen,
                "SpellSprites//WarpMagic1", 64, 128, 500, 10);
            base.LoadContent();
        }

        #region Methods
        /// <summary>
        /// Lets callers start a warp to any map and start point without XML. It resets the stage to
        /// Teleport1 and the screen to full opacity.
        /// </summary>
        public void BeginEvent(string mapName, int startPointID)
        {
            this.mapName = mapName;
            this.startPointID = startPointID;

            currentState = WarpState.Teleport1;
            stateTimer.Play(1500);
            fieldScreen.Opacity = 1f;

            fieldScreen.CurrentEffect = flashEffect;
            flashEffect.MinOpacity = 0.25f;
            flashEffect.MaxOpacity = 0.8f;
            flashEffect.Color = new Color(255, 128, 192);
            flashEffect.Frequency = 90f;

            warpAnimation.Enabled = true;
            warpAnimation.StartFrame = 0;
            warpAnimation.EndFrame = 9;
            // Tying the animation length to the stage timer makes frames 0 to 9 finish together
            // with Teleport1.
            warpAnimation.AnimLength = stateTimer.Duration;
            warpAnimation.Play();

            spinTimer.Play(spinLength);

            // Centres the warp sprite horizontally over the player and aligns their bottom edges.
            // A 32 by 48 player under the 64 by 128 sprite gives an offset of (-16, -80).
            warpAnimation.Position = fieldScreen.Player.Position +
                new Vector2(
                    (fieldScreen.Player.SpriteWidth - warpAnimation.SpriteWidth) / 2,
                    (fieldScreen.Player.SpriteHeight - warpAnimation.SpriteHeight)
                );
            GaltaVikGame.SoundEffectManager.PlaySound("WarpSpell1");

            base.BeginEvent();
        }

        public override void BeginEvent()
        {
            // A start request while a warp is already running is ignored.
            if (running)
                return;

            this.BeginEvent(mapName, startPointID);
            base.BeginEvent();
        }

        public override void LoadXML(XElement node)
        {
            mapName = node.Attribute("MapName").Value;
            startPointID = int.Parse(node.Attribute("StartPointID").Value);
        }

        public override void Update(GameTime gameTime)
        {
            stateTimer.Update(gameTime);

            // Each completion picks the next stage and restarts stateTimer for it; the fade-in's
            // completion ends the event.
            if (stateTimer.Complete)
            {
                if (currentState == WarpState.Teleport1)
                {
                    fieldScreen.Player.Direction = AvatarDirection.Down;
                    fieldScreen.Player.UpdateSpriteSheet();
                    currentState = WarpState.TeleportPause;
                    stateTimer.Play(250);
                }
                else if (currentState == WarpState.TeleportPause)
                {
                    currentState = WarpState.Teleport2;
                    stateTimer.Play(500);

                    // Teleport2 plays the same frames backwards, 9 down to 0, over its 500 ms.
                    warpAnimation.StartFrame = 9;
                    warpAnimation.EndFrame = 0;
                    warpAnimation.AnimLength = stateTimer.Duration;
                    warpAnimation.Play();

                    GaltaVikGame.SoundEffectManager.PlaySound("WarpSpell2");

                    spinTimer.Play(spinLength);
                }
                else if (currentState == WarpState.Teleport2)
                {
                    currentState = WarpState.FadeOut;
                    stateTimer.Play(500);
                    fieldScreen.CurrentEffect = null;
                }
                else if (currentState == WarpState.FadeOut)
                {
                    // The player was hidden through Teleport2 and is made visible again. The
                    // screen is fully transparent when LoadMap swaps the map.
                    fieldScreen.Player.Opacity = 1f;
                    fieldScreen.Opacity = 0f;
                    fieldScreen.LoadMap(mapName, startPointID);
                    currentState = WarpState.FadeIn;
                    stateTimer.Play(500);
                }
                else if (currentState == WarpState.FadeIn)
                {
                    fieldScreen.Opacity = 1f;
                    EndEvent();
                }
            }
            else
            {
                if (currentState == WarpState.Teleport1 || currentState == WarpState.Teleport2)
                {
                    warpAnimation.Update(gameTime);

                    SpinPlayer(gameTime);

                    if (currentState == WarpState.Teleport2)
                        fieldScreen.Player.Opacity = 0f;
                    else
                        FlickerPlayer();
                }
                else if (currentState == WarpState.TeleportPause)
                {
                    FlickerPlayer();
                }

                // 250 ms into the 500 ms fade-out gives opacity 0.5; the fade-in runs the same
                // ramp upwards.
                if (currentState == WarpState.FadeOut)
                    fieldScreen.Opacity = 1f - stateTimer.CounterPercent;
                else if (currentState == WarpState.FadeIn)
                    fieldScreen.Opacity = stateTimer.CounterPercent;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Shows or hides the player in step with the game-wide flicker flag.
        /// </summary>
        private void FlickerPlayer()
        {
            fieldScreen.Player.Opacity = fieldScreen.GaltaVikGame.FlickerOn ? 1 : 0;
        }

        /// <summary>
        /// Every spinLength ms turns the player Down to Left to Up to Right and back to Down. A
        /// direction outside these four is left unchanged, but the timer still restarts.
        /// </summary>
        private void SpinPlayer(GameTime gameTime)
        {
            spinTimer.Update(gameTime);
            if (spinTimer.Complete)
            {
                if (fieldScreen.Player.Direction == AvatarDirection.Down)
                    fieldScreen.Player.Direction = AvatarDirection.Left;
                else if (fieldScreen.Player.Direction == AvatarDirection.Left)
                    fieldScreen.Player.Direction = AvatarDirection.Up;
                else if (fieldScreen.Player.Direction == AvatarDirection.Up)
                    fieldScreen.Player.Direction = AvatarDirection.Right;
                else if (fieldScreen.Player.Direction == AvatarDirection.Right)
                    fieldScreen.Player.Direction = AvatarDirection.Down;

                fieldScreen.Player.UpdateSpriteSheet();
                spinTimer.Play(spinLength);
            }
        }

        /// <summary>
        /// The batch is begun and ended every frame, but the warp sprite is drawn only in the two
        /// animation stages.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            fieldScreen.BeginSpriteBatch(null, BlendState.AlphaBlend);
            if (currentState == WarpState.Teleport1 || currentState == WarpState.Teleport2)
            {
                warpAnimation.Draw(gameTime);
            }
            fieldScreen.SpriteBatch.End();
            base.Draw(gameTime);
        }

        #endregion
    }
}
