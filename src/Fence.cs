/*
 * A plain record of a rectangular area with an ID and an enabled flag. Bounds and ID are fixed by
 * the constructor, while Enabled can be switched at any time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace GaltaVik
{
    public class Fence
    {
        /// <summary>
        /// New fences start enabled.
        /// </summary>
        protected bool enabled = true;
        protected int id;
        protected Rectangle bounds;
        protected FieldScreen fieldScreen;

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public Rectangle Bounds
        {
            get { return bounds; }
        }

        public int ID
        {
            get { return id; }
        }

        public Fence(Rectangle bounds, FieldScreen fieldScreen, int id)
        {
            this.id = id;
            this.bounds = bounds;
            this.fieldScreen = fieldScreen;
        }
    }
}
