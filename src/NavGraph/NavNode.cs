/*
 * A navigation graph node holding its world position, whether it is walkable, its grid coordinates
 * and its edges. The edge list starts empty and is handed out directly through Edges, so the
 * graph's builder adds edges to it; the other values are fixed by the constructor.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GaltaVik.NavGraph
{
    public class NavNode
    {
        private bool walkable = true;
        private Vector2 position;
        private List<NavEdge> edges = new List<NavEdge>();
        private int x, y;

        public bool Walkable
        {
            get { return walkable; }
        }

        public List<NavEdge> Edges
        {
            get { return edges; }
        }

        public Vector2 Position
        {
            get { return position; }
        }

        public NavNode(Vector2 position, bool walkable, int x, int y)
        {
            this.position = position;
            this.walkable = walkable;
            this.x = x;
            this.y = y;
        }
    }
}
