/*
 * Runs the intro as a sequence of four intro screens hosted by one screen. Construction creates
 * the four screens, and Initialize and LoadContent are passed on to each of them. OnPush starts
 * the theme music, resets every screen and rewinds to the first one. Update drives the current
 * screen and, once it reports Complete, waits before moving on; after the last screen it pops
 * itself and returns to the title screen. Pressing Start or a back key does the same at any time,
 * and Draw overlays a skip prompt on the current screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace GaltaVik.Intro
{
    class IntroScreenMaster : GameScreen
    {
        SpriteFont tinyFont;
        
        /// <summary>
        /// The index range is 0 to 3, and Update only increments while below the last index, so
        /// CurrentIntroScreen never reads past the array.
        /// </summary>
        IntroScreen[] introScreens;
        int currentScreenIndex;
        Timer advanceDelay = new Timer(); // pause before the next screen

        IntroScreen CurrentIntroScreen
        {
            get { return introScreens[currentScreenIndex]; }
        }

        SoundEffectInstance introSong;

        // Easy access to the game.
        public GaltaVikGame GaltaVikGame
        {
            get { return (GaltaVikGame)game; }
        }

        public IntroScreenMaster(Game game, GraphicsDevice graphicsDevice,
            ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
        {
            introScreens = new IntroScreen[4];
            introScreens[0] = new IntroScreen1(game, graphicsDevice, content, spriteBatch);
            introScreens[1] = new IntroScreen2(game, graphicsDevice, content, spriteBatch);
            introScreens[2] = new IntroScreen3(game, graphicsDevice, content, spriteBatch);
            introScreens[3] = new IntroScreen4(game, graphicsDevice, content, spriteBatch);
        }

        public override void Initialize()
        {
            // The Initialize method must be called on all GameScreens created.        
            for (int x = 0; x < introScreens.Length; x++)
            {
                introScreens[x].Initialize();
            }
            base.Initialize();
        }

        public override void LoadContent()
        {
            // Load common screen data.
            tinyFont = Content.Load<SpriteFont>("040b03");
            tinyFont.Spacing = 1f;
            // One sound instance is kept for the whole intro and handed to PlayBGMusic on each
            // push.
            introSong = content.Load<SoundEffect>("galvisTheme").CreateInstance();           
            
            // Load GameScreen content for all intro screens.
            for (int x = 0; x < introScreens.Length; x++)
            {
                introScreens[x].LoadContent();
            }

            // Make sure to load content for this GameScreen.
            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            CurrentIntroScreen.Draw(gameTime);

            // A separate batch is begun after the current screen's Draw, so the prompt is drawn
            // over it.
            spriteBatch.Begin();
            // The prompt names START when a controller is available and ESC otherwise.
            if (InputManager.ControllerAvailable)
            {
                spriteBatch.DrawString(tinyFont, "Press \"START\" To Skip",
                    new Vector2(280, 6), Color.White);
            }
            else
            {
                spriteBatch.DrawString(tinyFont, "Press \"ESC\" To Skip",
                    new Vector2(280, 6), Color.White);
            }
            
            spriteBatch.End();

            base.Draw(gameTime);
        }

        public override void OnPush()
        {
            // Start playing the galvis music.
            GaltaVikGame.PlayBGMusic(introSong);
            // Reset the scrolling flag in all intro screens.
            for (int i = 0; i < introScreens.Length; i++)
            {
                introScreens[i].Reset();
            }
            currentScreenIndex = 0;
            // Stopping the delay on each push means a new showing does not continue a pause left
            // over from the last one.
            advanceDelay.Stop();
            base.OnPush();
        }

        public override void Update(GameTime gameTime)
        {
            CurrentIntroScreen.Update(gameTime);

            if (CurrentIntroScreen.Complete)
            {
                // Screens before the last get a pause that is started only when the delay is not
                // already running, so frames spent in the Complete state do not restart it. The
                // last screen gets no pause, and completion leads straight to the title screen.
                if (currentScreenIndex < introScreens.Length - 1)
                {
                    // Advance to the next screen after two seconds.
                    if (!advanceDelay.Running)
                        advanceDelay.Play(2000);
                    advanceDelay.Update(gameTime);
                    if (advanceDelay.Complete)
                        currentScreenIndex++;
                }
                else
                {
                    // end of the line
                    GaltaVikGame.PopScreen(this);
                    GaltaVikGame.ReturnToTitleScreen();
                    
                }
            }

            // Skip input is checked every frame, whatever the current screen's progress.
            if (InputManager.ButtonJustPressed(Buttons.Start) ||
                InputManager.KeyJustPressed(GaltaVikGame.Settings.BackKeys))
            {
                GaltaVikGame.PopScreen(this);
                GaltaVikGame.ReturnToTitleScreen();
            }

            base.Update(gameTime);
        }

        public virtual void Reset()
        {
        }

    }
}
