/*
 * Plays the player's death sequence. It hides the HUD and starts the death music, then spins the
 * player in place while Standing. On a timer it moves through Kneeling, Down and Fading to Done,
 * while a maroon overlay and then a black overlay build up over the screen. Once Done, it shows a
 * continue prompt, waits for the confirm button or key, then ends and returns to the title screen.
 * LoadContent must run before BeginEvent and Draw, because they use the textures and music it
 * creates.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GaltaVik.Events
{
    public class PlayerDeath : Event
    {
        public enum PlayerDeathState
        {
            Standing,
            Kneeling,
            Down,
            Fading,
            Done
        }

        private PlayerDeathState deathState;
        private SoundEffectInstance deathMusic;
        private Texture2D redTexture, blackTexture;
        /// <summary>
        /// These are overlay strengths from 0 to 1. colorizeAmt stops at 0.8, and blackAmt only
        /// starts to rise once colorizeAmt reaches 0.8.
        /// </summary>
        private float colorizeAmt, blackAmt;

        public PlayerDeathState DeathState
        {
            get { return deathState; }
        }

        public override bool Asynchronous
        {
            get { return false; }
        }

        private Timer stateTimer = new Timer();
        /// <summary>
        /// Each state's length comes from this value: Standing 1.5x (1500), Kneeling 1x (1000), and
        /// Down and Fading 2x each (2000).
        /// </summary>
        private float baseStateLength = 1000;

        private Timer spinTimer = new Timer();
        /// <summary>
        /// This is the interval between facing changes while Standing.
        /// </summary>
        private float spinLength = 150;

        private Timer FadeTimer = new Timer();

        public PlayerDeath(FieldScreen fieldScreen)
            : base(fieldScreen)
        {

        }

        public override void LoadContent()
        {
            // These 1x1 textures are stretched over the whole viewport in Draw to act as
            // full-screen tints.
            redTexture = new Texture2D(fieldScreen.GraphicsDevice, 1, 1);
            redTexture.SetData(new Color[] { Color.Maroon });
            blackTexture = new Texture2D(fieldScreen.GraphicsDevice, 1, 1);
            blackTexture.SetData(new Color[] { Color.Black });
            deathMusic = fieldScreen.Content.Load<SoundEffect>("GameOverNoIntro").CreateInstance();
            base.LoadContent();
        }

        public override void BeginEvent()
        {
            fieldScreen.Player.ColorizeAmt = 0.0f;
            colorizeAmt = 0.0f;
            blackAmt = 0.0f;
            fieldScreen.ShowHUD = false;
            deathState = PlayerDeathState.Standing;
            // Standing's longer timer leaves time for several spins before the player kneels.
            stateTimer.Play(baseStateLength * 1.5f);
            GaltaVikGame.PlayBGMusic(deathMusic);
            spinTimer.Play(spinLength);
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            stateTimer.Update(gameTime);
            // Each update adds 0.007. colorizeAmt reaches 0.8 after about 115 updates, and
            // blackAmt then needs about 143 more to reach 1.
            fieldScreen.Player.ColorizeAmt = Math.Min(fieldScreen.Player.ColorizeAmt + 0.007f, 1.0f);
            colorizeAmt = Math.Min(colorizeAmt + 0.007f, 0.80f);
            if (colorizeAmt >= 0.8f)
                blackAmt = Math.Min(blackAmt + 0.007f, 1.0f);

            // Each completed timer moves the sequence one state forward and restarts the timer
            // with the new state's length. The move from Fading to Done starts no timer, so Done
            // lasts until confirm is pressed.
            if (stateTimer.Complete)
            {
                if (deathState == PlayerDeathState.Standing)
                {
                    fieldScreen.Player.Kneel();
                    stateTimer.Play(baseStateLength);
                    deathState = PlayerDeathState.Kneeling;
                }
                else if (deathState == PlayerDeathState.Kneeling)
                {
                    fieldScreen.Player.PutFaceDown();
                    stateTimer.Play(baseStateLength * 2.0f);
                    deathState = PlayerDeathState.Down;
                }
                else if (deathState == PlayerDeathState.Down)
                {
                    deathState = PlayerDeathState.Fading;
                    stateTimer.Play(baseStateLength * 2.0f);
                }
                else if (deathState == PlayerDeathState.Fading)
                {
                    deathState = PlayerDeathState.Done;
                }
            }

            if (deathState == PlayerDeathState.Done)
            {
                // This forces full black even if Done comes before the per-update increments reach
                // 1.
                blackAmt = 1.0f;

                // Confirm input is only checked once the sequence is Done, so the death animation
                // cannot be skipped.
                if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton) ||
                    InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
                {
                    EndEvent();
                    fieldScreen.GaltaVikGame.ReturnToTitleScreen();
                }
            }
            else if (deathState == PlayerDeathState.Standing)
            {
                spinTimer.Update(gameTime);
                if (spinTimer.Complete)
                {
                    // Facing cycles Down, Left, Up, Right and back to Down, one step per spin
                    // interval.
                    if (fieldScreen.Player.Direction == AvatarDirection.Down)
                        fieldScreen.Player.Direction = AvatarDirection.Left;
                    else if (fieldScreen.Player.Direction == AvatarDirection.Left)
                        fieldScreen.Player.Direction = AvatarDirection.Up;
                    else if (fieldScreen.Player.Direction == AvatarDirection.Up)
                        fieldScreen.Player.Direction = AvatarDirection.Right;
                    else if (fieldScreen.Player.Direction == AvatarDirection.Right)
                        fieldScreen.Player.Direction = AvatarDirection.Down;

                    // The sprite sheet is refreshed so the new facing shows.
                    fieldScreen.Player.UpdateSpriteSheet();
                    spinTimer.Play(spinLength);
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            fieldScreen.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            fieldScreen.SpriteBatch.Draw(redTexture, 
                new Rectangle(0, 0, fieldScreen.GraphicsDevice.Viewport.Width, fieldScreen.GraphicsDevice.Viewport.Height), 
                new Color(new Vector4(colorizeAmt)));

            if (blackAmt > 0.0f)
            {
                fieldScreen.SpriteBatch.Draw(blackTexture,
                    new Rectangle(0, 0, fieldScreen.GraphicsDevice.Viewport.Width, fieldScreen.GraphicsDevice.Viewport.Height),
                    new Color(new Vector4(blackAmt)));
            }

            // GAME OVER appears once the black overlay is past half strength.
            if (blackAmt > 0.5f)
            {
                fieldScreen.DrawCenteredString("GAME OVER", 90, Color.Yellow);
            }

            if (deathState == PlayerDeathState.Done)
            {
                // The prompt depends on whether a controller is available. The keyboard prompt
                // names the first configured confirm key.
                if (InputManager.ControllerAvailable)
                    fieldScreen.DrawCenteredString("Press \"A\" to continue", 150, Color.White);
                else
                    fieldScreen.DrawCenteredString("Press the \""+GaltaVikGame.Settings.ConfirmKeys[0]+"\" key to continue", 140, Color.White);
            }

            fieldScreen.SpriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
