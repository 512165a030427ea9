/*
 * Orders SpriteAnimation instances by DesiredDrawOrder, so sorting with it puts lower draw-order
 * values first.
 */
using System;
using System.Collections.Generic;

namespace GaltaVik.Comparers
{
    class SpriteAnimationDesiredDrawOrderComparer : IComparer<SpriteAnimation>
    {

        #region IComparer<SpriteAnimation> Members

        public int Compare(SpriteAnimation drawableEntity1, SpriteAnimation drawableEntity2)
        {
            return drawableEntity1.DesiredDrawOrder.CompareTo(drawableEntity2.DesiredDrawOrder);
        }

        #endregion
    }
}
