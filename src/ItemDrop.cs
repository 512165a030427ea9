/*
 * Runs a dropped item pickup through the same timed birth hop, idle and blinking dying phases as
 * the coin drop, but it carries an item ID instead of an amount. Spawn stores the ID and the
 * resting spot and starts the birth timer. Update moves through the phases on one shared Timer and
 * finally sets Enabled to false. Draw looks the ID up in the game's item list and cuts that item's
 * 16 by 16 icon from the icon sheet loaded in LoadContent.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GaltaVik.Items;

namespace GaltaVik
{
    class ItemDrop : DrawableEntity
    {
        public enum ItemDropState
        {
            Birth,
            Idle,
            Dying
        }

        private int itemID;
        private Vector2 dropPosition;
        protected Texture2D itemIcons;
        private ItemDropState currentState;

        private SpriteAnimation itemAnimation;

        Timer timer = new Timer();
        float birthLength = 500;
        float idleLength = 8000;
        float deathLength = 3000;

        #region Properties

        /// <summary>
        /// Read only when Birth hands over to Idle. A value set before Spawn or during Birth
        /// applies to the current drop. A value set during Idle or Dying waits until the next
        /// spawned drop reaches Idle.
        /// </summary>
        public float IdleLength
        {
            get { return idleLength; }
            set { idleLength = value; }
        }

        public int ItemID
        {
            get { return itemID; }
        }

        public ItemDropState CurrentState
        {
            get { return currentState; }
        }

        public override Rectangle WorldSpaceCollisionBox
        {
            get
            {
                return new Rectangle((int)Position.X, (int)Position.Y, 5, 7);
            }
        }

        #endregion

        #region Initialization Methods

        public ItemDrop(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
            
        }

        #endregion

        #region Methods

        /// <summary>
        /// Spawn touches no animation, so unlike the coin it can run before LoadContent; Draw still
        /// needs itemIcons to be loaded.
        /// </summary>
        public void Spawn(Vector2 position, int itemID)
        {
            this.dropPosition = position;
            this.Position = position;
            this.itemID = itemID;
            timer.Play(birthLength);
            Enabled = true;

            currentState = ItemDropState.Birth;
        }

        public override void LoadContent()
        {
            itemIcons = FieldScreen.Content.Load<Texture2D>("Menu//ItemIcons");
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {   
            if (currentState == ItemDropState.Birth)
            {
                float yOffset = 0f;
                timer.Update(gameTime);
                // This is the same arc as the coin's: the offset starts at 0, reaches -24 at the
                // midpoint of birthLength and falls back toward 0 at the end.
                if (timer.CounterPercent > 0.5f)
                    yOffset = -24f * ((birthLength - timer.Counter) / (birthLength / 2));
                else
                    yOffset = -24f * (timer.Counter / (birthLength / 2));

                if (timer.Complete)
                {
                    Position = dropPosition;
                    currentState = ItemDropState.Idle;
                    timer.Play(idleLength);
                }

                Position = new Vector2(dropPosition.X, dropPosition.Y + yOffset);
            }
            else
            {
                if (currentState == ItemDropState.Idle)
                {
                    timer.Update(gameTime);
                    if (timer.Complete)
                    {
                        currentState = ItemDropState.Dying;
                        timer.Play(deathLength);
                    }
                }
                else
                {
                    if (currentState == ItemDropState.Dying)
                    {
                        timer.Update(gameTime);
                        if (timer.Complete)
                        {
                            Enabled = false;
                        }
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Dying frames are drawn only while FlickerOn is true.
            if (currentState != ItemDropState.Dying || FieldScreen.GaltaVikGame.FlickerOn)
            {
                Item item = GaltaVikGame.ItemList[itemID];
                // The source cell is SpriteSheetIndex times 16, so an index of (2, 3) reads the 16
                // by 16 square at (32, 48).
                FieldScreen.SpriteBatch.Draw(
                    itemIcons,
                    Position,
                    new Rectangle(item.SpriteSheetIndex.X * 16, item.SpriteSheetIndex.Y * 16, 16, 16),
                    Color.White
                    );
            }
            base.Draw(gameTime);
        }

        #endregion
    }
}
