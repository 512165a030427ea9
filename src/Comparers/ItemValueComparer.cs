/*
 * Orders items by ascending Value, for any sort or collection taking an IComparer<Item>.
 */
using System;
using System.Collections.Generic;
using GaltaVik.Items;

namespace GaltaVik.Comparers
{
    class ItemValueComparer : IComparer<Item>
    {
        #region IComparer<Item> Members

        public int Compare(Item item1, Item item2)
        {
            // Equal values return zero, so sort order of ties depends on the caller's algorithm.
            return item1.Value.CompareTo(item2.Value);

        }

        #endregion
    }
}
