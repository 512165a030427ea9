/*
 * Runs an in-game shop as one menu screen with three states: a BUY/SELL prompt, a list of the
 * shop's items or spells to buy, and a list of the player's own priced items to sell. LoadShop
 * must run before Update or Draw, because it stores the shop and player, resets the cursor,
 * snapshots equipment and stats, and builds the sell list. Update passes input to the handler for
 * currentState, and Draw renders that state from the same cursor and quantity fields. While buying
 * in an item shop, the highlighted armor, shield or accessory is put on the player each frame, and
 * RestorePlayerEquipment undoes it.
 */
namespace GaltaVik.Menu
{
	using System;
	using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Input.Touch;
	using GaltaVik.Items;

    public class ShopScreen : MenuScreen
    {
        /// <summary>
        /// Casts the base class's game to the concrete game type, which supplies the item and spell
        /// tables, settings, sounds and the screen stack.
        /// </summary>
        public GaltaVikGame GaltaVikGame { get { return (GaltaVikGame)game; } }

        // Content
        private Texture2D shopScreen;
        private Texture2D spellShopScreen;

        // Shop data
        protected Shop shop;
        /// <summary>
        /// One buffer is reused for every price, count and gold string drawn; each use calls Set
        /// before Append, so its text holds only until the next use.
        /// </summary>
        private GarbageFreeStringBuilder stringBuilder = new GarbageFreeStringBuilder();
        /// <summary>
        /// Pushed over the shop to refuse a purchase; every push in this class sets Message first.
        /// </summary>
        private MessageBoxScreen messageBox;

        // Screen Controls
        protected ShopState currentState;
        /// <summary>
        /// Which digit of quantity the Up and Down keys change: 0 for the ones digit, 1 for the
        /// tens digit.
        /// </summary>
        protected int quantityPosition;
        /// <summary>
        /// Amount being bought or sold while itemActive is true; it is set to 1 on entering
        /// quantity entry and clamped by the digit editors.
        /// </summary>
        protected int quantity;
        /// <summary>
        /// Absolute index into the list being shown (shop.ItemIDs when buying, playerItems when
        /// selling), not the on-screen row.
        /// </summary>
        private int selectedItem;
        /// <summary>
        /// Index of the first visible row; the handlers keep selectedItem between it and
        /// itemStartIndex + maxItems - 1.
        /// </summary>
        private int itemStartIndex;
        /// <summary>
        /// True while the player is choosing a quantity for the selected item rather than moving
        /// through the list; the list cursor flickers in this mode.
        /// </summary>
        private bool itemActive;
        /// <summary>
        /// Number of list rows visible at once; drawing, scrolling and the scroll arrows all use
        /// it.
        /// </summary>
        private int maxItems = 5;

        // Used for cancellation
        private int playerArmorID;
        /// <summary>
        /// Equipment worn when LoadShop ran, written back by RestorePlayerEquipment to undo the
        /// buying preview.
        /// </summary>
        private int playerAccessoryID;
        private int playerShieldID;
        /// <summary>
        /// Stats when LoadShop ran; they are never written back, only compared against the current
        /// stats by DrawStat to pick a color.
        /// </summary>
        private int playerHP;
        private int playerMP;
        private int playerAtk;
        private int playerDef;
        private int playerStr;
        private int playerTgh;
        private int playerVit;
        private int playerInt;

        // For buying and selling.
        protected Player player;
        /// <summary>
        /// Items the player may sell, rebuilt by LoadPlayerItems; selling indexes this list, not
        /// the shop's.
        /// </summary>
        protected List<Item> playerItems = new List<Item>();

        /// <summary>
        /// Option highlighted on the BUY/SELL prompt; only Buying or Selling is ever assigned, and
        /// confirming copies it into currentState.
        /// </summary>
        protected ShopState selectedState = ShopState.Buying;

