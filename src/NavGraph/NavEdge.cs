/*
 * Immutable value holding an integer cost and the From and To node indices of an edge. The
 * constructor sets them, and the read-only properties expose them.
 */
using System.Linq;

namespace GaltaVik.NavGraph
{
    public struct NavEdge
    {
        int cost, from, to;
        public NavEdge(int cost, int from, int to)
        {
            this.cost = cost;
            this.from = from;
            this.to = to;
        }

        public int Cost
        {
            get { return cost; }
        }

        public int From
        {
            get { return from; }
        }

        public int To
        {
            get { return to; }
        }
    }
}
