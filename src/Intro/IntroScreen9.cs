/*
 * One intro screen showing six lines of story text over a scene of Galvis in flames. Update
 * scrolls the background flames left, flips the foreground flames on a timer and slowly enlarges
 * Galvis. Draw renders the scene in a batch shifted down 32 pixels, then the mask and text in a
 * second, unshifted batch. Reset restores only the scale, so the scroll offset and flip state
 * carry over.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using GaltaVik;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;


namespace GaltaVik.Intro
{
    class IntroScreen9 : IntroScreen
    {
        private Texture2D galvis;
        private Texture2D flamesBG;
        private Texture2D flamesFG;
        private Texture2D foregroundMask;

        private Vector2 flamesBGOffset;

        private SpriteEffects flameFGEffect;

        private float galvisScale = 1;

        private Timer flameAnimation = new Timer();

        public IntroScreen9(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
        {
            lines = new string[6];
            lines[0] = "However, Galvis's satisfaction was brief. For a man";
            lines[1] = "with as much ambition as he, makes a demon with";
            lines[2] = "an incalculable lust for power.";
            lines[3] = "He began to wonder what else lied in the Astral Plane";
            lines[4] = "and to that end, was it possible to conquer all of";
            lines[5] = "existence...";
        }

        public override void LoadContent()
        {
            galvis = content.Load<Texture2D>("Intro//Screen9/GalvisEndingCloseUp");
            flamesBG = content.Load<Texture2D>("Intro//Screen9/GalvisEndingCloseupBG1");
            flamesFG = content.Load<Texture2D>("Intro//Screen9/GalvisEndingCloseupBG2");
            foregroundMask = content.Load<Texture2D>("Intro//Screen1/foregroundMask");

            // Sets the first flip. Update then restarts the timer at 150 after each flip.
            flameAnimation.Play(100);

            base.LoadContent();
        }

        public override void Reset()
        {
            galvisScale = 1;
            base.Reset();
        }

        public override void Draw(GameTime gameTime)
        {
            Matrix transformation = Matrix.CreateTranslation(new Vector3(0, 32, 0));
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, null, transformation);
            graphicsDevice.Clear(GaltaVikGame.BlackColor);

            Rectangle sourceRectangle = new Rectangle(0, 0, flamesBG.Width, flamesBG.Height);
            // The strip is drawn twice, end to end, so the second copy fills the gap as the offset
            // slides left. The second copy's Y is fixed at 0, the same as the offset's Y, which
            // nothing changes.
            spriteBatch.Draw(flamesBG, flamesBGOffset, sourceRectangle, AdjustedColor);
            spriteBatch.Draw(flamesBG, new Vector2(flamesBGOffset.X + flamesBG.Width, 0), AdjustedColor);
            spriteBatch.Draw(flamesFG, Vector2.Zero, null, AdjustedColor, 0.0f, Vector2.Zero, 1.0f, flameFGEffect, 0.0f);

            // The origin and position are both the texture centre, so scaling grows the image
            // outward from that point.
            spriteBatch.Draw(galvis, new Vector2(galvis.Width / 2, galvis.Height / 2), null, AdjustedColor, 0.0f, new Vector2(galvis.Width / 2, galvis.Height / 2), galvisScale, SpriteEffects.None, 0.0f);

            spriteBatch.End();
            spriteBatch.Begin();

            spriteBatch.Draw(foregroundMask, Vector2.Zero, AdjustedColor);

            DrawText();

            spriteBatch.End();
        }

        public override void Update(GameTime gameTime)
        {
            // Moves a third of a pixel per Update. After passing one full texture width it wraps
            // forward by one width, which keeps the offset between -Width and 0. For a 640-wide
            // texture that happens after about 1940 updates.
            flamesBGOffset.X -= 0.33f;
            if (flamesBGOffset.X <= -flamesBG.Width)
                flamesBGOffset.X += flamesBG.Width;

            flameAnimation.Update(gameTime);
            if (flameAnimation.Complete)
            {
                if (flameFGEffect == SpriteEffects.None)
                    flameFGEffect = SpriteEffects.FlipHorizontally;
                else
                    flameFGEffect = SpriteEffects.None;

                flameAnimation.Play(150);
            }

            // Grows by 0.0005 per Update until it reaches 1.25, which takes about 0.25 / 0.0005 =
            // 500 updates.
            if (galvisScale < 1.25)
                galvisScale += 0.0005f;

            base.Update(gameTime);
        }
    }
}
