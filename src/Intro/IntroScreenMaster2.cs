/*
 * Plays two intro screens one after another and draws a skip hint above whichever is current. When
 * the current screen completes, the master moves to the next one or pops itself after the last.
 * Start or a back key pops it at any time. OnPush resets every screen and returns to the first, so
 * pushing it again replays the intro.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using System.Threading;

namespace GaltaVik.Intro
{
    class IntroScreenMaster2 : GameScreen
    {
        private IntroScreen[] introScreens;
        private int currentScreenIndex;
        private IntroScreen CurrentIntroScreen { get { return introScreens[currentScreenIndex]; } }
        private SpriteFont tinyFont;
        public GaltaVikGame GaltaVikGame { get { return (GaltaVikGame)this.game; } }

        public IntroScreenMaster2(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
        {
            // Array order is playback order: index 0 plays first.
            introScreens = new IntroScreen[2];
            introScreens[0] = new IntroScreen5(game, graphicsDevice, content, spriteBatch);
            introScreens[1] = new IntroScreen6(game, graphicsDevice, content, spriteBatch);
        }

        public override void Initialize()
        {
            for (int i = 0; i < introScreens.Length; i++)
            {
                introScreens[i].Initialize();
            }
            base.Initialize();
        }

        public override void LoadContent()
        {
            tinyFont = Content.Load<SpriteFont>(@"040b03");
            tinyFont.Spacing = 1f;

            for (int i = 0; i < introScreens.Length; i++)
            {
                introScreens[i].LoadContent();
            }
            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            CurrentIntroScreen.Draw(gameTime);

            // The hint has its own Begin/End pair after the current screen has drawn, so it
            // appears on top.
            spriteBatch.Begin();

            // The hint names the Start button when a controller is available and ESC otherwise.
            if (InputManager.ControllerAvailable)
            {
                spriteBatch.DrawString(tinyFont, "Press \"START\" To Skip", new Vector2(280, 6), Color.White);
            }
            else
            {
                spriteBatch.DrawString(tinyFont, "Press \"ESC\" To Skip", new Vector2(280, 6), Color.White);
            }

            spriteBatch.End();

            base.Draw(gameTime);
        }

        public override void OnPush()
        {
            for (int i = 0; i < introScreens.Length; i++)
            {
                introScreens[i].Reset();
            }
            currentScreenIndex = 0;

            base.OnPush();
        }

        public override void Update(GameTime gameTime)
        {
            CurrentIntroScreen.Update(gameTime);

            if (CurrentIntroScreen.Complete)
            {
                if (currentScreenIndex < introScreens.Length - 1)
                {
                    // Sleep blocks the calling thread, so the whole game pauses for two seconds
                    // between the screens.
                    Thread.Sleep(2000);
                    currentScreenIndex++;
                }
                else
                {
                    GaltaVikGame.PopScreen(this);
                }
            }

            // Skipping pops the master immediately, whichever intro screen is playing.
            if (InputManager.ButtonJustPressed(Buttons.Start) || InputManager.KeyJustPressed(GaltaVikGame.Settings.BackKeys))
            {
                GaltaVikGame.PopScreen(this);
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Does nothing; resetting happens in OnPush.
        /// </summary>
        public virtual void Reset()
        {
        }
    }
}
