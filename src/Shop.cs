/*
 * Holds what a shop offers: the IDs of its items plus a title and a type string, all set at
 * construction and only read afterwards.
 */
using System.Collections.Generic;

namespace GaltaVik
{
    public class Shop
    {
        protected List<int> itemIDs;
        protected string shopTitle;
        protected string shopType;

        public List<int> ItemIDs
        {
            get { return itemIDs; }
        }

        public string ShopTitle
        {
            get { return shopTitle; }
        }

        public string ShopType
        {
            get { return shopType; }
        }

        public Shop(List<int> itemIDs, string shopTitle, string shopType)
        {
            // Keeps the caller's list object itself, so later changes to that list show through
            // ItemIDs.
            this.itemIDs = itemIDs;
            this.shopTitle = shopTitle;
            this.shopType = shopType;
        }
    }
}
