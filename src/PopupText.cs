/*
 * Shows a tip string on the field screen that fades in, stays, then fades out, drawn over a
 * one-pixel black shadow. LoadText turns a few tip keys into wording for the current controls and
 * starts the fade-in. Update moves the state through FadeIn, Visible, FadeOut and None each time
 * the shared timer completes. When AutoFadeOut is false the text stays once visible. Nothing is
 * drawn in the None state, which is also the state before LoadText is first called.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik
{
    public class PopupText : DrawableEntity
    {
        /// <summary>
        /// Durations passed to Timer.Play for each fade and for the visible hold.
        /// </summary>
        const float fadeDuration = 2000f;
        const float visibleDuration = 5000f;

        enum PopTextState
        {
            None,
            FadeIn,
            Visible,
            FadeOut,
        }

        private Timer timer = new Timer();
        private string tipText;
        protected SpriteFont font;
        PopTextState state;

        public int ID { get; set; }
        public Color Color { get; set; }
        public float Scale { get; set; }
        public bool AutoFadeOut { get; set; }

        public PopupText(FieldScreen fieldScreen) :
            base(fieldScreen)
        {
            // Defaults for a new tip: near the top-left, yellow, unscaled, and fading out on its
            // own.
            position = new Vector2(42, 42);
            Color = Color.Yellow;
            Scale = 1.0f;
            AutoFadeOut = true;
        }

        public override void LoadContent()
        {
            font = FieldScreen.Content.Load<SpriteFont>("MenuFont");
            base.LoadContent();
        }

        /// <summary>
        /// Known tip keys are replaced by a sentence for the gamepad when one is available, or else
        /// by one naming the first bound key. Any other text is shown unchanged. The checks are
        /// separate ifs, but a replaced sentence never equals another key, so at most one applies.
        /// </summary>
        public void LoadText(string text)
        {
            if (text == "MAGICTIP")
            {
                if (InputManager.ControllerAvailable)
                {
                    text = "Press \"X\" to cast equipped spell. MP will refill over time.";
                }
                else
                {
                    text = "Press the \"" + GaltaVikGame.Settings.SpellKeys[0] + "\" key or Right Mouse Btn. to cast a spell. MP refills over time.";
                }
            }



            if (text == "EQUIPTIP")
            {
                if (InputManager.ControllerAvailable)
                {
                    text = "Press the \"START\" button to open the equipment menu.";
                }
                else
                {
                    text = "Press the \"" + GaltaVikGame.Settings.StatMenuKeys[0] + "\" key to open the equipment menu.";
                }
            }
            if (text == "ITEMTIP")
            {
                if (InputManager.ControllerAvailable)
                {
                    text = "Press \"Y\" to use equipped item.";
                }
                else
                {
                    text = "Press the \"" + GaltaVikGame.Settings.ItemKeys[0] + "\" key or Middle Mouse Btn. to use equipped item.";
                }
            }
            if (text == "JUMPTIP")
            {
                if (InputManager.ControllerAvailable)
                {
                    text = "Press \"B\" to jump.";
                }
                else
                {
                    text = "Press the \"" + GaltaVikGame.Settings.JumpKeys[0] + "\" key to jump.";
                }
            }
            if (text == "RUNTIP")
            {
                if (InputManager.ControllerAvailable)
                {
                    text = "Hold \"LT\" to run.";
                }
                else
                {
                    text = "Hold the \"" + GaltaVikGame.Settings.DashKeys[0] + "\" key to run.";
                }
            }

            // Calling this again restarts the fade-in even if a tip is already showing.
            tipText = text;
            state = PopTextState.FadeIn;
            timer.Play(fadeDuration);
        }

        public override void Update(GameTime gameTime)
        {
            timer.Update(gameTime);

            // On each completion the state moves on. FadeIn becomes Visible with a 5000 hold.
            // Then, only when AutoFadeOut is set, Visible becomes FadeOut and FadeOut becomes
            // None. With AutoFadeOut off, the text stays Visible after the hold ends.
            if (timer.Complete)
            {
                if (state == PopTextState.FadeIn)
                {
                    state = PopTextState.Visible;
                    timer.Play(visibleDuration);
                }
                else if (AutoFadeOut)
                {
                    if (state == PopTextState.Visible)
                    {
                        state = PopTextState.FadeOut;
                        timer.Play(fadeDuration);
                    }
                    else if (state == PopTextState.FadeOut)
                        state = PopTextState.None;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (state == PopTextState.None)
                return;

            // Opacity is 1 while Visible, follows timer progress while fading in, and runs
            // inverted while fading out, so 0.25 progress in the fade-out gives 0.75.
            float opacity = 1.0f;

            if (state == PopTextState.FadeIn)
            {
                opacity = timer.CounterPercent;
            }
            else if (state == PopTextState.FadeOut)
            {
                opacity = 1.0f - timer.CounterPercent;
            }

            Vector2 pos = position;

            // The black copy is drawn first at position. The coloured copy is then drawn one pixel
            // up and to the left, leaving a shadow at the lower right.
            FieldScreen.SpriteBatch.DrawString(font, tipText, pos, Color.Black * opacity, 0f, Vector2.Zero, Scale, SpriteEffects.None, 0f);
            pos.X -= 1;
            pos.Y -= 1;
            FieldScreen.SpriteBatch.DrawString(font, tipText, pos, Color * opacity, 0f, Vector2.Zero, Scale, SpriteEffects.None, 0f);

            base.Draw(gameTime);
        }
    }
}
