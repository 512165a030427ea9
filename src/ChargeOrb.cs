using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GaltaVik {
    /// <summary>
    /// Used for gathering animation before a charged attack
    /// </summary>
    public class ChargeOrb : DrawableEntity
    {
        /// <summary>
        /// Size of the orb
        /// </summary>
        int orbSize = 1;

        /// <summary>
        /// Offset from its position to entity
        /// </summary>
        Vector2 targetOffset;

        /// <summary>
        /// Direction to head in
        /// </summary>
        Vector2 direction;

        /// <summary>
        /// Texture sheet
        /// </summary>
        Texture2D spriteSheet;

        /// <summary>
        /// Whether the orb has reached its entity and should be removed
        /// </summary>
        public bool Dead { get; set; }

        /// <summary>
        /// Flicker it
        /// </summary>
        public bool Flicker { get; set; }

        #region Properties
        /// <summary>
        /// Offset from its position to entity
        /// </summary>
        public Vector2 TargetOffset
        {
            get { return targetOffset; }
            set { targetOffset = value; }
        }

        /// <summary>
        /// Size of the orb
        /// </summary>
        public int OrbSize
        {
            get { return orbSize; }
            set { orbSize = value; }
        }

        /// <summary>
        /// Direction to head in
        /// </summary>
        public Vector2 Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        /// <summary>
        /// Texture sheet
        /// </summary>
        public Texture2D SpriteSheet
        {
            get { return spriteSheet; }
            set { spriteSheet = value; }
        }
        #endregion

        public ChargeOrb(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        /// <summary>
        /// Draw the orb
        /// </summary>
        public void Draw(Vector2 targetPosition)
        {
            // Recomputed on every draw from the target's current position, so the orb follows the
            // entity as it moves.
            position = targetPosition + targetOffset;

            // Hidden only when Flicker is set and the game's flicker phase is off; orbs without
            // Flicker always draw.
            if (FieldScreen.GaltaVikGame.FlickerOn || !Flicker)
            {
                // draw it
                Rectangle rec = new Rectangle(0, 0, 4, 4);
                // Frames sit side by side on the sheet: 4x4 at x 0, 5x5 at x 4, 6x6 at x 9. Any
                // size other than 2 or 3 uses the 4x4 frame.
                if (orbSize == 2)
                {
                    rec = new Rectangle(4, 0, 5, 5);
                }
                if (orbSize == 3)
                {
                    rec = new Rectangle(9, 0, 6, 6);
                }
                FieldScreen.SpriteBatch.Draw(spriteSheet, position, rec, Color.White);
            }
        }

        /// <summary>
        /// The offset shrinks by elapsed milliseconds times direction, so direction is in pixels
        /// per millisecond. It must point the same way as the offset for the orb to close in.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // move it
            targetOffset -= ((float)gameTime.ElapsedGameTime.TotalMilliseconds) * direction;

            // kill it
            if (targetOffset.Length() < 5)
            {
                // Draw never checks Dead; the owner has to stop drawing the orb and remove it.
                Dead = true;
            }

            base.Update(gameTime);
        }
    }
}
