/*
 * A solid chest entity that draws one of two equal-width frames from a single texture and collides
 * as a box one frame in size at its position. The item, quantity, key item and event IDs are fixed
 * when it is built, and Opened is left for other code to set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik
{
    /// <summary>
    /// A solid chest on the map. Player.Examine opens it; its sheet holds two frames side by side: closed, open.
    /// </summary>
    public class TreasureChest : DrawableEntity
    {
        private Texture2D spriteSheet;

        public int ID { get; private set; }
        public bool Opened { get; set; }
        public int ItemID { get; private set; }
        public int Quantity { get; private set; }
        public int KeyItemID { get; private set; }
        public int EventID { get; private set; }

        public override Rectangle WorldSpaceCollisionBox
        {
            get
            {
                // Half the sheet's width, since the sheet holds two frames side by side. This
                // needs LoadContent to have run first, because spriteSheet is unset until then.
                return new Rectangle((int)position.X, (int)position.Y, spriteSheet.Width / 2, spriteSheet.Height);
            }
        }

        public TreasureChest(int chestID, Vector2 position, int itemID, int quantity, int keyItemID, int eventID, FieldScreen fieldScreen)
            : base(fieldScreen)
        {
            ID = chestID;
            Position = position;
            ItemID = itemID;
            Quantity = quantity;
            KeyItemID = keyItemID;
            EventID = eventID;
        }

        public override void LoadContent()
        {
            spriteSheet = FieldScreen.Content.Load<Texture2D>("TreasureChest");
            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            int width = spriteSheet.Width / 2;
            // Opened picks the source X: 0 gives the closed frame and width gives the open one.
            // For example, a 64 px sheet gives 32 px frames at X 0 or 32.
            FieldScreen.SpriteBatch.Draw(spriteSheet, position, new Rectangle(Opened ? width : 0, 0, width, spriteSheet.Height), Color.White);
            base.Draw(gameTime);
        }
    }
}
