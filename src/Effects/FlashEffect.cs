/*
 * Tints the whole viewport with a one-pixel texture in Color, toggling flashOn each time timer
 * runs for Frequency. Without Lerp it draws at maxOpacity only while flashOn is true; with Lerp it
 * ramps opacity between minOpacity and maxOpacity every frame. Initialize creates the texture, so
 * Color can only be set after it. Draw opens and closes its own SpriteBatch and draws nothing when
 * flash effects are off in the settings.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.Effects
{
    class FlashEffect : Effect
    {
        private Timer timer = new Timer();
        private float frequency = 100f;
        private bool flashOn;
        private Texture2D texture;

        private float maxOpacity = 0.5f;
        private bool lerp = false;

        public bool Lerp
        {
            get { return lerp; }
            set { lerp = value; }
        }

        public float MinOpacity
        {
            get { return minOpacity; }
            set { minOpacity = value; }
        }

        public float MaxOpacity
        {
            get { return maxOpacity; }
            set { maxOpacity = value; }
        }

        public float Frequency
        {
            get { return frequency; }
            set 
            { 
                frequency = value;
                // Changing the frequency restarts the current phase with the new length.
                timer.Play(frequency);
            }
        }

        private BlendState blendState = BlendState.Additive;
        public BlendState BlendState
        { 
            get { return blendState; }
            set { blendState = value; }
        }

        private Color color = Color.Red;
        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                // Writes into the texture made in Initialize, which must exist first.
                texture.SetData(new Color[] { color });
            }
        }

        private float lerpOpacity = 1f;
        private float minOpacity = .25f;

        public FlashEffect(FieldScreen fieldScreen) : base(fieldScreen)
        {
        }

        public override void Initialize()
        {
            texture = new Texture2D(FieldScreen.GraphicsDevice, 1, 1);
            texture.SetData(new Color[] { color });
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            timer.Update(gameTime);
            // The not-running check starts the first phase on the first update.
            if (!timer.Running || timer.Complete)
            {
                timer.Play(frequency);
                flashOn = !flashOn;
            }

            if (lerp)
            {
                if (flashOn)
                {
                    lerpOpacity = timer.CounterPercent;
                }
                else
                {
                    lerpOpacity = 1 - timer.CounterPercent;
                }

                // Example: min .25, max .5, timer at 40% while on gives .25 + .25 × .4 = .35;
                // while off, 1 - .4 = .6 gives .4, so opacity rises and falls in turn.
                lerpOpacity = minOpacity + (maxOpacity - minOpacity) * lerpOpacity;
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!GaltaVikGame.Settings.FlashEffectsEnabled) return;

            if (lerp)
            {
                FieldScreen.SpriteBatch.Begin(SpriteSortMode.Texture, blendState);
                // A color built from one value sets all four channels to it, so the tint is scaled
                // down with its alpha.
                FieldScreen.SpriteBatch.Draw(texture, new Rectangle(0, 0, FieldScreen.GraphicsDevice.Viewport.Width, FieldScreen.GraphicsDevice.Viewport.Height), new Color(new Vector4(lerpOpacity)));
                FieldScreen.SpriteBatch.End();
            }
            else if (flashOn)
            {
                FieldScreen.SpriteBatch.Begin(SpriteSortMode.Texture, blendState);
                FieldScreen.SpriteBatch.Draw(texture, new Rectangle(0, 0, FieldScreen.GraphicsDevice.Viewport.Width, FieldScreen.GraphicsDevice.Viewport.Height), new Color(new Vector4(maxOpacity)));
                FieldScreen.SpriteBatch.End();
            }

            base.Draw(gameTime);
        }
    }
}
