/*
 * Describes an inventory item read from one XML element and applies its effect to a player when
 * used. The constructor parses required and optional attributes. Use dispatches on the upper-cased
 * Action text, calls the player's heal or stat methods, and removes one of the item from the
 * player's inventory when the use counts.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml.Linq;

namespace GaltaVik.Items
{
    public class Item
    {
        protected int id;
        protected String name;
        protected int value;
        protected bool equippable;
        protected bool useable;
        protected bool keyItem;
        protected String description;
        protected Point spriteSheetIndex;
        /// <summary>
        /// Stored upper-cased, so IsFood and Use match Action values written in any letter case;
        /// null when the attribute is absent.
        /// </summary>
        protected String action;
        protected int price;
        protected int givenEventID;
        protected int sellPrice;

        public bool IsFood
        {
            get { return action == "FOOD"; }
        }

        public int GivenEventID
        {
            get { return givenEventID; }
        }

        public bool KeyItem
        {
            get { return keyItem; }
        }

        public int SellPrice
        {
            get { return sellPrice; }
        }

        public int ID
        {
            get { return id; }
        }

        public String Name
        {
            get { return name; }
        }

        public int Value
        {
            get { return value; }
        }

        public String Description
        {
            get { return description; }
        }

        public virtual bool Useable
        {
            get { return useable; }
        }

        public virtual bool Equippable
        {
            get { return equippable; }
        }

        public Point SpriteSheetIndex
        {
            get { return spriteSheetIndex; }
        }

        public int Price
        {
            get { return price; }
        }

        public Item(XElement itemNode)
        {
            // SpriteSheetIndex must read "x,y"; for example, "3,1" gives X 3 and Y 1. A missing
            // attribute throws NullReferenceException, and a non-number throws FormatException.
            spriteSheetIndex = new Point
            {
                X = Int32.Parse(itemNode.Attribute("SpriteSheetIndex").Value.Split(new char[] { ',' })[0]),
                Y = Int32.Parse(itemNode.Attribute("SpriteSheetIndex").Value.Split(new char[] { ',' })[1])
            };

            equippable = false;
            // ID, Name and Description are required in the same way; the remaining attributes are
            // optional and keep 0, false or null when absent.
            id = Int32.Parse(itemNode.Attribute("ID").Value);
            name = itemNode.Attribute("Name").Value;
            description = itemNode.Attribute("Description").Value;

            if (itemNode.Attribute("Value") != null)
            {
                value = Int32.Parse(itemNode.Attribute("Value").Value);
            }

            if (itemNode.Attribute("Action") != null)
            {
                action = itemNode.Attribute("Action").Value.ToUpper();
            }

            if (itemNode.Attribute("Equippable") != null)
            {
                equippable = Boolean.Parse(itemNode.Attribute("Equippable").Value);
            }

            if (itemNode.Attribute("Useable") != null)
            {
                useable = Boolean.Parse(itemNode.Attribute("Useable").Value);
            }

            if (itemNode.Attribute("Price") != null)
            {
                price = Int32.Parse(itemNode.Attribute("Price").Value);
            }

            if (itemNode.Attribute("KeyItem") != null)
            {
                keyItem = Boolean.Parse(itemNode.Attribute("KeyItem").Value);
            }

            if (itemNode.Attribute("GivenEventID") != null)
            {
                givenEventID = Int32.Parse(itemNode.Attribute("GivenEventID").Value);
            }

            // Sell price is half the price truncated toward zero; for example, a price of 15 gives
            // 7, and an item without Price sells for 0.
            sellPrice = (int)(price / 2f);
        }

        public bool Use(Player player)
        {
            // Starts true, so stat boosts, an action with no branch here and a null action all
            // count as used and consume one item.
            bool used = true;

            if (action == "HEALHP")
            {
                used = player.HealHP(value);
            }

            if (action == "HEALSTATUS")
            {
                used = player.HealStatus();
            }

            // Heals exactly the missing amount, which is 0 at full HP; the player's method decides
            // whether that counts as used.
            if (action == "FULLHP")
            {
                used = player.HealHP(player.MaxHP - player.HP);
            }

            if (action == "HEALMP")
            {
                used = player.HealMP(value);
            }

            if (action == "FULLMP")
            {
                used = player.HealMP(player.MaxMP - player.MP);
            }

            // Each stat action raises the base stat by 1; no limit is checked here.
            if (action == "STRUP")
            {
                player.AddToBaseStat(StatTypes.STR, 1);
            }

            if (action == "TGHUP")
            {
                player.AddToBaseStat(StatTypes.TGH, 1);
            }

            if (action == "VITUP")
            {
                player.AddToBaseStat(StatTypes.VIT, 1);
            }

            if (action == "INTUP")
            {
                player.AddToBaseStat(StatTypes.INT, 1);
            }

            // One is removed only when the use counted.
            if (used)
            {
                player.AddItemQuantity(ID, -1);
            }

            return used;
        }
    }
}
