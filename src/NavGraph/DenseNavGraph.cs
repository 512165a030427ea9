/*
 * Holds a grid of navigation nodes in a row-major array (index y * width + x) and finds paths with
 * breadth-first search. CreateNode must fill every cell before RebuildEdges links each walkable
 * node to its walkable neighbours. BFS then follows those edges, but does not expand nodes outside
 * the camera bounds while the camera is locked. The visit, route and queue buffers are reused by
 * every search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.NavGraph
{
    public class DenseNavGraph
    {
        private int width;
        private int height;
        private NavNode[] navNodes;
        private bool[] visitList;
        private int[] route;

        private FieldScreen fieldScreen;

        private Queue<NavEdge> queue = new Queue<NavEdge>();

        public DenseNavGraph(int width, int height, FieldScreen fieldScreen)
        {
            this.width = width;
            this.height = height;
            this.navNodes = new NavNode[width * height];
            this.visitList = new bool[width * height];
            this.route = new int[width * height];
            this.fieldScreen = fieldScreen;
        }

        #region CreateNode
        public void CreateNode(int x, int y, Vector2 position, bool walkable)
        {
            navNodes[y * width + x] = new NavNode(position, walkable, x, y);
        }
        #endregion

        #region RebuildEdges
        public void RebuildEdges()
        {
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    navNodes[y * width + x].Edges.Clear();
                    // The 3×3 window includes diagonals and the node itself, so a walkable node
                    // always has at least a self-edge.
                    for (int i = -1; i < 2; i++)
                    {
                        for (int j = -1; j < 2; j++)
                        {
                            int newX = x + i;
                            int newY = y + j;

                            if (newX >= 0 && newY >= 0 && newX < width && newY < height)
                            {
                                NavEdge edge = CreateEdge(x, y, newX, newY);
                                // Only edges between two walkable nodes cost 0 and are kept, so an
                                // unwalkable node has no edges.
                                if (edge.Cost < 1)
                                {
                                    navNodes[y * width + x].Edges.Add(edge);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region CreateEdge
        public NavEdge CreateEdge(int x1, int y1, int x2, int y2)
        {
            int cost = 0;
            if (!navNodes[y1 * width + x1].Walkable ||
                    !navNodes[y2 * width + x2].Walkable)
            {
                cost = cost + 1;
            }

            return new NavEdge(cost, y1 * width + x1, y2 * width + x2);
        }
        #endregion

        #region BFS
        public bool BFS(int x1, int y1, int x2, int y2, List<NavNode> nodes)
        {
            return BFS(y1 * width + x1, y2 * width + x2, nodes);
        }

        public bool BFS(int source, int target, List<NavNode> nodes)
        {
            if (source >= navNodes.Length || target >= navNodes.Length)
            {
                return false;
            }

            queue.Clear();
            nodes.Clear();

            // A target with no edges, such as an unwalkable node, cannot be reached, so the search
            // stops early.
            if (navNodes[target].Edges.Count == 0)
            {
                return false;
            }

            for (int i = 0; i < width * height; i++)
            {
                route[i] = -1;
                visitList[i] = false;
            }

            // The seed edge from source to itself makes route[source] point at source.
            NavEdge edge = new NavEdge(0, source, source);
            queue.Enqueue(edge);
            visitList[source] = true;

            while (queue.Count > 0)
            {
                NavEdge dE = queue.Dequeue();
                route[dE.To] = dE.From;

                if (dE.To == target)
                {
                    // Walks predecessors back onto the front of nodes, stopping at source, which
                    // is left out: for source 5 → 6 → target 7 the list is [6, 7].
                    int pR = route[target];
                    nodes.Add(navNodes[target]);

                    while (pR > 0)
                    {
                        nodes.Insert(0, navNodes[pR]);
                        pR = route[pR];

                        if (pR == source)
                        {
                            pR = -1;
                        }
                    }

                    return true;
                }

                NavNode qNode = navNodes[dE.To];

                bool edgesAllowed = true;

                // Each node is tested as a 32-pixel square at its position.
                Rectangle bounds = new Rectangle((int)qNode.Position.X, (int)qNode.Position.Y, 32, 32);
                if (fieldScreen.CameraLocked)
                {
                    // A node outside the locked camera bounds can still be dequeued and matched as
                    // the target, but its edges are not followed.
                    if (!fieldScreen.CameraBounds.Contains(bounds))
                    {
                        edgesAllowed = false;
                    }
                }

                if (edgesAllowed)
                {
                    for (int i = 0; i < qNode.Edges.Count; i++)
                    {
                        // Nodes are marked visited when enqueued, so each is queued at most once.
                        if (!visitList[qNode.Edges[i].To])
                        {
                            queue.Enqueue(qNode.Edges[i]);
                            visitList[qNode.Edges[i].To] = true;
                        }
                    }
                }
            }

            return false;
        }
        #endregion
    }
}
