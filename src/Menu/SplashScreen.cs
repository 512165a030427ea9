/*
 * Plays the opening splash. After a short wait, a symbol spins in from the left, a logo fades in
 * with a brief shake, a games text fades in, and then a pulsing prompt waits for input. OnPush
 * resets to the Init phase, Update drives one stateTimer through the phases in enum order, and
 * Draw reads the positions, rotation and opacities that Update leaves behind. Once everything is
 * shown, a confirm key or a gamepad's stat-menu button pops this screen and pushes the starting
 * screens.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace GaltaVik.Menu
{
    class SplashScreen : MenuScreen
    {
        /// <summary>
        /// Phases run in declared order, and each one starts when the previous one's timer
        /// completes. All is the last phase and uses pressStartTimer instead of stateTimer.
        /// </summary>
        private enum SplashScreenState
        {
            Init,
            Symbol,
            RenvotixLogo,
            GameText,
            All
        }

        private Texture2D splash;
        private Texture2D symbol;
        private Texture2D logo;
        private Texture2D gamesText;

        private float logoOpacity = 0;
        private float gameTextOpacity = 0;
        private float symbolRotation = 0;
        private SpriteFont smallFont;

        private Vector2 symbolPosition;
        private Vector2 logoPosition;

        /// <summary>
        /// OnPush overwrites this with Init, so this starting value matters only if Update or Draw
        /// runs before the screen is pushed.
        /// </summary>
        private SplashScreenState splashScreenState = SplashScreenState.Symbol;
        private Timer stateTimer = new Timer();

        private Timer pressStartTimer = new Timer();
        private float pressStartOpacity = 0;

        private Vector2 shakeOffset = Vector2.Zero;

        private SoundEffectInstance rotateSound;

        #region Initialization Methods

        public SplashScreen(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            :base(game, graphicsDevice, content, spriteBatch)
        {

        }

        public override void LoadContent()
        {
            splash = content.Load<Texture2D>("Menu//Splash");
            symbol = content.Load<Texture2D>("Menu//splashSymbol");
            logo = content.Load<Texture2D>("Menu//splashRenvotixLogo");
            gamesText = content.Load<Texture2D>("Menu//splashGamesText");

            base.LoadContent();
            smallFont = Content.Load<SpriteFont>("DialogFont");
            smallFont.Spacing = 1;

            rotateSound = GaltaVikGame.SoundEffectManager.GetInstance("SplashRotate");

        }

        #endregion

        #region Methods

        public override void OnPush()
        {
            splashScreenState = SplashScreenState.Init;
            shakeOffset = Vector2.Zero;
            stateTimer.Play(1000);
            // Starts the symbol off screen to the left, at the same point the Symbol phase lerps
            // from.
            symbolPosition = new Vector2(-100, 121);
        }

        public override void OnPop()
        {
            
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();

            // The prompt wording depends on whether a controller is available; its opacity is the
            // pulse computed in Update.
            if (splashScreenState == SplashScreenState.All)
            {
                if (InputManager.ControllerAvailable)
                {
                    spriteBatch.DrawString(smallFont, "PRESS \"START\" TO CONTINUE", new Vector2(120, 200), Color.White * pressStartOpacity);
                }
                else
                {
                    spriteBatch.DrawString(smallFont, "PRESS \"ENTER\" TO CONTINUE", new Vector2(120, 200), Color.White * pressStartOpacity);
                }
            }
            if (splashScreenState != SplashScreenState.Init)
            {
                // The origin is the texture's centre, so symbolPosition marks the symbol's middle
                // and rotation turns it in place. Only the symbol receives shakeOffset.
                spriteBatch.Draw(symbol, symbolPosition + shakeOffset, null, Color.White, symbolRotation, new Vector2(symbol.Width / 2, symbol.Height / 2), Vector2.One, SpriteEffects.None, 0);
                // logoPosition is set only by the RenvotixLogo phase.
                spriteBatch.Draw(logo, logoPosition, Color.White * logoOpacity);
                spriteBatch.Draw(gamesText, new Vector2(220, 140), Color.White * gameTextOpacity);
            }
            spriteBatch.End();
            base.Draw(gameTime);
        }

        public override void Update(GameTime gameTime)
        {
            if (splashScreenState == SplashScreenState.Init)
            {
                stateTimer.Update(gameTime);
                if (stateTimer.Complete)
                {
                    splashScreenState = SplashScreenState.Symbol;
                    stateTimer.Play(1000);
                    GaltaVikGame.PlaySFX("SplashRotate");
                }
                // Returning here skips base.Update on every Init frame.
                return;
            }
            else
            {
                if (splashScreenState != SplashScreenState.All)
                {
                    stateTimer.Update(gameTime);
                    switch (splashScreenState)
                    {
                        case SplashScreenState.Symbol:
                            // Moves from x -100 to 158 while turning through 3π, which is one and
                            // a half turns. At a CounterPercent of 0.5 the symbol sits at (29,
                            // 121), rotated 1.5π.
                            symbolPosition = Vector2.Lerp(new Vector2(-100, 121), new Vector2(158, 121), stateTimer.CounterPercent);
                            symbolRotation = 3 * stateTimer.CounterPercent * MathHelper.Pi;
                            break;
                        case SplashScreenState.RenvotixLogo:
                            logoPosition = new Vector2(132, 90);
                            logoOpacity = stateTimer.CounterPercent;
                            // Shakes only during the first tenth of the phase. Next(4) returns 0
                            // to 3, so each offset component falls between -2 and 1 and is picked
                            // anew every frame.
                            if (stateTimer.CounterPercent < .1)
                            {
                                shakeOffset = new Vector2(-2 + GaltaVikGame.Random.Next(4), -2 + GaltaVikGame.Random.Next(4));
                            }
                            else
                            {
                                shakeOffset = Vector2.Zero;
                            }
                            break;
                        case SplashScreenState.GameText:
                            gameTextOpacity = stateTimer.CounterPercent;
                            break;
                        default:
                            break;
                    }

                    // This is checked after the per-phase values are set, so the finishing frame
                    // still writes its final position or opacity before the next phase and timer
                    // start.
                    if (stateTimer.Complete)
                    {
                        switch (splashScreenState)
                        {
                            case SplashScreenState.Symbol:
                                splashScreenState = SplashScreenState.RenvotixLogo;
                                stateTimer.Play(1500);
                                GaltaVikGame.PlaySFX("SplashLogoFadeIn");
                                break;
                            case SplashScreenState.RenvotixLogo:
                                splashScreenState = SplashScreenState.GameText;
                                stateTimer.Play(1500);
                                break;
                            case SplashScreenState.GameText:
                                // No new stateTimer is started, because All is driven by
                                // pressStartTimer.
                                splashScreenState = SplashScreenState.All;
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    pressStartTimer.Update(gameTime);
                    // Restarts the 5000 cycle whenever it has stopped, so the pulse repeats for as
                    // long as the screen waits.
                    if (!pressStartTimer.Running)
                    {
                        pressStartTimer.Play(5000);
                    }
                    // |sin(πp)| is 0 at the start of a cycle, 1 at its midpoint and 0 again at its
                    // end, so the prompt fades in and out once per cycle.
                    pressStartOpacity = (float)Math.Abs(Math.Sin(Math.PI * (pressStartTimer.CounterPercent)));
                }
            }

            if (splashScreenState == SplashScreenState.All)
            {
                // The keyboard path leaves CurrentPlayerIndex unchanged.
                if (InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
                {
                    GaltaVikGame.PopScreen(this);
                    GaltaVikGame.PushStartingScreens();
                    return;
                }

                // Polls all four gamepad slots in order. The first one holding the stat-menu
                // button becomes the current player before the screen is replaced.
                for (int i = 0; i < 4; i++)
                {
                    if (GamePad.GetState((PlayerIndex)i).IsButtonDown(GaltaVikGame.Settings.StatMenuButton))
                    {
                        GaltaVikGame.CurrentPlayerIndex = (PlayerIndex)i;
                        GaltaVikGame.PopScreen(this);
                        GaltaVikGame.PushStartingScreens();
                        return;
                    }
                }
            }

            base.Update(gameTime);
        }

        #endregion
    }
}