        public ShopScreen(Game game, GraphicsDevice graphicsDevice, 
            ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
        {
            // Created once here and reused; Initialize and LoadContent forward to it.
            messageBox = new MessageBoxScreen(game, graphicsDevice, content, spriteBatch);
            messageBox.Message = "You don't have enough gold for that!";
        }

        /// <summary>
        /// Prepares the screen for one visit; it must be called before the screen is drawn or
        /// updated, because Draw and the handlers read shop and player.
        /// </summary>
        public void LoadShop(Shop shop, Player player)
        {
			this.shop = shop;
            this.player = player;

            selectedItem = 0;
            itemStartIndex = 0;

            // Spell shops have no selling, so they open straight on the buy list; other shops open
            // on the BUY/SELL prompt.
            if (shop.ShopType == "Spell")
                currentState = ShopState.Buying;
            else
                currentState = ShopState.PromptBuySell;
            selectedState = ShopState.Buying;

            // The snapshot is taken here, before any buying preview changes the player, so it
            // holds the real equipment and stats.
            playerAccessoryID = player.AccessoryID;
            playerArmorID = player.ArmorID;
            playerShieldID = player.ShieldID;
            playerAtk = player.Attack;
            playerDef = player.Defense;
            playerStr = player.Strength;
            playerTgh = player.Toughness;
            playerVit = player.Vitality;
            playerInt = player.Intelligence;
            playerHP = player.MaxHP;
            playerMP = player.MaxMP;

            LoadPlayerItems();
        }

        /// <summary>
        /// Rebuilds the sell list and pulls the cursor back into range, so it must run after each
        /// sale as well as on load.
        /// </summary>
        protected void LoadPlayerItems()
        {
            playerItems.Clear();
            foreach (Item item in GaltaVikGame.ItemList.Values)
            {
                // An item qualifies when its price is above zero and the player owns at least one;
                // an equipped item qualifies only with two or more owned, so the worn copy can
                // never be sold.
                if (item.Price > 0 && player.GetItemQuantity(item.ID) > 0)
                {
                    if (!player.ItemEquiped(item.ID))
                        playerItems.Add(item);
                    else if (player.ItemEquiped(item.ID) && player.GetItemQuantity(item.ID) > 1)
                        playerItems.Add(item);
                }
            }

            // Pulls the window back when the list shrank: with 6 items left and itemStartIndex 3,
            // the limit is 6 - 5 = 1, so it becomes 1; Math.Max keeps it at 0 for lists shorter
            // than five rows.
            if (itemStartIndex > playerItems.Count - maxItems)
                itemStartIndex = Math.Max(0, playerItems.Count - maxItems);

            // Keeps the cursor on a real row after the last of an item was sold; an empty list
            // leaves it at 0, which DrawPlayerItems and UpdateSelling guard against.
            if (selectedItem >= playerItems.Count)
                selectedItem = Math.Max(0, playerItems.Count - 1);
        }

        public override void Initialize()
        {
            messageBox.Initialize();
            base.Initialize();
        }

        public override void LoadContent()
        {
            // Textures
            shopScreen = Content.Load<Texture2D>("shop");
            spellShopScreen = Content.Load<Texture2D>("SpellShop" );
            messageBox.LoadContent();

            base.LoadContent();
        }

        /// <summary>
        /// Draws up to maxItems rows of the shop's stock from itemStartIndex, each with icon, name
        /// and price, plus the description of the selected entry.
        /// </summary>
        protected void DrawShopItems()
        {
            // Rows start at y 62 and are 20 pixels apart; the cursor sits 12 pixels left of the
            // icons.
            int yPosition = 62;
            int xPosition = 60;

            // Draw an indicator for the selected item
            if (!itemActive || GaltaVikGame.FlickerOn)
            {
                // The cursor row is the selection's offset into the window: selectedItem 6 with
                // itemStartIndex 2 gives row 4, so y = 62 + 4 + 80 = 146.
                spriteBatch.Draw(smallCursor, new Vector2(xPosition - 12, 
                    yPosition + 4 + (selectedItem - itemStartIndex) * 20), Color.White);
            }

            // Reads ItemIDs[i + itemStartIndex], so it relies on itemStartIndex never exceeding
            // Count - maxItems, which the scroll code in UpdateBuying maintains.
            for (int i = 0; i < Math.Min(shop.ItemIDs.Count, maxItems); i++)
            {
                Color color = Color.White;

                // ItemType = "Item" or "Spell"
                if (shop.ShopType == "Spell")
                {
                    Spell spell = GaltaVikGame.SpellList[shop.ItemIDs[i + itemStartIndex]];
                    // Spells the player already knows are grayed; the same color is used for the
                    // price drawn after this branch, while item rows always stay white.
                    if (player.HasSpell(shop.ItemIDs[i + itemStartIndex]))
                        color = Color.Gainsboro;
                    spriteBatch.Draw(spellIcons, new Rectangle(xPosition, yPosition, 16, 16),
                        new Rectangle(spell.IconSpriteSheetIndex.X * 16, spell.IconSpriteSheetIndex.Y * 16, 16, 16),
                        Color.White);
                    spriteBatch.DrawString(font, spell.Name, new Vector2(xPosition + 20, yPosition + 5), color, 
                        0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
                    stringBuilder.Set("Price: ");
                    stringBuilder.Append(spell.Price, 5);
                }
                else
                {
                    Item item = GaltaVikGame.ItemList[shop.ItemIDs[i + itemStartIndex]];
                    // Draw the item icon
                    spriteBatch.Draw(itemIcons, new Rectangle(xPosition, yPosition, 16, 16),
                        new Rectangle(item.SpriteSheetIndex.X * 16, item.SpriteSheetIndex.Y * 16, 16, 16),
                        Color.White);

                    // Draw item name
                    spriteBatch.DrawString(font, item.Name, new Vector2(xPosition + 20, yPosition + 5),
                        Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
                    // Draw prices
                    stringBuilder.Set("Price: ");
                    stringBuilder.Append(item.Price, 5);
                }

                spriteBatch.DrawString(font, stringBuilder.ToString(), new Vector2(xPosition + 160, yPosition + 5),
                    color, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
                yPosition += 20;
            }

            // Draw the descriptions...
            if (shop.ShopType == "Spell")
            {
            // The description always follows selectedItem, not the first visible row.
            spriteBatch.DrawString(font, GaltaVikGame.SpellList[shop.ItemIDs[selectedItem]].Description,
                new Vector2(xPosition, 190), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            }
            else
            {
                spriteBatch.DrawString(font, GaltaVikGame.ItemList[shop.ItemIDs[selectedItem]].Description,
                    new Vector2(xPosition, 190), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Same layout as DrawShopItems, but for playerItems with sell prices, and with the price
        /// column 10 pixels further right.
        /// </summary>
        protected void DrawPlayerItems()
        {
            // Returning on an empty list keeps playerItems[selectedItem] below from indexing an
            // empty list, since LoadPlayerItems leaves selectedItem at 0.
            if (playerItems.Count == 0) return;

            int yPosition = 62;
            int xPosition = 60;
            // Draw an indicator for the selected item
            if (!itemActive || GaltaVikGame.FlickerOn)
            {
                spriteBatch.Draw(smallCursor, new Vector2(xPosition - 12, yPosition + 4 + (selectedItem - itemStartIndex) * 20), 
                    Color.White);
            }
            
            for (int i = 0; i < Math.Min(playerItems.Count, maxItems); i++)
            {
                Item item = playerItems[i + itemStartIndex];
                // Draw the item icon
                spriteBatch.Draw(itemIcons, new Rectangle(xPosition, yPosition, 16, 16),
                    new Rectangle(item.SpriteSheetIndex.X * 16, item.SpriteSheetIndex.Y * 16, 16, 16),
                    Color.White);
                // Draw item name
                spriteBatch.DrawString(font, item.Name, new Vector2(xPosition + 20, 
                    yPosition + 5), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
                // Draw prices
                stringBuilder.Set("Price: ");
                stringBuilder.Append(item.SellPrice, 5);
                spriteBatch.DrawString(font, stringBuilder.ToString(), new Vector2(xPosition + 170, yPosition + 5),
                    Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);

                yPosition += 20;
            }

            // Draw the descriptions...
            spriteBatch.DrawString(font, playerItems[selectedItem].Description, 
                new Vector2(xPosition, 190), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Draws the background, title, the list or BUY/SELL prompt for currentState, the quantity
        /// panel while itemActive, the stat column for item shops and the gold total, all in one
        /// sprite batch.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Uses the game's sampler state; base.Draw is called only after End, outside this
            // batch.
            spriteBatch.Begin(SpriteSortMode.Deferred, null, GaltaVikGame.SamplerState,
                DepthStencilState.None, RasterizerState.CullNone);

            // Draw the shop screen
            if (shop.ShopType == "Spell")
            {
                spriteBatch.Draw(spellShopScreen, Vector2.Zero, Color.White);
            }
            else
            {
                spriteBatch.Draw(shopScreen, Vector2.Zero, Color.White);
            }

            // Draw the shop title
            spriteBatch.DrawString(font, shop.ShopTitle, new Vector2(50, 26),
                Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);


            // Draw the shop or player items
            if (currentState == ShopState.Buying || currentState == ShopState.Selling)
            {
                if (currentState == ShopState.Buying)
                    DrawShopItems();
                else if (currentState == ShopState.Selling)
                    DrawPlayerItems();

                // Draw arrows above and below the item list
                int listCount = currentState == ShopState.Selling ? playerItems.Count : shop.ItemIDs.Count;
                // Up arrow appears when rows are hidden above the window.
                if (itemStartIndex > 0)
                    spriteBatch.Draw(moreArrow, new Vector2(180, 58), Color.White);
                // Down arrow appears when rows are hidden below: with 7 entries, itemStartIndex 1
                // shows it (1 < 7 - 5) and 2 hides it.
                if (itemStartIndex < listCount - maxItems && listCount > maxItems)
                    spriteBatch.Draw(moreArrow, new Rectangle(180, 157, moreArrow.Width, moreArrow.Height), null,
                        Color.White, 0, Vector2.Zero, SpriteEffects.FlipVertically, 0);
            }
            else
            {
                // In the prompt state, the cursor is placed by selectedState, the option that Up
                // and Down choose in UpdatePromptBuySell.
                spriteBatch.DrawString(font, "What do you want to do?", 
                    new Vector2(50, 60), Color.White);

                spriteBatch.DrawString(font, "BUY", new Vector2(90, 90), Color.White, 
                    0, Vector2.Zero, 1, SpriteEffects.None, 0);
                spriteBatch.DrawString(font, "SELL", new Vector2(90, 110), Color.White, 
                    0, Vector2.Zero, 1, SpriteEffects.None, 0);

                // 113 - 20 = 93 puts the cursor beside BUY (drawn at y 90), and 113 sits beside
                // SELL at y 110.
                Vector2 cursorPos = new Vector2(76, 113 - 20);
                if (selectedState == ShopState.Selling)
                    cursorPos = new Vector2(76, 113);

                spriteBatch.Draw(smallCursor, cursorPos, Color.White);
            }

            // Draw the quantity and price if we're in item mode
            if (itemActive && shop.ShopType == "Item")
            {
                Item item;
                // The item being counted comes from the shop while buying and from playerItems
                // while selling, matching what selectedItem indexes.
                if (currentState == ShopState.Buying)
                    item = GaltaVikGame.ItemList[shop.ItemIDs[selectedItem]];
                else 
                    item = playerItems[selectedItem];
                stringBuilder.Set("");
                // Shows how many the player already owns, which sets the 99 cap when buying and
                // the limit when selling.
                stringBuilder.Append(player.GetItemQuantity(item.ID), 0);
                spriteBatch.DrawString(font, stringBuilder.ToString(), new Vector2(366 + 6, 58),
                    Color.White);

                // Draw the quantity
                stringBuilder.Set("x ");
                // The quantity display pairs with the two editable digits; quantityPosition picks
                // which one is underlined below.
                stringBuilder.Append(quantity, 2, '0');
                spriteBatch.DrawString(font, stringBuilder.ToString(), new Vector2(360, 74),
                    Color.White);
                // Draw the flickering underscore
                if (GaltaVikGame.SlowFlickerOn)
                {
                    int xPosition = 373;
                    // The underscore sits under the ones digit at x 373 and moves 5 pixels left to
                    // x 368 for the tens digit.
                    if (quantityPosition == 1)
                        xPosition -= 5;
                    spriteBatch.DrawString(font, "_", new Vector2(xPosition, 74 + 2), Color.White);
                }

                // Draw the price
                stringBuilder.Set("");
                // The total is quantity times the buy price or the sell price, the same products
                // that UpdateBuying checks against gold and UpdateSelling pays out.
                if (currentState == ShopState.Buying)
                    stringBuilder.Append(quantity * GaltaVikGame.ItemList[shop.ItemIDs[selectedItem]].Price, 10);
                else if (currentState == ShopState.Selling)
                    stringBuilder.Append(quantity * playerItems[selectedItem].SellPrice, 10);
                spriteBatch.DrawString(font, stringBuilder.ToString(), new Vector2(328, 92),
                    Color.White);
            }

            // Draw the player stats if we're in shopping mode
            if (shop.ShopType == "Item")
            {
                // Each pair compares the LoadShop snapshot with the live stat, which during buying
                // is read with the highlighted equipment put on by UpdateBuying.
                DrawStat(playerHP, player.MaxHP, new Vector2(328, 112));
                DrawStat(playerMP, player.MaxMP, new Vector2(365, 112));
                DrawStat(playerAtk, player.Attack, new Vector2(328, 123));
                DrawStat(playerDef, player.Defense, new Vector2(365, 123));
                DrawStat(playerStr, player.Strength, new Vector2(328, 134));
                DrawStat(playerTgh, player.Toughness, new Vector2(365, 134));
                DrawStat(playerVit, player.Vitality, new Vector2(328, 145));
                DrawStat(playerInt, player.Intelligence, new Vector2(365, 145));
            }

            // Draw the player's gold
            stringBuilder.Set("");
            stringBuilder.Append(player.Gold, 8, '0');

            spriteBatch.DrawString(font, stringBuilder.ToString(), new Vector2(335, 159), 
                Color.White);
            spriteBatch.End();
            base.Draw(gameTime);
        }

        /// <summary>
        /// Draws currentAmt in a color that shows its change from startAmt: yellow when above,
        /// silver when below, white when equal.
        /// </summary>
        protected void DrawStat(int startAmt, int currentAmt, Vector2 position)
        {
            stringBuilder.Set("");
            stringBuilder.Append(currentAmt, 3, ' ');
            Color color = Color.White;

            if (currentAmt > startAmt) 
                color = Color.Yellow;
            else if (currentAmt < startAmt) 
                color = Color.Silver;

            spriteBatch.DrawString(font, stringBuilder.ToString(), position, color);
        }


        /// <summary>
        /// Handles input in the buy list for both shop kinds: back, quantity entry for items, list
        /// scrolling, and the equipment preview at the end.
        /// </summary>
        protected void UpdateBuying()
        {
            if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.BackButton)
                || InputManager.KeyJustPressed(GaltaVikGame.Settings.BackKeys))
            {
                // In a spell shop, back closes the screen at once, because there is no prompt to
                // return to.
                if (shop.ShopType == "Spell")
                {
                    this.GaltaVikGame.PopScreen(this);
                }
                else
                {
                    // Back first leaves quantity entry; only a second back undoes the preview and
                    // returns to the prompt.
                    if (itemActive)
                        itemActive = !itemActive;
                    else
                    {
                        RestorePlayerEquipment();
                        currentState = ShopState.PromptBuySell;
                    }
                }
                GaltaVikGame.PlaySFX("CursorMoved");
                // Returning here skips the preview at the end, so the equipment just restored
                // stays in place when leaving for the prompt.
                return;
            }

            // If the user is in item selection mode.
            if (itemActive)
            {
                if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton)
                    || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
                {
                    GaltaVikGame.PlaySFX("CursorMoved");
                    // Gold is checked before the 99-per-item cap, so the gold message wins when
                    // both checks fail; only when both pass is the item added and the gold taken.
                    // itemActive stays true after a purchase, so the same amount can be bought
                    // again.
                    if (quantity * GaltaVikGame.ItemList[shop.ItemIDs[selectedItem]].Price > player.Gold)
                    {
                        messageBox.Message = "You do not have enough gold for that!";
                        GaltaVikGame.PlaySFX("Prohibited");
                        GaltaVikGame.PushScreen(messageBox);
                    }
                    else if (quantity + player.GetItemQuantity(shop.ItemIDs[selectedItem]) > 99)
                    {
                        messageBox.Message = "You cannot own more than 99 of an item!";
                        GaltaVikGame.PlaySFX("Prohibited");
                        GaltaVikGame.PushScreen(messageBox);
                    }
                    else
                    {
                        // Purchase item.
                        GaltaVikGame.PlaySFX("ItemBought");
                        player.AddItemQuantity(shop.ItemIDs[selectedItem], quantity);
                        player.Gold -= quantity * GaltaVikGame.ItemList[shop.ItemIDs[selectedItem]].Price;
                    }
                }
                // Right selects the ones digit and Left the tens digit, matching their positions
                // on screen.
                if (InputManager.InputDirectionPressed(InputDirection.Right))
                {
                    // Move to the zero column
                    quantityPosition = 0;
                    GaltaVikGame.PlaySFX("CursorMoved");
                }
                else if (InputManager.InputDirectionPressed(InputDirection.Left))
                {
                    // Move to the one column
                    quantityPosition = 1;
                    GaltaVikGame.PlaySFX("CursorMoved");
                }
                if (InputManager.InputDirectionHeld(InputDirection.Down))
                {
                    // The cap is the room left under 99 owned; if the player already holds 99, it
                    // is 0, and the clamp below then gives 0.
                    int maxQuantity = 99 - player.GetItemQuantity(shop.ItemIDs[selectedItem]);

                    // Splits quantity into digits, so 37 gives ones 7 and tens 3; Down lowers the
                    // chosen digit and wraps 0 to 9.
                    int ones = quantity % 10;
                    int tens = (quantity - ones) / 10;
                    if (quantityPosition == 0)
                    {
                        ones--;
                        if (ones < 0) ones = 9;
                    }
                    else
                    {
                        tens--;
                        if (tens < 0) tens = 9;
                    }

                    // Rebuilds the number, then clamps it to at least 1 and at most the cap:
                    // quantity 10 on the ones digit becomes 19, then 4 if the player owns 95.
                    quantity = (int)MathHelper.Min((int)MathHelper.Max(1, tens * 10 + ones), maxQuantity);

                    GaltaVikGame.PlaySFX("CursorMoved");
                }
                else if (InputManager.InputDirectionHeld(InputDirection.Up))
                {
                    int maxQuantity = 99 - player.GetItemQuantity(shop.ItemIDs[selectedItem]);

                    int ones = quantity % 10;
                    int tens = (quantity - ones) / 10;
                    // Up adds one to the chosen digit and wraps 9 to 0; 09 on the ones digit gives
                    // 00, which the clamp raises to 1.
                    if (quantityPosition == 0)
                        ones = (ones + 1) % 10;
                    else
                        tens = (tens + 1) % 10;

                    quantity = (int)MathHelper.Min((int)MathHelper.Max(1, tens * 10 + ones), maxQuantity);
                
                    GaltaVikGame.PlaySFX("CursorMoved");
                }
            }
            else // The user is scrolling through the list.
            {
                if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton)
                || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
                {
                    // Spells are bought one at a time straight from the list, so a spell shop
                    // never enters quantity entry.
                    if (shop.ShopType == "Spell")
                    {
                        Spell spell = GaltaVikGame.SpellList[shop.ItemIDs[selectedItem]];
                        // A known spell is refused first, then one the player can't afford;
                        // otherwise the spell is granted and its price taken.
                        if (player.HasSpell(spell.ID))
                        {
                            messageBox.Message = "You already know that one!";
                            GaltaVikGame.PlaySFX("Prohibited");
                            GaltaVikGame.PushScreen(messageBox);
                        }
                        else if (spell.Price > player.Gold)
                        {
                            messageBox.Message = "You do not have enough gold for that!";
                            GaltaVikGame.PlaySFX("Prohibited");
                            GaltaVikGame.PushScreen(messageBox);
                        }
                        else
                        {
                            // Purchase item.
                            GaltaVikGame.PlaySFX("ItemBought");
                            player.GiveSpell(spell.ID);
                            player.Gold -= spell.Price;
                        }
                    }
                    else
                    {
                        GaltaVikGame.PlaySFX("CursorMoved");
                        // Item shops switch to quantity entry, starting at 1 on the ones digit.
                        itemActive = true;
                        quantityPosition = 0;
                        quantity = 1;
                    }
                }
                if (InputManager.InputDirectionHeld(InputDirection.Down))
                {
                    // Down moves the cursor; the window scrolls only once the cursor would pass
                    // the last visible row and rows remain below.
                    if (selectedItem < shop.ItemIDs.Count - 1)
                    {
                        selectedItem++;
                        GaltaVikGame.PlaySFX("CursorMoved");
                        if (selectedItem - itemStartIndex > maxItems - 1 &&
                            itemStartIndex < shop.ItemIDs.Count - maxItems) 
                            itemStartIndex++;
                    }
                }
                else if (InputManager.InputDirectionHeld(InputDirection.Up))
                {
                    if (selectedItem > 0)
                    {
                        selectedItem--;
                        // Up also shifts the window up by one whenever it is not at the top, so
                        // the cursor keeps its row and the window moves with it.
                        if (itemStartIndex > 0) itemStartIndex--;
                        GaltaVikGame.PlaySFX("CursorMoved");
                    }
                }
            }

            // Runs every frame in an item shop: it puts the saved equipment back, then wears the
            // highlighted item if it is armor, a shield or an accessory. As a result, only one
            // slot ever differs from the snapshot, and Draw's stats reflect it.
            if (shop.ShopType == "Item")
            {
                RestorePlayerEquipment();
                Item item = GaltaVikGame.ItemList[shop.ItemIDs[selectedItem]];
                if (item is Armor)
                {
                    player.ArmorID = item.ID;
                }
                else if (item is Shield)
                {
                    player.ShieldID = item.ID;
                }
                else if (item is Accessory)
                {
                    player.AccessoryID = item.ID;
                }
            }
        }

        /// <summary>
        /// Handles the sell list: back, quantity entry with a cap that keeps one worn copy, and
        /// list scrolling over playerItems.
        /// </summary>
        protected void UpdateSelling()
        {
            if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.BackButton)
                || InputManager.KeyJustPressed(GaltaVikGame.Settings.BackKeys))
            {
                if (itemActive)
                    itemActive = !itemActive;
                else
                {
                    // No preview happens while selling, so returning to the prompt needs no
                    // equipment restore.
                    currentState = ShopState.PromptBuySell;
                }
                GaltaVikGame.PlaySFX("CursorMoved");
                return;
            }

            // If the user is in item selection mode.
            if (itemActive)
            {
                if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton)
                    || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
                {
                    GaltaVikGame.PlaySFX("CursorMoved");
                    // A sale leaves quantity entry, takes the items, pays quantity times the sell
                    // price and rebuilds the list, which may drop the item and move the cursor.
                    itemActive = false;
                    // Give money to player and take away item.
                    player.AddItemQuantity(playerItems[selectedItem].ID, -quantity);
                    player.Gold += quantity * playerItems[selectedItem].SellPrice;
                    GaltaVikGame.PlaySFX("ItemBought");

                    // Reload the player's item list.
                    LoadPlayerItems();
                    // Returning here keeps the direction checks below from acting on the rebuilt
                    // list this frame.
                    return;
                }
                if (InputManager.InputDirectionPressed(InputDirection.Right))
                {
                    // Move to the zero column
                    quantityPosition = 0;
                    GaltaVikGame.PlaySFX("CursorMoved");
                }
                else if (InputManager.InputDirectionPressed(InputDirection.Left))
                {
                    // Move to the one column
                    quantityPosition = 1;
                    GaltaVikGame.PlaySFX("CursorMoved");
                }
                if (InputManager.InputDirectionHeld(InputDirection.Down))
                {
                    // Players may not sell equiped items.
                    int maxQuantity = player.GetItemQuantity(playerItems[selectedItem].ID);
                    // The cap is the owned count, one less if worn, so owning 3 with one equipped
                    // allows 2. LoadPlayerItems lists a worn item only when two or more were
                    // owned, so the cap for a listed item starts at least at 1.
                    if (player.ItemEquiped(playerItems[selectedItem].ID)) maxQuantity--;

                    // Digit editing and clamping work as in UpdateBuying, but against this cap.
                    int ones = quantity % 10;
                    int tens = (quantity - ones) / 10;
                    if (quantityPosition == 0)
                    {
                        ones--;
                        if (ones < 0) ones = 9;
                    }
                    else
                    {
                        tens--;
                        if (tens < 0) tens = 9;
                    }

                    quantity = (int)MathHelper.Min((int)MathHelper.Max(1, tens * 10 + ones), maxQuantity);

                    GaltaVikGame.PlaySFX("CursorMoved");
                }
                else if (InputManager.InputDirectionHeld(InputDirection.Up))
                {
                    // Players may not sell equiped items.
                    int maxQuantity = player.GetItemQuantity(playerItems[selectedItem].ID);
                    if (player.ItemEquiped(playerItems[selectedItem].ID)) maxQuantity--;

                    int ones = quantity % 10;
                    int tens = (quantity - ones) / 10;
                    if (quantityPosition == 0)
                        ones = (ones + 1) % 10;
                    else
                        tens = (tens + 1) % 10;

                    quantity = (int)MathHelper.Min((int)MathHelper.Max(1, tens * 10 + ones), maxQuantity);

                    GaltaVikGame.PlaySFX("CursorMoved");
                }
            }
            else // The user is scrolling through the list.
            {
                // Quantity entry can only start on a non-empty list, so playerItems[selectedItem]
                // is never read from an empty list in this method.
                if (playerItems.Count > 0)
                {
                    if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton)
                        || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
                    {
                        GaltaVikGame.PlaySFX("CursorMoved");
                        itemActive = true;
                        quantityPosition = 0;
                        quantity = 1;
                    }
                }
                if (InputManager.InputDirectionHeld(InputDirection.Down))
                {
                    if (selectedItem < playerItems.Count - 1)
                    {
                        selectedItem++;
                        GaltaVikGame.PlaySFX("CursorMoved");
                        // Scrolling follows the same rules as the buy list, bounded by
                        // playerItems.Count.
                        if (selectedItem - itemStartIndex > maxItems - 1 &&
                            itemStartIndex < playerItems.Count - maxItems)
                        {
                            itemStartIndex++;
                        }
                    }
                }
                else if (InputManager.InputDirectionHeld(InputDirection.Up))
                {
                    if (selectedItem > 0)
                    {
                        selectedItem--;
                        if (itemStartIndex > 0) itemStartIndex--;
                        GaltaVikGame.PlaySFX("CursorMoved");
                    }
                }
            }
        }

        /// <summary>
        /// Handles the BUY/SELL prompt: back closes the shop, confirm enters the highlighted state,
        /// Down picks SELL and Up picks BUY.
        /// </summary>
        protected void UpdatePromptBuySell()
        {
            if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.BackButton) ||
                InputManager.KeyJustPressed(GaltaVikGame.Settings.BackKeys))
            {
                this.GaltaVikGame.PopScreen(this);
            }
            else if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton)
                || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
            {
                // The cursor starts at the top of whichever list is entered, because the two lists
                // have different lengths.
                selectedItem = 0;
                itemStartIndex = 0;

                currentState = selectedState;
                GaltaVikGame.PlaySFX("CursorMoved");
            }
            // Direction is read even on the frame confirm was pressed, but currentState was
            // already copied, so a change here only affects the next visit to the prompt.
            if (InputManager.InputDirectionHeld(InputDirection.Down))
            {
                selectedState = ShopState.Selling;
                GaltaVikGame.PlaySFX("CursorMoved");
            }
            else if (InputManager.InputDirectionHeld(InputDirection.Up))
            {
                selectedState = ShopState.Buying;
                GaltaVikGame.PlaySFX("CursorMoved");
            }
        }

        /// <summary>
        /// Only the handler for the current state runs each frame; a state change made inside a
        /// handler takes effect on the next frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Update for buying state.
            if (currentState == ShopState.Buying)
                UpdateBuying();
            // Update for deciding between buying and selling.
            else if (currentState == ShopState.PromptBuySell)
                UpdatePromptBuySell();
            // Update for selling state.
            else if (currentState == ShopState.Selling) UpdateSelling();
            
            base.Update(gameTime);
        }

        /// <summary>
        /// Writes the LoadShop equipment snapshot back to the player; the stat snapshot is not
        /// touched.
        /// </summary>
        protected void RestorePlayerEquipment()
        {
            // Restore the player's current equipment.
            player.AccessoryID = playerAccessoryID;
            player.ArmorID = playerArmorID;
            player.ShieldID = playerShieldID;
        }

        /// <summary>
        /// PromptBuySell is the BUY/SELL choice; Buying and Selling are the two lists, and they
        /// double as the values of selectedState.
        /// </summary>
        protected enum ShopState
        {
            PromptBuySell,
            Buying,
            Selling
        }
    }
}
