/*
 * Moves, animates, draws and hit-tests a sprite-sheet projectile. Update adds Direction to
 * Position once per frame, spins by RotationSpeed per millisecond, disables the projectile once
 * its box leaves the field's activity bounds, and picks the current frame from an animation timer.
 * Draw uses that frame to cut the source rectangle and rotates the sprite about its center.
 * PixelCollision uses the same frame to test opaque pixels against another object. Arm, ArmInert
 * and ResetTimer let owners reuse one projectile across casts.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik
{
    /// <summary>
    /// Projectile that advances each frame by it's speed.
    /// The origin of the sprite is always at it's center.
    /// </summary>
    public class Projectile : DrawableEntity
    {
        public Attack Attack { get; set; }

        /// <summary>
        /// Number of animations frames per full animation sequence.
        /// </summary>
        public int AnimFrames { get; set; }

        /// <summary>
        /// Length of the full animation sequence.
        /// </summary>
        public int AnimLength { get; set; }

        /// <summary>
        /// Dictates the direction of travel for the projectile.
        /// </summary>
        public Vector2 Direction { get; set; }

        // Index of the sprite in the spritesheet; most projectiles can assume 0,0.
        public int SpriteSheetX { get; set; }
        public int SpriteSheetY { get; set; }

        public SpriteEffects RotationEffect { get; set; }

        public override bool Enabled
        {
            get { return base.Enabled; }
            set { base.Enabled = value; }
        }

        public float AilmentChance { get { return ailmentChance; } set { ailmentChance = value; } }
        public int[] AnimSequence { get { return animSequence; } set { animSequence = value; } }
        public float Opacity { get { return opacity; } set { opacity = value; } }
        public float Scale { get { return scale; } set { scale = value; } }
        public bool Impacted { get { return impacted; } set { impacted = value; } }

        public SpriteSheet SpriteSheet { get; set; }
        public AilmentType AilmentType { get; set; }
        public Element Element { get { return element; } set { element = value; } }
        public float Rotation { get { return rotation; } set { rotation = value; } }
        public float RotationSpeed { get { return rotationSpeed; } set { rotationSpeed = value; } }
        public bool Flicker { get { return flicker; } set { flicker = value; } }
        public int CurrentFrame { get { return currentFrame; } }
        public int PreviousFrame { get { return previousFrame; } }
        public bool Inert { get { return inert; } set { inert = value; } }
        public bool LoopAnimation { get { return loopAnimation; } set { loopAnimation = value; } }
        public float AnimTimer { get { return animTimer; } }

        /// <summary>
        /// The box's top-left corner is at Position and it is one unscaled sprite in size; Scale
        /// and Rotation do not change it.
        /// </summary>
        public override Rectangle WorldSpaceCollisionBox
        {
            get
            {
                return new Rectangle((int)position.X, (int)position.Y, this.SpriteSheet.SpriteWidth,
                    this.SpriteSheet.SpriteHeight);
            }
        }

        protected Element element;
        protected int currentFrame;
        protected int previousFrame;
        protected float animTimer;
        protected bool inert;
        protected bool impacted;
        protected bool loopAnimation = true;
        protected bool flicker = true;
        protected float scale = 1.0f;
        protected float opacity = 1.0f;
        protected  float ailmentChance = 1.0f;
        protected int[] animSequence;
        protected Vector2 spriteOrigin;
        private float rotation;
        private float rotationSpeed;

        public Projectile(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        /// <summary>
        /// A previousFrame of -1 matches no real frame index until the next Update copies
        /// currentFrame into it.
        /// </summary>
        public void ResetTimer()
        {
            animTimer = 0;
            currentFrame = 0;
            previousFrame = -1;
        }

        /// <summary>
        /// Arm and ArmInert both enable the projectile and clear Impacted; they differ only in the
        /// Inert flag.
        /// </summary>
        public void Arm()
        {
            this.Enabled = true;
            this.inert = false;
            this.impacted = false;
        }

        public void ArmInert()
        {
            this.Enabled = true;
            this.inert = true;
            this.impacted = false;
        }

        public bool PixelCollision(Color[] objectCollisionSheet, AvatarCollisionType objectCollisionType,
            Rectangle objectRectangle, Rectangle objectCollisionRectangle, int objectSpriteSheetX, int objectSpriteSheetY,
            int objectSheetWidth)
        {
            // These offsets place this projectile inside the other object's rectangle, so thisX
            // and thisY below are in that object's local pixels.
            int thisBoundsOffsetX = (int)(this.position.X - objectRectangle.X);
            int thisBoundsOffsetY = (int)(this.position.Y - objectRectangle.Y);
            for (int i = 0; i < SpriteSheet.SpriteWidth; i++)
            {
                for (int j = 0; j < SpriteSheet.SpriteHeight; j++)
                {

                    // position on the main sprite sheet.
                    int thisX = i + thisBoundsOffsetX;
                    int thisY = j + thisBoundsOffsetY;
                    int thisSheetX = i;

                    // A horizontally flipped projectile reads its sprite columns right to left:
                    // column 0 of a 16-wide sprite reads sheet column 15.
                    if (RotationEffect == SpriteEffects.FlipHorizontally)
                        thisSheetX = SpriteSheet.SpriteWidth - 1 - i;

                    // spritesheet coordinates.
                    int xSheet = thisSheetX + SpriteSheetX + (currentFrame * SpriteSheet.SpriteWidth);
                    // The column adds the current frame's horizontal offset, so frame 2 of 16-wide
                    // sprites shifts 32 pixels right; rows only add SpriteSheetY.
                    int ySheet = j + SpriteSheetY;

                    // position on the collidable's level collision map.
                    int objectMapX = thisX + objectSpriteSheetX;
                    int objectMapY = thisY + objectSpriteSheetY;

                    // pixel being checked on this sprite sheet.
                    if (SpriteSheet.CollisionData[((SpriteSheet.Width * ySheet) + xSheet)].A != 0)
                    {
                        // For Box objects, any opaque projectile pixel inside the collision
                        // rectangle's width and height counts as a hit; other objects also need an
                        // opaque pixel at the matching spot of their own collision sheet.
                        if (objectCollisionType == AvatarCollisionType.Box)
                        {
                            if (thisX >= 0 && thisX < objectCollisionRectangle.Width)
                            {
                                if (thisY >= 0 && thisY < objectCollisionRectangle.Height)
                                {
                                    // The first overlapping pixel ends the search.
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            if (thisX >= 0 && thisX < objectRectangle.Width)
                            {
                                if (thisY >= 0 && thisY < objectRectangle.Height)
                                {
                                    if (objectCollisionSheet[objectMapX + (objectMapY * objectSheetWidth)].A != 0)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        public override void Update(GameTime gameTime)
        {
            if (Enabled)
            {
                // The last frame is saved and currentFrame is reset to 0, so a projectile with no
                // animation settings always shows frame 0.
                previousFrame = currentFrame;
                currentFrame = 0;
                // Movement is applied per frame, not per millisecond, while the rotation below is
                // scaled by elapsed milliseconds.
                position += Direction;
                rotation += rotationSpeed * (float)gameTime.ElapsedGameTime.TotalMilliseconds;

                // Disabling happens before the frame is picked, so the rest of this update still
                // runs for that frame.
                if (!FieldScreen.ActivityBounds.Intersects(this.WorldSpaceCollisionBox))
                {
                    this.Enabled = false;
                }

                // The timer only advances when there is an explicit sequence, or more than one
                // frame over a positive length.
                if (animSequence != null || (AnimFrames > 1 && AnimLength > 0))
                {
                    animTimer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    // Looping wraps the timer, so 520 ms with a 500 ms length becomes 20.
                    // Otherwise the timer holds at length minus 1, which keeps the frame index
                    // below the frame count.
                    if (loopAnimation)
                        animTimer %= AnimLength;
                    else
                    {
                        if (animTimer >= AnimLength)
                        {
                            animTimer = AnimLength - 1;
                        }
                    }
                }

                // The frame is the timer's share of AnimLength scaled to the frame count: 5
                // frames, 500 ms and 250 ms give frame 2. With a sequence, that same share indexes
                // AnimSequence instead.
                if (animSequence != null)
                    currentFrame = animSequence[(int)((animSequence.Length * animTimer) / AnimLength)];
                else if (AnimFrames > 0 && AnimLength > 0)
                    currentFrame = (int)((AnimFrames * animTimer) / AnimLength);
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (Enabled)
            {
                // With Flicker on, the projectile is drawn only when the game's FlickerOn is true.
                if (!Flicker || FieldScreen.GaltaVikGame.FlickerOn)
                {
                    // The origin is the sprite's center in source pixels, so Rotation turns the
                    // sprite about its middle.
                    spriteOrigin = new Vector2(SpriteSheet.SpriteWidth * 0.5f, SpriteSheet.SpriteHeight * 0.5f);
                    Rectangle spriteRectangle = new Rectangle(SpriteSheetX, SpriteSheetY,
                        SpriteSheet.SpriteWidth, SpriteSheet.SpriteHeight);
                    // Frames lie side by side starting at SpriteSheetX: frame 3 of a 16-wide
                    // sprite starts 48 pixels to the right of it.
                    spriteRectangle.X += currentFrame * SpriteSheet.SpriteWidth;

                    // Adding the origin offsets the center-based draw, so at scale 1 Position
                    // stays the top-left corner of the unrotated sprite.
                    Rectangle destinationRectangle = new Rectangle((int)(position.X + spriteOrigin.X),
                        (int)(position.Y + spriteOrigin.Y),
                                (int)(SpriteSheet.SpriteWidth * scale), (int)(SpriteSheet.SpriteHeight * scale));

                    // Opacity scales the white tint, which fades the sprite.
                    FieldScreen.SpriteBatch.Draw(SpriteSheet.Texture,
                        destinationRectangle, spriteRectangle, Color.White * opacity, rotation, spriteOrigin,
                        RotationEffect, 0);
                }
            }

            base.Draw(gameTime);
        }
    }

    
}
