/*
 * Plays an intro scene of narration over a background and three foreground images joined by
 * cross-fades. A single timer drives a five-step state machine. Reset starts Part1 for 3000 ms,
 * and each time the timer completes, Update moves to the next state with a 1500 ms timer, so Part3
 * is reached 9000 ms after Reset. Draw picks which foreground images to show, and how opaque they
 * are, from the current state and the timer's progress. It layers the background, the foreground,
 * a mask and the narration text.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GaltaVik.Intro
{
    /// <summary>
    /// IntroScreen 5: the capture and sentencing of Galvis.
    /// </summary>
    class IntroScreen5 : IntroScreen
    {
        #region Enums

        /// <summary>
        /// States advance in declaration order; each cross-fade state blends the Part images on
        /// either side of it.
        /// </summary>
        private enum IntroScreen5State : int
        {
            Part1 = 0,
            CrossFade1,
            Part2,
            CrossFade2,
            Part3
        }

        #endregion

        #region Declarations

        /// <summary>
        /// Times the current state; its CounterPercent sets the blend during cross-fades.
        /// </summary>
        private Timer stateTimer = new Timer();

        //content
        private Texture2D arrestBG;
        private Texture2D arrestFG1;
        private Texture2D arrestFG2;
        private Texture2D arrestFG3;
        private Texture2D foregroundMask;

        //progress
        private IntroScreen5State state;

        #endregion

        public IntroScreen5(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content,spriteBatch)
        {
            // Six narration lines stored in the inherited lines array.
            this.lines = new string[6];
            this.lines[0] = "With the betrayal of General Tarkan, Galvis's army";
            this.lines[1] = "was routed. Beaten and humiliated, the evil knight";
            this.lines[2] = "was finally captured.";
            this.lines[3] = "As a false show of benevolence, The King of Camelia";
            this.lines[4] = "declared that Galvis was insane and should be spared";
            this.lines[5] = "execution. He was sentenced to life in prison...";
        }

        public override void LoadContent()
        {
            this.arrestBG = this.content.Load<Texture2D>(@"Intro//Screen5//ArrestBG");
            this.arrestFG1 = this.content.Load<Texture2D>(@"Intro//Screen5//arrestFG1");
            this.arrestFG2 = this.content.Load<Texture2D>(@"Intro//Screen5//arrestFG2");
            this.arrestFG3 = this.content.Load<Texture2D>(@"Intro//Screen5//arrestFG3");
            // The mask is loaded from the Screen1 folder rather than Screen5, so this screen
            // shares that asset.
            this.foregroundMask = this.content.Load<Texture2D>(@"Intro//Screen1/foregroundMask");

            base.LoadContent();
        }

        public override void Reset()
        {
            // Every playback starts on Part1 with a longer 3000 ms hold before the first
            // cross-fade.
            this.stateTimer.Play(3000f);
            this.state = IntroScreen5State.Part1;

            base.Reset();
        }

        public override void Draw(GameTime gameTime)
        {
            this.spriteBatch.Begin();

            this.graphicsDevice.Clear(GaltaVikGame.BlackColor);

            // startY is 0, so the second and third foreground images are drawn at the origin, the
            // same as the first.
            float startY = 0f;

            // Layers go background, then the foreground for the current state, then the mask, then
            // the text, each drawn over the one before.
            this.spriteBatch.Draw(this.arrestBG, Vector2.Zero, null, this.AdjustedColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);

            if (this.state == IntroScreen5State.Part1)
            {
                this.spriteBatch.Draw(this.arrestFG1, Vector2.Zero, null, this.AdjustedColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
            }
            else if (this.state == IntroScreen5State.CrossFade1)
            {
                // The outgoing image is scaled by 1 - CounterPercent and the incoming one by
                // CounterPercent, so their weights always add to one; at 0.25, arrestFG1 shows at
                // 0.75 and arrestFG2 at 0.25.
                this.spriteBatch.Draw(this.arrestFG1, Vector2.Zero, null, this.AdjustedColor * (1f-this.stateTimer.CounterPercent), 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                this.spriteBatch.Draw(this.arrestFG2, new Vector2(0f, startY), null, this.AdjustedColor * this.stateTimer.CounterPercent, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
            }
            else if (this.state == IntroScreen5State.Part2)
            {
                this.spriteBatch.Draw(this.arrestFG2, new Vector2(0f, startY), null, this.AdjustedColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
            }
            else if (this.state == IntroScreen5State.CrossFade2)
            {
                this.spriteBatch.Draw(this.arrestFG2, Vector2.Zero, null, this.AdjustedColor * (1f - this.stateTimer.CounterPercent), 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                this.spriteBatch.Draw(this.arrestFG3, new Vector2(0f, startY), null, this.AdjustedColor * this.stateTimer.CounterPercent, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
            }
            else if (this.state == IntroScreen5State.Part3)
            {
                this.spriteBatch.Draw(this.arrestFG3, new Vector2(0f, startY), null, this.AdjustedColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
            }
            this.spriteBatch.Draw(this.foregroundMask, Vector2.Zero, null, this.AdjustedColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
            this.DrawText();

            this.spriteBatch.End();
        }

        public override void Update(GameTime gameTime)
        {
            if (this.stateTimer.Running)
            {
                this.stateTimer.Update(gameTime);
                // Each completion starts a 1500 ms timer for the next state.
                if (this.stateTimer.Complete)
                {
                    if (this.state == IntroScreen5State.Part1)
                    {
                        this.stateTimer.Play(1500f);
                        this.state = IntroScreen5State.CrossFade1;
                    }
                    else if (this.state == IntroScreen5State.CrossFade1)
                    {
                        this.stateTimer.Play(1500f);
                        this.state = IntroScreen5State.Part2;
                    }
                    else if (this.state == IntroScreen5State.Part2)
                    {
                        this.stateTimer.Play(1500f);
                        this.state = IntroScreen5State.CrossFade2;
                    }
                    else if (this.state == IntroScreen5State.CrossFade2)
                    {
                        this.stateTimer.Play(1500f);
                        this.state = IntroScreen5State.Part3;
                    }
                }
            }

            base.Update(gameTime);
        }
    }
}
