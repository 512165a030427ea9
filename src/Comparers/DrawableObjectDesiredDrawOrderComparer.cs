/*
 * Orders drawable entities by DesiredDrawOrder in ascending order, so sorting with it puts lower
 * values first.
 */
using System;
using System.Collections.Generic;

namespace GaltaVik.Comparers
{
    class DrawableObjectDesiredDrawOrderComparer : IComparer<DrawableEntity>
    {
        public int Compare(DrawableEntity drawableEntity1, DrawableEntity drawableEntity2)
        {
            return drawableEntity1.DesiredDrawOrder.CompareTo(drawableEntity2.DesiredDrawOrder);
        }
    }
}
