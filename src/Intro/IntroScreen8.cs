/*
 * Plays one intro scene. A flame background scrolls left and wraps, and a foreground flame layer
 * mirrors itself on a timer. A seven-frame Galvis sprite advances over a timed run and shakes near
 * its end, beneath a mask and the caption text. Update changes the offset, flip and frame fields
 * that Draw reads, and the sprite timer starts only in Reset.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;



namespace GaltaVik.Intro
{
    class IntroScreen8 : IntroScreen
    {
        Texture2D galvis;
        Texture2D flamesBG;
        Texture2D flamesFG;
        Texture2D foregroundMask;
        Vector2 flamesBGOffset = new Vector2(0, 0);
        SpriteEffects flameFGEffect = SpriteEffects.None;
        int galvisFrame = 0;

        Timer flameAnimation = new Timer();
        Timer galvisAnimation = new Timer();

        public IntroScreen8(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
        {
            lines = new string[6];
            lines[0] = "As the world was ripped to shreds, Galvis gorged";
            lines[1] = "himself on the misery of those snuffed out in the";
            lines[2] = "planet's final seconds.";
            lines[3] = "The Astral Plane wailed at the suffering that was";
            lines[4] = "inflicted on humanity that day, and mourned the";
            lines[5] = "passing of the realm of man...";
        }

        public override void LoadContent()
        {
            galvis = content.Load<Texture2D>("Intro//Screen8/DestroyingWorld");
            flamesBG = content.Load<Texture2D>("Intro//Screen8/DestroyingWorldBG1");
            flamesFG = content.Load<Texture2D>("Intro//Screen8/DestroyingWorldBG2");
            foregroundMask = content.Load<Texture2D>("Intro//Screen1/foregroundMask");
            // The first flip comes after 100, and Update re-arms the timer with 150 for every
            // later flip.
            flameAnimation.Play(100);
            base.LoadContent();
        }

        public override void Reset()
        {
            base.Reset();
            // Restarts the sprite sequence on every reset.
            galvisAnimation.Play(3500);
        }
        public override void Draw(GameTime gameTime)
        {
            // The translation shifts this batch 32 pixels down. Deferred sorting submits sprites
            // only at End, so the Clear below still ends up underneath them.
            base.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, null, Matrix.CreateTranslation(0, 32, 0));
            graphicsDevice.Clear(GaltaVikGame.BlackColor);

            Rectangle flamesBGSource;
            flamesBGSource = new Rectangle(0, 0, flamesBG.Width, flamesBG.Height);
            spriteBatch.Draw(flamesBG, flamesBGOffset, flamesBGSource, AdjustedColor);
            // A second copy one width to the right fills the gap as the first scrolls off; at
            // offset -100 they start at -100 and at Width-100.
            spriteBatch.Draw(flamesBG, new Vector2(flamesBGOffset.X + flamesBG.Width, 0), AdjustedColor);
            spriteBatch.Draw(flamesFG, Vector2.Zero, null, AdjustedColor, 0, Vector2.Zero, 1, flameFGEffect, 0);
            int shakeX = 0;
            int shakeY = 0;

            //shake galvis during the last frames
            if (galvisFrame >= 5)
            {
                // On a System.Random, Next(3) returns 0 to 2, so each axis jitters by -1, 0 or +1
                // pixel.
                shakeX = -1 + GaltaVikGame.Random.Next(3);
                shakeY = -1 + GaltaVikGame.Random.Next(3);
            }
            // Frames are 160 by 128 cells in one row, so frame 3 starts at x 480.
            spriteBatch.Draw(galvis, new Vector2(64 + shakeX, shakeY), new Rectangle(galvisFrame * 160, 0, 160, 128), AdjustedColor);
            spriteBatch.End();


            // This batch has no translation, so the mask and text use plain screen coordinates on
            // top of the scene.
            spriteBatch.Begin();
            spriteBatch.Draw(foregroundMask, Vector2.Zero, AdjustedColor);

            DrawText();
            spriteBatch.End();
        }

        public override void Update(GameTime gameTime)
        {
            flamesBGOffset.X -= 0.33f;
            // Adding back one width keeps the copies seamless; at 0.33 per update, a 330-wide
            // texture wraps every 1000 updates.
            if (flamesBGOffset.X <= -flamesBG.Width)
            {
                flamesBGOffset.X += flamesBG.Width;
            }

            flameAnimation.Update(gameTime);
            if (flameAnimation.Complete)
            {

                if (flameFGEffect == SpriteEffects.None)
                {
                    flameFGEffect = SpriteEffects.FlipHorizontally;
                   
                }
                else
                {
                    flameFGEffect = SpriteEffects.None;
                    
                }
                flameAnimation.Play(150);
            }

            if (galvisAnimation.Running)
            {
                galvisAnimation.Update(gameTime);

                // Seven times CounterPercent maps the run onto frames 0 to 6: 0.5 gives 3.5,
                // truncated to 3, and 1.0 gives 7, capped to the last frame.
                galvisFrame = (int)Math.Min(6, galvisAnimation.CounterPercent * 7);
            }

            base.Update(gameTime);
        }
    }
}
