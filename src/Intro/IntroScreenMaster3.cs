/*
 * Runs a list of intro screens in order as a single game screen, passing Update and Draw on to the
 * current one. OnPush resets every screen and starts again from the first. When the current screen
 * reports Complete, Update moves to the next one, and after the last it pops this screen through
 * the game. The constructor fills the list with only one screen, so completing that screen pops
 * the master right away.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Threading;

namespace GaltaVik.Intro
{
    class IntroScreenMaster3 : GameScreen
    {
        private IntroScreen[] introScreens;
        private int currentScreenIndex;

        /// <summary>
        /// This is only valid while currentScreenIndex is inside the array; OnPush sets it to 0.
        /// </summary>
        private IntroScreen CurrentIntroScreen
        {
            get { return introScreens[currentScreenIndex]; }
        }

        public GaltaVikGame GaltaVikGame
        {
            // The cast assumes the game passed to the constructor is a GaltaVikGame.
            get { return (GaltaVikGame)game; }
        }

        public IntroScreenMaster3(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
        {
            introScreens = new IntroScreen[1];
            introScreens[0] = new IntroScreen7(game, graphicsDevice, content, spriteBatch);
        }

        public override void Initialize()
        {
            for (int i = 0; i < introScreens.Length; i++)
                introScreens[i].Initialize();

            base.Initialize();
        }

        public override void LoadContent()
        {
            for (int i = 0; i < introScreens.Length; i++)
                introScreens[i].LoadContent();

            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            CurrentIntroScreen.Draw(gameTime);

            base.Draw(gameTime);
        }

        public override void OnPush()
        {
            for (int i = 0; i < introScreens.Length; i++)
                introScreens[i].Reset();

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
                    // This blocks the calling thread for 2000 ms before switching to the next
                    // screen. With one screen in the list, this branch is never taken.
                    Thread.Sleep(2000);
                    currentScreenIndex++;
                }
                else
                {
                    GaltaVikGame.PopScreen(this);
                }
            }
            
            base.Update(gameTime);
        }

        public virtual void Reset() { }
    }
}
