/*
 * Base for objects placed on a FieldScreen. It holds the owning screen, a world position, enabled
 * and visible flags and a draw-order hint, and gives empty Initialize, LoadContent, Update and
 * Draw hooks for subclasses to fill. InView tests the camera bounds against the world-space
 * collision box, so a subclass must override WorldSpaceCollisionBox for that test to follow its
 * location.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik
{
    public class DrawableEntity
    {

        public bool InView
        {
            get
            {
                // Dereferences FieldScreen, so this can only be used before Unload clears the
                // screen reference.
                return FieldScreen.CameraBounds.Intersects(WorldSpaceCollisionBox);
            }
        }

        /// <summary>
        /// Draw-order hint that starts at 5 until a subclass or caller changes it.
        /// </summary>
        protected int desiredDrawOrder = 5;
        public int DesiredDrawOrder
        {
            get { return desiredDrawOrder; }
            set { desiredDrawOrder = value; }
        }

        protected FieldScreen fieldScreen;
        public FieldScreen FieldScreen
        {
            get { return fieldScreen; }
        }

        /// <summary>
        /// Starts as false, while visible starts as true.
        /// </summary>
        private bool enabled;
        public virtual bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }
        
        private bool visible = true;
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
            }
        }
        
        protected Vector2 position;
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

        protected Rectangle collisionBox;
        public virtual Rectangle WorldSpaceCollisionBox
        {
            get 
            {
                // Zero-size box at the origin; subclasses override this with a box placed at their
                // own position.
                return new Rectangle(0, 0, 0, 0);
            }
        }
        
        public DrawableEntity(FieldScreen fieldScreen)
        {
            this.fieldScreen = fieldScreen;            
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        public virtual void Initialize()
        {
        }

        public virtual void LoadContent()
        {
        }

        public virtual void Unload()
        {            
            // After this, FieldScreen returns null and InView can no longer be evaluated.
            fieldScreen = null;
        }
    }
}
