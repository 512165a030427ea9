/*
 * Plays frames from a grid sprite sheet for a sprite placed on a map or built in code, moving it
 * by a velocity and, if asked, turning it in steps. Update advances a millisecond timer that loops
 * or holds at animLength, moves the position, and adds π/8 to the rotation each time the rotation
 * timer fires. GetFrame maps that timer to a frame between startFrame and endFrame, and Draw turns
 * the frame into a cell of the numCols-wide grid. The map constructor reads optional properties
 * from a TiledLib map object; the other takes sizes directly and uses a single row of numFrames
 * frames.
 */
using GaltaVik;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace GaltaVik
{
    public class SpriteAnimation : DrawableEntity
    {
        /// <summary>
        /// Stays -1 unless the map constructor reads the required ID property.
        /// </summary>
        private int id = -1;

        private bool flicker;

        /// <summary>
        /// Milliseconds into the current play-through, kept within 0 to animLength by Update.
        /// </summary>
        private float animTimer;

        private float animLength;

        /// <summary>
        /// Frames per row: frame n sits at column n % numCols and row n / numCols.
        /// </summary>
        private int numCols = 1;

        private int numRows = 1;

        private bool hFlip;

        private bool loop = true;

        private int startFrame;

        private int endFrame;

        private int spriteWidth;

        private int spriteHeight;

        private float scale = 1f;

        /// <summary>
        /// Pixels per millisecond, since Update multiplies it by elapsed milliseconds.
        /// </summary>
        private Vector2 velocity = Vector2.Zero;

        private Texture2D spriteSheet;

        private Vector2 position;

        /// <summary>
        /// Uses the unscaled cell size at position, so scale and rotation do not change it.
        /// </summary>
        public override Rectangle WorldSpaceCollisionBox
        {
            get
            {
                return new Rectangle((int)position.X, (int)position.Y, SpriteWidth, SpriteHeight);
            }
        }

        public int SpriteWidth
        {
            get
            {
                return spriteWidth;
            }
        }

        public int SpriteHeight
        {
            get
            {
                return spriteHeight;
            }
        }

        public Vector2 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        public bool Flicker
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

        public int ID
        {
            get
            {
                return id;
            }
        }

        public Vector2 Velocity
        {
            get
            {
                return velocity;
            }
            set
            {
                velocity = value;
            }
        }

        public bool Loop
        {
            get
            {
                return loop;
            }
            set
            {
                loop = value;
            }
        }

        public int StartFrame
        {
            get
            {
                return startFrame;
            }
            set
            {
                startFrame = value;
            }
        }

        public int EndFrame
        {
            get
            {
                return endFrame;
            }
            set
            {
                endFrame = value;
            }
        }

        public float AnimLength
        {
            get
            {
                return animLength;
            }
            set
            {
                animLength = value;
            }
        }

        /// <summary>
        /// Its period in milliseconds is rotationSpeed, and it only runs when rotationSpeed is
        /// above 0.
        /// </summary>
        private Timer rotationTimer = new Timer();

        private float rotationSpeed;

        /// <summary>
        /// Radians, stepped by π/8 and kept below 2π, so 16 steps make a full turn.
        /// </summary>
        private float rotation;

        public void ChangeContent(string contentName)
        {
            spriteSheet = this.FieldScreen.Content.Load<Texture2D>(contentName);
        }

        public SpriteAnimation(TiledLib.MapObject o, FieldScreen fieldScreen)
            : base(fieldScreen)
        {
            Enabled = true;
            animLength = 1000f;
            animTimer = 0f;
            numCols = 1;
            // ContentName and ID are read without a null check, so a map object must carry them;
            // the properties checked below are optional.
            spriteSheet = fieldScreen.Content.Load<Texture2D>(o.Properties["ContentName"].RawValue);
            if (o.Properties["RotationSpeed"] != null)
            {
                rotationSpeed = GaltaVikGame.ParseFloat(o.Properties["RotationSpeed"].RawValue);
            }
            if (o.Properties["Flicker"] != null)
            {
                flicker = bool.Parse(o.Properties["Flicker"].RawValue);
            }
            if (o.Properties["HFlip"] != null)
            {
                hFlip = bool.Parse(o.Properties["HFlip"].RawValue);
            }
            if (o.Properties["AnimFrames"] != null)
            {
                // A map object that carries AnimFrames is rejected; frame ranges come from
                // NumCols, StartFrame and EndFrame.
                throw new Exception("Invalid Paramater: Anim Frames");
            }
            if (o.Properties["NumCols"] != null)
            {
                numCols = int.Parse(o.Properties["NumCols"].RawValue);
            }
            if (o.Properties["NumRows"] != null)
            {
                numRows = int.Parse(o.Properties["NumRows"].RawValue);
            }
            if (o.Properties["Visible"] != null)
            {
                Visible = bool.Parse(o.Properties["Visible"].RawValue);
            }
            startFrame = 0;
            // The default range is the first row, so NumCols 4 gives frames 0 to 3. It is set
            // before StartFrame is read, so giving StartFrame alone does not move this end.
            endFrame = startFrame + numCols - 1;
            if (o.Properties["AnimLength"] != null)
            {
                animLength = GaltaVikGame.ParseFloat(o.Properties["AnimLength"].RawValue);
            }
            if (o.Properties["StartFrame"] != null)
            {
                startFrame = int.Parse(o.Properties["StartFrame"].RawValue);
            }
            if (o.Properties["EndFrame"] != null)
            {
                endFrame = int.Parse(o.Properties["EndFrame"].RawValue);
            }
            if (o.Properties["Loop"] != null)
            {
                loop = bool.Parse(o.Properties["Loop"].RawValue);
            }
            if (o.Properties["Scale"] != null)
            {
                scale = GaltaVikGame.ParseFloat(o.Properties["Scale"].RawValue);
            }
            if (o.Properties["DesiredDrawOrder"] != null)
            {
                DesiredDrawOrder = int.Parse(o.Properties["DesiredDrawOrder"].RawValue);
            }
            id = int.Parse(o.Properties["ID"].RawValue);
            // Cell size is the sheet divided by the grid: a 256×64 sheet with 4 columns and 1 row
            // gives 64×64 cells.
            spriteHeight = spriteSheet.Height / numRows;
            spriteWidth = spriteSheet.Width / numCols;
            position = new Vector2(o.Bounds.X, o.Bounds.Y);
        }

        public SpriteAnimation(FieldScreen fieldScreen, string contentName, int spriteWidth, int spriteHeight, float animLength, int numFrames)
            : base(fieldScreen)
        {
            Enabled = true;
            this.animLength = animLength;
            animTimer = 0f;
            numCols = numFrames;
            // One row of numFrames cells; numRows stays 1 and startFrame stays 0.
            endFrame = numFrames - 1;
            this.spriteHeight = spriteHeight;
            this.spriteWidth = spriteWidth;
            spriteSheet = fieldScreen.Content.Load<Texture2D>(contentName);
        }

        /// <summary>
        /// Restarts the animation at its start frame and restarts the rotation period; position and
        /// Enabled are left as they are.
        /// </summary>
        public void Play()
        {
            rotationTimer.Play(rotationSpeed);
            animTimer = 0f;
        }

        public override void Update(GameTime gameTime)
        {
            if (!Enabled)
            {
                return;
            }
            animTimer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // Looping keeps the overshoot, so 1030 ms into a 1000 ms animation becomes 30. Without
            // looping the timer clamps at animLength, and GetFrame then holds the last frame.
            if (animTimer > animLength && loop)
            {
                animTimer %= animLength;
            }
            else if (animTimer > animLength)
            {
                animTimer = animLength;
            }
            position += velocity * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (rotationSpeed > 0f)
            {
                rotationTimer.Update(gameTime);
                if (rotationTimer.Complete)
                {
                    rotation = (rotation + (float)Math.PI / 8f) % ((float)Math.PI * 2f);
                    rotationTimer.Play(rotationSpeed);
                }
            }
        }

        protected int GetFrame()
        {
            int frameCount = 1 + endFrame - startFrame;
            // The formula below would give endFrame + 1 at the clamped end, so that case returns
            // endFrame directly. Otherwise, for frames 0 to 3 over 1000 ms at 600 ms: 600 / 1000 ×
            // 4 = 2.4, which gives frame 2.
            if (animLength == animTimer)
            {
                return endFrame;
            }
            return startFrame + (int)(animTimer / animLength * frameCount);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
            {
                return;
            }
            int frame = GetFrame();
            // The origin is the cell centre, so rotation pivots there; shifting the destination by
            // the same half size puts the cell's top-left at position at scale 1, and other scales
            // grow around that same centre.
            Vector2 origin = new Vector2(spriteWidth / 2, spriteHeight / 2);
            Rectangle sourceRectangle = new Rectangle(frame % numCols * spriteWidth, frame / numCols * spriteHeight, spriteWidth, spriteHeight);
            Rectangle destinationRectangle = new Rectangle((int)(position.X + origin.X), (int)(position.Y + origin.Y), (int)(spriteWidth * scale), (int)(spriteHeight * scale));
            SpriteEffects effects = SpriteEffects.None;
            if (hFlip)
            {
                effects = SpriteEffects.FlipHorizontally;
            }
            // Flickering sprites are drawn only while the game's FlickerOn is set; others draw
            // every time.
            if (!flicker || this.FieldScreen.GaltaVikGame.FlickerOn)
            {
                this.FieldScreen.SpriteBatch.Draw(spriteSheet, destinationRectangle, sourceRectangle, Color.White, rotation, origin, effects, 0f);
            }
        }
    }
}
