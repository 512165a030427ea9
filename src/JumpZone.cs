/*
 * Stores a rectangle given at construction and exposes it read-only; since Rectangle is a struct,
 * Bounds returns a copy.
 */
using Microsoft.Xna.Framework;

namespace GaltaVik
{
    public class JumpZone
    {
        private Rectangle bounds;

        public Rectangle Bounds
        {
            get { return this.bounds; }
        }


        public JumpZone(Rectangle bounds)
        {
            this.bounds = bounds;
        }
    }
}
