/*
 * Plays one intro slide: a background scrolls sideways while the galvis figure fades in, holds,
 * and then a run of lightning strikes steps the town sheet from frame 0 to frame 6 as the town and
 * mountains shake. Update runs a small state machine off one Timer, and Draw reads the state, the
 * timer's percent and townFrame to pick shake offsets, flicker frames and bolt frames. Reset
 * starts the sequence by setting the fade-in state and a 4000 ms timer.
 */
using GaltaVik;
using GaltaVik.Intro;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GaltaVik.Intro
{
    internal class IntroScreen7 : IntroScreen
    {
        private enum IntroScreen7State
        {
            FadeIn,
            Pause,
            LightningStrikes,
            Default
        }

        /// <summary>
        /// Moves FadeIn to Pause to LightningStrikes in Update; once in LightningStrikes it stays
        /// there.
        /// </summary>
        private IntroScreen7State currentState;

        private Texture2D galvis;

        private Texture2D background;

        private Texture2D mountains;

        private Texture2D town;

        private Texture2D lightning;

        private Texture2D foregroundMask;

        /// <summary>
        /// Only X changes: it drops 0.66 px per update and wraps by one background width, and Draw
        /// places a second copy one width to its right so the pair keeps spanning the view.
        /// </summary>
        private Vector2 flamesBGOffset;

        /// <summary>
        /// Steps in 0.2 increments during FadeIn and is fixed at 1 from Pause on.
        /// </summary>
        private float galvisOpacity;

        /// <summary>
        /// Row of the town sheet, 0 to 6; rows are 128 px high, so row n starts at y = 128n.
        /// </summary>
        private int townFrame;

        /// <summary>
        /// Row of the bolt sheet, 0 to 4, recomputed from the timer on each update during
        /// LightningStrikes.
        /// </summary>
        private int lightningFrame;

        private Timer stateTimer = new Timer();

        public IntroScreen7(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
        {
            lines = new string[6];
            lines[0] = "With the annihilation of God complete, nothing could";
            lines[1] = "stem the tide of Galvis's Hatred. And the planet";
            lines[2] = "was witness to the full force of his fury.";
            lines[3] = "Within seconds, millions of men and women were";
            lines[4] = "reduced to dust. And in the terrifying moments";
            lines[5] = "that followed, the entire world recognized its fate.";
        }

        public override void LoadContent()
        {
            galvis = content.Load<Texture2D>("Intro//Screen7/DestroyedTownGalvis");
            background = content.Load<Texture2D>("Intro//Screen7/GalvisEndingSmashBG");
            mountains = content.Load<Texture2D>("Intro//Screen7/DestroyedTownMountains");
            town = content.Load<Texture2D>("Intro//Screen7/DestroyedTownSheet");
            lightning = content.Load<Texture2D>("Intro//Screen7//DestroyedTownBoltSheet");
            foregroundMask = content.Load<Texture2D>("Intro//Screen1/foregroundMask");
            base.LoadContent();
        }

        public override void Reset()
        {
            currentState = IntroScreen7State.FadeIn;
            galvisOpacity = 0f;
            townFrame = 0;
            stateTimer.Play(4000f);
            base.Reset();
        }

        public override void Draw(GameTime gameTime)
        {
            // Shifts everything in this first batch down 32 px; the foreground mask and text are
            // drawn later in a batch without this offset.
            Matrix transformMatrix = Matrix.CreateTranslation(new Vector3(0f, 32f, 0f));
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, null, transformMatrix);

            graphicsDevice.Clear(GaltaVikGame.BlackColor);

            Rectangle destinationRectangle = new Rectangle(0, 0, background.Width, background.Height);
            spriteBatch.Draw(background, flamesBGOffset, destinationRectangle, AdjustedColor);
            spriteBatch.Draw(background, new Vector2(flamesBGOffset.X + background.Width, 0f), AdjustedColor);

            int shakeX = 0;
            int shakeY = 0;
            // Mountains shake in the last quarter of each 750 ms strike while frames remain, and
            // on every frame once the town reaches frame 6. Random.Next(n) returns 0 to n-1, so X
            // falls in -3..0 and Y in 0..2.
            if (currentState == IntroScreen7State.LightningStrikes && stateTimer.CounterPercent > 0.75f && townFrame < 6)
            {
                shakeX = -3 + GaltaVikGame.Random.Next(4);
                shakeY = GaltaVikGame.Random.Next(3);
            }
            else if (townFrame == 6)
            {
                shakeX = -3 + GaltaVikGame.Random.Next(4);
                shakeY = GaltaVikGame.Random.Next(3);
            }
            destinationRectangle = new Rectangle(shakeX, shakeY, background.Width, background.Height);
            spriteBatch.Draw(mountains, Vector2.Zero, destinationRectangle, AdjustedColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);

            spriteBatch.Draw(galvis, Vector2.Zero, AdjustedColor * galvisOpacity);

            int shownTownFrame = townFrame;
            shakeX = 0;
            shakeY = 0;
            // The town shakes on the same rule, and in that last quarter it shows the next row
            // while FlickerOn is set, previewing the frame Update switches to next; at townFrame 2
            // it alternates between rows 2 and 3.
            if (currentState == IntroScreen7State.LightningStrikes && stateTimer.CounterPercent > 0.75f)
            {
                if (townFrame < 6 && GaltaVikGame.FlickerOn)
                {
                    shownTownFrame = townFrame + 1;
                }
                shakeX = -3 + GaltaVikGame.Random.Next(4);
                shakeY = GaltaVikGame.Random.Next(3);
            }
            else if (townFrame == 6)
            {
                shakeX = -3 + GaltaVikGame.Random.Next(4);
                shakeY = GaltaVikGame.Random.Next(3);
            }
            Rectangle sourceRectangle = new Rectangle(0, shownTownFrame * 128, 432, 128);
            destinationRectangle = new Rectangle(shakeX, shakeY, background.Width, background.Height);
            spriteBatch.Draw(town, destinationRectangle, sourceRectangle, AdjustedColor);

            // The bolt shows in the first three quarters of each strike, the part without shaking,
            // and on every frame once the town has reached frame 6.
            if (currentState == IntroScreen7State.LightningStrikes && (stateTimer.CounterPercent <= 0.75f || townFrame == 6))
            {
                sourceRectangle = new Rectangle(0, lightningFrame * 128, 432, 128);
                spriteBatch.Draw(lightning, new Rectangle(0, 0, background.Width, background.Height), sourceRectangle, AdjustedColor);
            }

            spriteBatch.End();
            // A second batch with default settings and no translation puts the mask and text at
            // the screen origin, on top of the scene.
            spriteBatch.Begin();
            spriteBatch.Draw(foregroundMask, Vector2.Zero, AdjustedColor);
            DrawText();
            spriteBatch.End();
        }

        public override void Update(GameTime gameTime)
        {
            flamesBGOffset.X -= 0.66f;
            // Adding the width back instead of zeroing keeps any overshoot, so the scroll speed
            // stays even across the wrap.
            if (flamesBGOffset.X <= -background.Width)
            {
                flamesBGOffset.X += background.Width;
            }
            stateTimer.Update(gameTime);
            if (stateTimer.Complete)
            {
                // The 4000 ms fade ends at full opacity and starts a 1000 ms pause; the end of the
                // pause starts the strikes at town frame 0.
                if (currentState == IntroScreen7State.FadeIn)
                {
                    currentState = IntroScreen7State.Pause;
                    galvisOpacity = 1f;
                    stateTimer.Play(1000f);
                }
                else if (currentState == IntroScreen7State.Pause)
                {
                    currentState = IntroScreen7State.LightningStrikes;
                    townFrame = 0;
                    stateTimer.Play(750f);
                }
                else if (currentState == IntroScreen7State.LightningStrikes)
                {
                    // Each 750 ms strike advances the town one frame; after frame 6 the timer
                    // restarts at 1000 ms, so the final shaking, bolt-lit state repeats.
                    if (townFrame < 6)
                    {
                        townFrame++;
                        stateTimer.Play(750f);
                    }
                    else
                    {
                        stateTimer.Play(1000f);
                    }
                }
            }
            if (currentState == IntroScreen7State.FadeIn)
            {
                // Rounds the fade down to a multiple of 0.2: at 2600 of 4000 ms the percent is
                // 0.65, 0.65 % 0.2 is 0.05, so opacity is 0.6.
                galvisOpacity = stateTimer.CounterPercent - stateTimer.CounterPercent % 0.2f;
            }
            else if (currentState == IntroScreen7State.LightningStrikes)
            {
                // Cycles the five bolt rows about 3.6 times per strike: at half the strike, 18 ×
                // 0.5 = 9 and 9 % 5 = 4, so row 4.
                lightningFrame = (int)(18f * stateTimer.CounterPercent) % 5;
            }
            base.Update(gameTime);
        }
    }
}
