/*
 * First intro page. It shows background flames scrolling left, a foreground flame layer that
 * flickers by mirroring, a figure that slowly grows, and a foreground mask, all tinted by the
 * inherited screen fade, with six text lines drawn over them. The constructor supplies the text
 * and LoadContent loads the textures and starts the flicker timer. Update advances these
 * animations before the base class handles the fades and input.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace GaltaVik.Intro
{
    class IntroScreen1 : IntroScreen
    {
        Texture2D galvis;
        Texture2D flamesBG;
        Texture2D flamesFG;
        Texture2D foregroundMask;

        Vector2 flamesBGOffset;

        float galvisScale = 1.0f;

        Timer flameAnimation = new Timer();

        SpriteEffects flameFGEffect;

        public IntroScreen1(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
        {
            lines = new string[6];
            lines[0] = "\"Galvis\" -- There were those among us who believed";
            lines[1] = "that he was a demon...descended from Tasrael himself.";
            // An empty line fills the third slot of the first page, so the second sentence starts
            // on its own page.
            lines[2] = "";
            lines[3] = "But the thousands that he killed, who locked eyes";
            lines[4] = "with him in their final agonizing moments, knew that he";
            lines[5] = "was a man...and in that instant lost all faith in humanity.";
        }

        public override void LoadContent()
        {
            galvis = content.Load<Texture2D>("Intro//Screen1/Galvis");
            flamesBG = content.Load<Texture2D>("Intro//Screen1/flamesBG");
            flamesFG = content.Load<Texture2D>("Intro//Screen1/flamesFG");
            foregroundMask = content.Load<Texture2D>("Intro//Screen1/foregroundMask");
            flameAnimation.Play(100);
            base.LoadContent();

        }

        /// <summary>
        /// Restores the zoom so a replay of the intro starts at normal size.
        /// </summary>
        public override void Reset()
        {
            galvisScale = 1.0f;
            base.Reset();
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();
            graphicsDevice.Clear(GaltaVikGame.BlackColor);
            Rectangle flamesBGSource = new Rectangle(0, 0, flamesBG.Width, flamesBG.Height);
            spriteBatch.Draw(flamesBG, flamesBGOffset, flamesBGSource, AdjustedColor);
            // A second copy drawn one texture width to the right fills the gap left as the first
            // scrolls left, so the scroll looks continuous.
            spriteBatch.Draw(flamesBG, new Vector2(flamesBGOffset.X + flamesBG.Width, 0),
                AdjustedColor);
            spriteBatch.Draw(flamesFG, Vector2.Zero, null, AdjustedColor, 0.0f,
                Vector2.Zero, 1.0f, flameFGEffect, 0.0f);

            // With the origin at the texture centre and the position at half its size, the
            // top-left corner matches an unscaled draw, and growth from galvisScale spreads out
            // from the centre.
            spriteBatch.Draw(galvis, new Vector2(galvis.Width / 2, galvis.Height / 2), null,
                AdjustedColor, 0.0f, new Vector2(galvis.Width / 2, galvis.Height / 2), galvisScale,
                SpriteEffects.None, 0.0f);

            spriteBatch.Draw(foregroundMask, Vector2.Zero, AdjustedColor);

            DrawText();

            spriteBatch.End();
        }

        public override void Update(GameTime gameTime)
        {
            // Moves 0.33 pixels per frame, not scaled by elapsed time. Once a full width has
            // passed, adding the width back wraps it. With a width of 320, -320.2 becomes -0.2.
            flamesBGOffset.X -= 0.33f;
            if (flamesBGOffset.X <= -flamesBG.Width)
            {
                flamesBGOffset.X += flamesBG.Width;
            }

            flameAnimation.Update(gameTime);

            // Each time the timer completes, the foreground is mirrored and the timer restarted at
            // 150, which makes it flicker. The first interval is 100, set in LoadContent.
            if (flameAnimation.Complete)
            {
                if (flameFGEffect == SpriteEffects.None)
                    flameFGEffect = SpriteEffects.FlipHorizontally;
                else
                    flameFGEffect = SpriteEffects.None;

                flameAnimation.Play(150);
            }

            // Grows 0.0005 per frame up to 1.25, which takes about 500 frames from 1.0.
            if (galvisScale < 1.25)
            {
                galvisScale += 0.0005f;
            }

            base.Update(gameTime);
        }
    }
}
