/*
 * Orders drawable entities first by DesiredDrawOrder and, when those tie, by the bottom edge of
 * their world-space collision box, both ascending. Entities with lower feet on the map therefore
 * sort after those above them.
 */
using System;
using System.Collections.Generic;

namespace GaltaVik.Comparers
{
    class DrawableObjectBottomRectComparer : IComparer<DrawableEntity>
    {
        #region IComparer Members

        //sorts by some field y to make it look like the tile map
        public int Compare(DrawableEntity drawableEntity1, DrawableEntity drawableEntity2)
        {
            int drawOrderComparison = drawableEntity1.DesiredDrawOrder.CompareTo(drawableEntity2.DesiredDrawOrder);
            if (drawOrderComparison == 0)
            {
                // Example: bottoms 120 and 96 with equal order put the 96 entity first.
                return drawableEntity1.WorldSpaceCollisionBox.Bottom.CompareTo(drawableEntity2.WorldSpaceCollisionBox.Bottom);
            }
            else
            {
                return drawOrderComparison;
            }
        }

        #endregion
    }
}
