/*
 * Shows the closing credits as a column of text that scrolls upward, followed by a title image,
 * then waits for confirmation. Update raises the content by a third of a pixel per frame until
 * scrollPosition passes -800. It then switches to the TheEnd state and marks the screen complete
 * when confirm is pressed on a pad or keyboard. Draw lays every line out in unscrolled coordinates
 * and lets a translation matrix built from scrollPosition move the whole batch. Reset restores
 * both the state and the starting offset.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace GaltaVik.Intro
{
	class IntroScreen10 : IntroScreen
	{
        // the current state of the intro screen
        private IntroScreen10State currentState;
        /// <summary>
        /// Credits while scrolling, TheEnd once the scroll limit is reached; only TheEnd draws the
        /// continue prompt and accepts input.
        /// </summary>
        enum IntroScreen10State
        {
            // display the credits
            Credits,
            // display "the end"
            TheEnd
        }

        /// <summary>
        /// Vertical offset applied to all credit content. It starts at 250, so the first line
        /// appears part way down the screen, and it falls by a third per Update, reaching -800
        /// after about 3150 updates ((250 + 800) * 3).
        /// </summary>
        private float scrollPosition = 250;

        Texture2D theEnd;

        public IntroScreen10(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
			: base(game, graphicsDevice, content, spriteBatch)
		{
		}

		public override void LoadContent()
		{
            // Loaded once and drawn beneath the last credit line.
            this.theEnd = Content.Load<Texture2D>(@"Intro//Screen10/TheEnd");

			base.LoadContent();
		}

		/// <summary>
		/// Reset animations (after a button press restart)
		/// </summary>
		public override void Reset()
		{
            this.currentState = IntroScreen10State.Credits;
            // Matches the field initializer, so a restarted screen scrolls from the same starting
            // point.
            this.scrollPosition = 250;
			base.Reset();
		}

		/// <summary>
		/// Draw the intro screen
		/// </summary>
		/// <param name="gameTime"></param>
		public override void Draw(GameTime gameTime)
		{
            // Rounding the offset to whole pixels keeps the text from shimmering as the fractional
            // value changes; for example, 249.67 draws at 250.
            Matrix matrix = Matrix.CreateTranslation(new Vector3(0, (float)Math.Round(scrollPosition, 0), 0));
            // Passing the matrix as the batch transform means every draw below can use fixed
            // layout coordinates and still scroll together.
            this.SpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, null, matrix);

			this.graphicsDevice.Clear(GaltaVikGame.BlackColor);

            #region credits
            // Layout cursor in the text column at x 150; each name advances one lineY, and each
            // section ends with a wider gap.
            Vector2 line = new Vector2(150, 00);
            float lineY = 16;

            this.spriteBatch.DrawString(this.smallFont, "Game Design:", line, Color.Yellow);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Alan Morrow", line, Color.White);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Ben Carter", line, Color.White);
            // A four-line gap separates one section from the next; the same step follows each
            // later section.
            line.Y += lineY * 4;

            this.spriteBatch.DrawString(this.smallFont, "Art & Animation:", line, Color.Yellow);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Ben Carter", line, Color.White);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Carl Dunning", line, Color.White);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Alan Morrow", line, Color.White);
            line.Y += lineY * 4;

            this.spriteBatch.DrawString(this.smallFont, "Programming:", line, Color.Yellow);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Alan Morrow", line, Color.White);
            line.Y += lineY * 4;

            this.spriteBatch.DrawString(this.smallFont, "Music & Sound:", line, Color.Yellow);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Alan Morrow", line, Color.White);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Ben Carter", line, Color.White);
            line.Y += lineY * 4;

            this.spriteBatch.DrawString(this.smallFont, "TiledLib:", line, Color.Yellow);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Dale Easton", line, Color.White);
            line.Y += lineY * 4;

            this.spriteBatch.DrawString(this.smallFont, "Special Thanks:", line, Color.Yellow);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Eric Fallon", line, Color.White);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Frank Gibbs", line, Color.White);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Gina Morrow", line, Color.White);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Hank Irwin", line, Color.White);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Ivan Jessup", line, Color.White);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Jack Morrow", line, Color.White);
            line.Y += lineY * 4;

            this.spriteBatch.DrawString(this.smallFont, "PC Beta Testers:", line, Color.Yellow);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Eric Fallon", line, Color.White);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Kyle Lawson", line, Color.White);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Lena Marsh", line, Color.White);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Mark Norris", line, Color.White);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Nate Jessup", line, Color.White);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Owen Parks", line, Color.White);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Paul Quinn", line, Color.White);
            line.Y += lineY;
            this.spriteBatch.DrawString(this.smallFont, "Ray Stokes", line, Color.White);
            line.Y += lineY * 2;

            this.spriteBatch.DrawString(this.smallFont, "And You!", line, Color.White);
            // A six-line gap separates the last line from the title image.
            line.Y += lineY * 6;
            #endregion
            // The image is placed 10 pixels right of the text column.
            line.X += 10;
            spriteBatch.Draw(this.theEnd, line, Color.White);

            // draw the press A to continue if fully scrolled
            if (this.currentState == IntroScreen10State.TheEnd)
            {
                // The prompt starts 20 pixels left of the image, which is 10 left of the text
                // column, and six lines below the image's top edge.
                line.X -= 20;
                line.Y += lineY * 6;
                this.spriteBatch.DrawString(this.smallFont, "Press \"A\" To Continue", line, Color.Yellow);
            }

            this.spriteBatch.End();
		}

		/// <summary>
		/// Update logic
		/// </summary>
		/// <param name="gameTime"></param>
		public override void Update(GameTime gameTime)
		{
            // keep scrolling the credits
            if (this.scrollPosition >= -800)
            {
                // The scroll continues while scrollPosition is at least -800, so the first value
                // below that limit stops the scroll and enables input.
                this.scrollPosition -= 1f / 3;
            }
            else
            {
                // take input to end
                this.currentState = IntroScreen10State.TheEnd;
                // Input is checked only in the branch that runs after scrolling has finished, so
                // an earlier press is ignored.
                if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton)
                    || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
                {
                    // Sets the base flag that marks this screen as finished.
                    this.complete = true;
                }
            }
		}
	}
}
