/*
 * Gives the field screen's player a quantity of an item when the event begins, with the item ID
 * and quantity read from the "ItemID" and "Quantity" XML attributes. For a key item with a
 * positive quantity it also lowers the volume, plays the level-up sound and records the item as
 * the last key item received. The event ends on its first update.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    public class GiveItem : Event
    {
        int itemID;
        int quantity;

        #region Properties
        public int ItemID
        {
            get
            {
                return itemID;
            }
            set
            {
                itemID = value;
            }
        }

        public int Quantity
        {
            get
            {
                return quantity;
            }
            set
            {
                quantity = value;
            }
        }

        public override bool Asynchronous
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Constructors
        public GiveItem(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }
        #endregion

        /// <summary>
        /// Begin this event
        /// </summary>        
        public override void BeginEvent()
        {
            // item recieved
            if (GaltaVikGame.ItemList[itemID].KeyItem && quantity > 0)
            {
                // Done before the sound plays, and only on the key-item branch; ordinary items add
                // silently.
                fieldScreen.VolumeModifier = 0.1f;
                GaltaVikGame.PlaySFX("LevelUp");
                fieldScreen.Player.KeyItemRecieved = itemID;
            }
            // Runs for every item, whether or not it is a key item. The quantity goes through as
            // loaded, so zero or negative values still reach AddItemQuantity.
            fieldScreen.Player.AddItemQuantity(itemID, quantity);

            base.BeginEvent();
        }

        /// <summary>
        /// Called if event is running
        /// </summary>
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Ending on the first update means this event lasts exactly one update after
            // BeginEvent.
            EndEvent();

            base.Update(gameTime);
        }

        /// <summary>
        /// Load all attributes needed for this event from XML
        /// </summary>
        public override void LoadXML(XElement node)
        {
            XAttribute attribute;

            // item ID
            attribute = node.Attribute("ItemID");
            // A missing attribute makes attribute null and the Value access throws; a non-numeric
            // value makes int.Parse throw.
            itemID = int.Parse(attribute.Value);

            // quantity
            attribute = node.Attribute("Quantity");
            quantity = int.Parse(attribute.Value);

            base.LoadXML(node);
        }
    }
}
