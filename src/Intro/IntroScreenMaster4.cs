using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Threading;

namespace GaltaVik.Intro
{
    /* This screen runs the IntroScreens controlled by this object,
     * one after the other.
     */ 
    class IntroScreenMaster4 : GameScreen
    {
        // Array of IntroScreens that are part of the introduction
        private IntroScreen[] introScreens;
        // The current screen being manefested
        private int currentScreenIndex = 0;

        /// <summary>
        /// Only valid while currentScreenIndex is below introScreens.Length. Update never moves it
        /// past the last index.
        /// </summary>
        private IntroScreen CurrentIntroScreen
        {
            get { return introScreens[currentScreenIndex]; }
        }

        #region Constructor
        /* This constructor just instansiates the array of IntroScreens */
        public IntroScreenMaster4(Game game, GraphicsDevice graphicsDevice,
            ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
        {
            // Array order is play order. Update steps through indices 0, 1 and 2 in turn.
            introScreens = new IntroScreen[3];
            introScreens[0] = new IntroScreen8(game, graphicsDevice, content, spriteBatch);
            introScreens[1] = new IntroScreen9(game, graphicsDevice, content, spriteBatch);
            introScreens[2] = new IntroScreen10(game, graphicsDevice, content, spriteBatch);
        }
        #endregion

        #region Properties
        public GaltaVikGame GaltaVikGame
        {
            // The cast throws if the game passed in is not a GaltaVikGame.
            get { return (GaltaVikGame)game; }
        }
        #endregion

        #region Methods

        /* This calls the Initialize method for each IntroScreen
         */
        public override void Initialize()
        {
            for (int i = 0; i < introScreens.Length; i++)
                introScreens[i].Initialize();
            base.Initialize();
        }
        /* This calls the LoadContent method for each IntroScreen
         */
        public override void LoadContent()
        {
            for (int i = 0; i < introScreens.Length; i++)
                introScreens[i].LoadContent();
            base.LoadContent();
        }

        /* Draw the current IntroScreen
         */
        public override void Draw(GameTime gameTime)
        {
            CurrentIntroScreen.Draw(gameTime);
            base.Draw(gameTime);
        }

        /* This happens when the screen is pushed to the top of the stack.
         * It resets all the IntroScreens so that they're fresh on each push
         */
        public override void OnPush()
        {
            for (int i = 0; i < introScreens.Length; i++)
                introScreens[i].Reset();
            currentScreenIndex = 0;
            base.OnPush();
        }

        /* This updates the current introScreen. If the current introScreen is complete
         * then the next one is looked at. If the currentScreen is the last one then the
         * game returns to the title screen.
         */
        public override void Update(GameTime gameTime)
        {
            // The current screen is updated before Complete is checked, so the check sees this
            // frame's result.
            CurrentIntroScreen.Update(gameTime);
            if (CurrentIntroScreen.Complete)
            {
                if (currentScreenIndex < introScreens.Length - 1)
                {
                    // Blocks the calling thread for 2000 ms before the next screen, so this update
                    // stalls for the whole pause.
                    Thread.Sleep(2000);
                    currentScreenIndex++;
                }
                else
                {
                    // The final screen stays Complete until OnPush resets it. Popping first takes
                    // this screen off the stack before the title returns.
                    GaltaVikGame.PopScreen(this);
                    GaltaVikGame.ReturnToTitleScreen();
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Does nothing; the screens are restarted in OnPush.
        /// </summary>
        public virtual void Reset()
        {
        }
        #endregion
    }
}
