/*
 * A fixed rectangular area that names a destination map and a start point ID in it; all three
 * values are set once in the constructor and only read afterwards.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik
{
    public class WarpPoint
    {
        private String mapName;
        private int startPointID;
        private Rectangle bounds;
        protected bool enabled = true;

        public Rectangle Bounds
        {
            get { return bounds; }
        }

        public String MapName
        {
            get { return mapName; }
        }

        public int StartPointID
        {
            get { return startPointID; }
        }

        public WarpPoint(String mapName, int startPointID, Rectangle bounds)
        {
            this.mapName = mapName;
            this.startPointID = startPointID;
            this.bounds = bounds;
        }
    }
}
