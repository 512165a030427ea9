/*
 * Plays a paged text intro. The whole screen fades in, then the entries of lines are revealed one
 * at a time in pages of three. A confirm press at the end of a page turns it; on the last line it
 * fades everything out and sets Complete. Reset starts the fade-in and zeroes the counters;
 * without it fadeState stays None and no line ever fades in. Subclasses fill lines and call
 * DrawText between their own Begin and End calls. opacity drives both the screen tint and the text
 * fade-out, while lineOpacity only covers the line being revealed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GaltaVik.Intro
{
    class IntroScreen : GameScreen
    {
		/// <summary>
		/// Brightness of the whole screen from 0 to 1. Reset sets it to 0 before the fade-in.
		/// </summary>
		private float opacity = 1.0f;

        protected enum FadeState
        {
            None,
            In,
            Out
        }
		 
		protected string[] lines;
		protected int currentLine;
		protected int currentPage;
		Timer fadeTimer = new Timer();
		float fadeInLength = 2000f;
		float fadeOutLength = 1000f;
		float lineOpacity;
		Timer lineFadeTimer = new Timer();
		float lineFadeInLength = 500f;
		/// <summary>
		/// While this runs, Update skips lineFadeTimer, which puts a 500 pause before the next line
		/// starts revealing.
		/// </summary>
		Timer lineDelay = new Timer();
		protected FadeState fadeState;
        protected SpriteFont smallFont;
        protected bool complete = false;
        Texture2D moreArrow;

		public bool Complete
		{
			get { return complete; }
		}
        public GaltaVikGame GaltaVikGame
        {
            get { return (GaltaVikGame)game; }
        }

		protected Color AdjustedColor
		{
			// Grey at the current opacity with full alpha, so tinted sprites darken toward black
			// rather than turning transparent. Opacity 0.5 gives (0.5, 0.5, 0.5, 1).
			get { return new Color(opacity, opacity, opacity, 1); }
		}

        public IntroScreen(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch) 
        {
        }

        public override void LoadContent()
        {
            smallFont = Content.Load<SpriteFont>("DialogFont");
            smallFont.Spacing = 1;
			moreArrow = Content.Load<Texture2D>("Menu//MoreArrow");
            base.LoadContent();
        }

        public virtual void Reset()
        {
            complete = false;
            currentPage = 0;
            currentLine = 0;

            opacity = 0.0f;
			fadeState = FadeState.In;
			fadeTimer.Play(fadeInLength);

			lineFadeTimer.Stop();
			lineOpacity = 0;
        }

        protected void DrawText()
        {
            for (int i = 0; i < 3; i++)
            {

                int lineNum = currentPage * 3 + i;

                if (lineNum < lines.Length)
                {
                    Color color = Color.White;
					Vector2 position = new Vector2(42, 170 + i * 16);

					if (lineNum == currentLine)
					{
						color = Color.White * lineOpacity;
					}

					if (fadeState == FadeState.Out)
					{
						color = Color.White * opacity;
					}

					if (lineNum <= currentLine)
						spriteBatch.DrawString(smallFont, lines[lineNum], position, color);
                }
            }

			// The arrow appears only when no line is fading and no screen fade is running, which
			// is when the screen is waiting for confirm.
			if (!lineFadeTimer.Running)
			{
				if (fadeState == FadeState.None)
				{
					spriteBatch.Draw(moreArrow, new Vector2(204, 214), null,
						Color.Yellow, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipVertically, 0.0f);
				}
			}
		}

        public override void Update(GameTime gameTime)
        {
			if (fadeTimer.Running)
			{
				fadeTimer.Update(gameTime);

				if (fadeState == FadeState.In)
				{
					opacity = fadeTimer.CounterPercent;

					// The first line starts revealing once the screen is three quarters faded in.
					// The Running check stops it from restarting every frame.
					if (opacity > 0.75f && !lineFadeTimer.Running)
					{
						lineFadeTimer.Play(lineFadeInLength);
					}

					if (!fadeTimer.Running)
					{
						fadeState = FadeState.None;
						opacity = 1.0f;
					}
				}

				else if (fadeState == FadeState.Out)
				{
					opacity = 1.0f - fadeTimer.CounterPercent;

					if (!fadeTimer.Running)
					{
						complete = true;
						opacity = 0;
					}
				}
			}

			// A running delay freezes the line fade. The next line's timer, already started, only
			// advances once the delay ends.
			if (lineDelay.Running)
			{
				lineDelay.Update(gameTime);
			}
			
			else if (lineFadeTimer.Running)
			{
				lineFadeTimer.Update(gameTime);
				lineOpacity = lineFadeTimer.CounterPercent;

				if (lineFadeTimer.Complete)
				{
					// Within a page, move on to the next line; at a page's third line, stay and
					// wait for confirm. For example, currentLine 1 goes on to 2, but at 2 (2 + 1)
					// % 3 == 0, so it holds with lineOpacity at 1.
					if ((currentLine + 1) % 3 != 0)
					{
						currentLine++;
						lineFadeTimer.Play(lineFadeInLength);
						lineOpacity = 0f;
						
						lineDelay.Play(500f);
					}

					else
					{
						lineOpacity = 1f;
					}
				}
			}

			// Input is ignored during the fade-out so it cannot be restarted.
			if (fadeState != FadeState.Out)
			{
				if (InputManager.ButtonJustPressed(GaltaVik.GaltaVikGame.Settings.ConfirmButton) || InputManager.KeyJustPressed(GaltaVik.GaltaVikGame.Settings.ConfirmKeys))
                {
                    // Confirm on the last line starts the fade-out. At a page end it turns the
                    // page and starts the next line. Mid-page it does nothing.
                    if (currentLine == lines.Length - 1)
                    {
						fadeState = FadeState.Out;
						fadeTimer.Play(fadeOutLength);
						
                    }

                    else if ((currentLine + 1) % 3 == 0)
                    {
                        currentPage++;
                        currentLine++;
						lineFadeTimer.Play(lineFadeInLength);
						lineOpacity = 0f;
                    }
                }
			}
            base.Update(gameTime);
        }
    }
}
