/*
 * Moves a sprite, animated or not, across the field by a fixed step on each update, and disables
 * it once it leaves the camera view. Update advances the position and a millisecond animation
 * timer, and Draw maps that timer onto frames laid out left to right on the sprite sheet.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik
{
    public class SpriteEffect: DrawableEntity
    {
        /// <summary>
        /// Defaults to true, which makes the sprite draw only while the game's FlickerOn flag is
        /// set.
        /// </summary>
        protected Boolean flicker = true;
        protected float animTimer;

        #region Properties
        public int AnimFrames
        {
            get;
            set;
        }

        public int AnimLength
        {
            get;
            set;
        }

        public Vector2 Direction
        {
            get;
            set;
        }

        public int SpriteSheetX
        {
            get;
            set;
        }

        public int SpriteSheetY
        {
            get;
            set;
        }

        public int SpriteWidth
        {
            get;
            set;
        }

        public int SpriteHeight
        {
            get;
            set;
        }

        public Texture2D SpriteSheet
        {
            get;
            set;
        }

        public SpriteEffects RotationEffect
        {
            get;
            set;
        }

        public Boolean Flicker
        {
            get
            {
                return flicker;
            }
            set
            {
                flicker = value;
            }
        }

        public override Rectangle WorldSpaceCollisionBox
        {
            get
            {
                // This is the same rectangle that Update tests against the camera bounds.
                return new Rectangle((int) position.X, (int) position.Y, SpriteWidth, SpriteHeight);
            }
        }
        #endregion
        /// <summary>
        /// Constructs a new Sprite Effect instance
        /// </summary>
        /// <param name="fieldScreen"></param>
        public SpriteEffect(FieldScreen fieldScreen) 
            : base(fieldScreen)
        {
        }

        /// <summary>
        /// Resets the animation
        /// </summary>
        public void ResetAnimation()
        {
            animTimer = 0;
        }

        /// <summary>
        /// Updates the effect
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (Enabled)
            {
                // Update position and check bounds
                position += Direction;
                // The step is Direction per call and is not scaled by elapsed time. Once disabled,
                // the effect neither moves nor draws until Enabled is set again.
                if (!FieldScreen.CameraBounds.Intersects(new Rectangle((int) position.X, (int) position.Y, SpriteWidth, SpriteHeight)))
                {
                    Enabled = false;
                }

                // Update animation
                if (AnimFrames > 1 && AnimLength > 0)
                {
                    // The remainder keeps the timer in [0, AnimLength), so the animation loops.
                    // Effects with a single frame leave the timer at its current value.
                    animTimer = (animTimer + (float) gameTime.ElapsedGameTime.TotalMilliseconds) % AnimLength;
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Draws the effect to the screen
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (Enabled)
            {
                // Don't draw when flickering is off
                if (FieldScreen.GaltaVikGame.FlickerOn || !Flicker)
                {
                    Rectangle sourceRectangle = new Rectangle(SpriteSheetX, SpriteSheetY, SpriteWidth, SpriteHeight);

                    // Update animation
                    if (AnimFrames > 0 && AnimLength > 0)
                    {
                        // The frame index is the timer's fraction of AnimLength scaled by
                        // AnimFrames. With 4 frames, a 400 ms length and a timer of 250, this
                        // gives frame 2, so the source rectangle moves two sprite widths to the
                        // right of SpriteSheetX.
                        int currentFrame = (int)((AnimFrames * animTimer) / AnimLength);
                        sourceRectangle.X += currentFrame * SpriteWidth;
                    }

                    FieldScreen.SpriteBatch.Draw(SpriteSheet, new Rectangle((int) position.X, (int) position.Y, SpriteWidth, SpriteHeight), sourceRectangle, Color.White, 0f, Vector2.Zero, RotationEffect, 0f);
                }
            }
            base.Draw(gameTime);
        }
    }
}
