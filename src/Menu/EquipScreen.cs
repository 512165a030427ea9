/*
 * Lets the player choose the active spell, weapon, armor, shield, accessory or equippable item,
 * and writes the chosen ID back onto the player. LoadEquipScreen has to run before the screen is
 * shown. It fills the list for one category string, puts the cursor on the entry currently in use
 * and works out the first visible row. Update then moves the cursor and the scroll offset together
 * and clamps the offset so that a window of at most five rows stays inside the list. Draw renders
 * that same window with icons, names and the selected entry's description, and confirming or
 * pressing back pops the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using GaltaVik.Items;
using GaltaVik.Comparers;

namespace GaltaVik.Menu
{
    class EquipScreen : MenuScreen
    {
        Texture2D equipScreen;
        /// <summary>
        /// Holds Spell objects when type is "SPELL" and Item objects otherwise. Draw and Update
        /// cast entries according to type, and each load fills the list for one category only.
        /// </summary>
        List<Object> items = new List<Object>();
        string type = "";
        string equipText;
        /// <summary>
        /// Index in items of the top visible row. When the list is longer than a page, it is kept
        /// between 0 and items.Count - maxItems.
        /// </summary>
        int itemStartIndex;
        /// <summary>
        /// Number of rows visible at once. Both Draw and Update space rows 20 pixels apart.
        /// </summary>
        int maxItems = 5;
        /// <summary>
        /// Declared with new, so it hides the base class member of the same name; this screen reads
        /// and writes only this field.
        /// </summary>
        new Player player;
        ItemValueComparer itemValueComparer = new ItemValueComparer();

        /// <summary>
        /// Constructs a new instance of a Equip Screen
        /// </summary>
        public EquipScreen(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
        { }

        /// <summary>
        /// Rebuilds the list from scratch for the given category and resets scrolling, so one
        /// screen instance can serve every category. If no listed entry matches the player's
        /// current choice, the cursor stays at 0.
        /// </summary>
        public void LoadEquipScreen(Player player, string type)
        {
            this.player = player;
            this.type = type;
            cursorSelection = 0;
            equipText = "SELECT " + type + " TO EQUIP";
            items.Clear();
            itemStartIndex = 0;

            // Load only those items that the player has
            if (type == "SPELL")
            {
                // Spells keep the enumeration order of SpellList's keys; only items go through the
                // comparer.
                foreach (int ID in GaltaVikGame.SpellList.Keys)
                {
                    if (player.HasSpell(ID))
                    {
                        Spell spell = GaltaVikGame.SpellList[ID];
                        items.Add(spell);
                        if (spell.ID == player.SpellID)
                        {
                            cursorSelection = items.Count - 1;
                        }
                    }
                }
            }
            else
            {
                List<Item> itemList = GaltaVikGame.ItemList.Values.ToList();
                // Sorting happens before filtering, so every category's list appears in
                // ItemValueComparer order.
                itemList.Sort(itemValueComparer);

                foreach (Item item in itemList)
                {
                    if (item is Weapon)
                    {
                        if (type == "WEAPON" && player.GetItemQuantity(item.ID) > 0)
                        {
                            items.Add(item);
                            if (item.ID == player.WeaponID)
                            {
                                cursorSelection = items.Count - 1;
                            }
                        }
                    }
                    else if (item is Armor)
                    {
                        if (type == "ARMOR" && player.GetItemQuantity(item.ID) > 0)
                        {
                            items.Add(item);
                            if (item.ID == player.ArmorID)
                            {
                                cursorSelection = items.Count - 1;
                            }
                        }
                    }
                    else if (item is Shield)
                    {
                        if (type == "SHIELD" && player.GetItemQuantity(item.ID) > 0)
                        {
                            items.Add(item);
                            if (item.ID == player.ShieldID)
                            {
                                cursorSelection = items.Count - 1;
                            }
                        } 
                    }
                    else if (item is Accessory)
                    {
                        if (type == "ACCESSORY" && player.GetItemQuantity(item.ID) > 0)
                        {
                            items.Add(item);
                            if (item.ID == player.AccessoryID)
                            {
                                cursorSelection = items.Count - 1;
                            }
                        }
                    }
                    else
                    {
                        // Anything that is not a weapon, armor, shield or accessory is listed
                        // under "ITEM" only when flagged Equippable. Every category also requires
                        // a quantity above zero.
                        if (type == "ITEM" && item.Equippable && player.GetItemQuantity(item.ID) > 0)
                        {
                            items.Add(item);
                            if (item.ID == player.ItemID)
                            {
                                cursorSelection = items.Count - 1;
                            }
                        }
                    }
                }
            }
            // Set start index
            if (cursorSelection >= maxItems)
            {
                // Scrolls so the selected entry lands on the bottom row. For example, with the
                // cursor at index 7 and five rows, the window starts at 3 and shows entries 3 to
                // 7.
                itemStartIndex = 1 + cursorSelection - maxItems;
            }
        }

        /// <summary>
        /// Load the menu's content
        /// </summary>
        public override void LoadContent()
        {
            equipScreen = Content.Load<Texture2D>("Menu//equip");
            base.LoadContent();
        }

        /// <summary>
        /// Draws the options (mainly used to add elements besides text)
        /// </summary>
        protected void DrawOptions()
        {

        }

        /// <summary>
        /// Draw the menu to the screen
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            Matrix viewMatrix = Matrix.CreateTranslation(0, 0, 0);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, GaltaVikGame.SamplerState, null, null, null, viewMatrix);
            spriteBatch.Draw(equipScreen, Vector2.Zero, Color.White);
            spriteBatch.DrawString(smallFont, equipText, new Vector2(150f, 60f), Color.White);
            // Drawn at cursorPosition, which Update computes, and mirrored horizontally.
            spriteBatch.Draw(cursor, new Rectangle((int)cursorPosition.X, (int)cursorPosition.Y, cursor.Width, cursor.Height), null, Color.White, 0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0f);
            // Draw indicator arrows if needed
            int yOff = 78;
            if (itemStartIndex > 0)
	        {
                spriteBatch.Draw(moreArrow, new Vector2(200, 72), Color.White);
	        }

            // The down arrow appears only while rows remain below the window. With 8 items and a
            // start of 3, the window already ends at the last item, so no arrow is drawn.
            if (itemStartIndex < items.Count - maxItems && items.Count > maxItems)
            {
                spriteBatch.Draw(moreArrow, new Rectangle(200, 175, moreArrow.Width, moreArrow.Height), null, Color.White, 0f, Vector2.Zero, SpriteEffects.FlipVertically, 0f);
            }

            if (type == "SPELL")
            {
                // Draws up to five rows beginning at itemStartIndex. This indexing depends on the
                // offset never exceeding items.Count - maxItems, which LoadEquipScreen and the
                // clamping in Update maintain.
                for (int i = 0; i < Math.Min(items.Count, maxItems); i++)
                {
                    Spell curSpell = (Spell)items[i + itemStartIndex];
                    // Icons sit on a grid of 16-by-16 pixel cells, and the index counts cells, so
                    // an index of (2, 1) selects the source rectangle at (32, 16).
                    spriteBatch.Draw(spellIcons, new Rectangle(162, yOff, 16, 16), new Rectangle(curSpell.IconSpriteSheetIndex.X * 16, curSpell.IconSpriteSheetIndex.Y * 16, 16, 16), Color.White);
                    spriteBatch.DrawString(smallFont, curSpell.Name, new Vector2(182, yOff + 5), Color.White, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0f);
                    yOff += 20;

                    if (i + itemStartIndex == cursorSelection)
                    {
                        // Only the selected entry's description is drawn, in a fixed area below
                        // the list.
                        spriteBatch.DrawString(smallFont, curSpell.Description, new Vector2(120, 194), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                    }
                }
            }
            else
            {
                for (int i = 0; i < Math.Min(items.Count, maxItems); i++)
                {
                    Item curItem = (Item)items[i + itemStartIndex];
                    spriteBatch.Draw(itemIcons, new Rectangle(162, yOff, 16, 16), new Rectangle(curItem.SpriteSheetIndex.X * 16, curItem.SpriteSheetIndex.Y * 16, 16, 16), Color.White);
                    spriteBatch.DrawString(smallFont, curItem.Name, new Vector2(182, yOff + 5), Color.White, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0f);

                    if (i + itemStartIndex == cursorSelection)
                    {
                        spriteBatch.DrawString(smallFont, curItem.Description, new Vector2(120, 194), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                    }
                    yOff += 20;
                }
            }
            spriteBatch.End();
            base.Draw(gameTime);
        }

        /// <summary>
        /// Update the menu screen
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            // Handle exiting the screen
            if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.BackButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.BackKeys))
            {
                // Popping does not return from Update, so navigation and confirmation below still
                // run for this frame.
                GaltaVikGame.PopScreen(this);
            }

            // Handle navigation
            if (InputManager.InputDirectionPressed(InputDirection.Down))
            {
                if (cursorSelection < items.Count - 1)
                {
                    cursorSelection++;
                    GaltaVikGame.PlaySFX("CursorMoved");
                    // The offset moves in step with the cursor, and the clamping below decides
                    // whether the list actually scrolls. With 10 items, moving down from index 4
                    // to 5 leaves the offset at 1, so the cursor stays on the bottom row while the
                    // list scrolls.
                    itemStartIndex++;
                }
            }
            else if (InputManager.InputDirectionPressed(InputDirection.Up))
            {
                if (cursorSelection > 0)
                {
                    cursorSelection--;
                    GaltaVikGame.PlaySFX("CursorMoved");
                    // Moving up scrolls the same way while the offset is positive, keeping the
                    // cursor on its row. For example, index 9 at offset 5 becomes index 8 at
                    // offset 4.
                    itemStartIndex--;
                }
            }

            // Allow sliding
            if (cursorSelection < maxItems)
            {
                // Within the first page the window is pinned to the top, so the cursor moves
                // instead of the list.
                itemStartIndex = 0;
            }

            if (itemStartIndex < 0)
            {
                itemStartIndex = 0;
            }

            // Stops the window from running past the end of the list. The Count check skips this
            // when there are fewer than five entries, where items.Count - maxItems would be
            // negative.
            if (itemStartIndex > items.Count - maxItems && items.Count >= maxItems)
            {
                itemStartIndex = items.Count - maxItems;
            }

            // The cursor's row within the window times 20 pixels, placed three pixels below the
            // 78-pixel first row that Draw uses.
            cursorPosition.Y = 81 + (cursorSelection - itemStartIndex) * 20;
            cursorPosition.X = 150;

            // Select appropriate item
            if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
            {
                // With an empty list, confirming changes nothing and only closes the screen.
                if (items.Count > 0)
                {
                    if (type == "SPELL")
                    {
                        player.SpellID = ((Spell)items[cursorSelection]).ID;
                    }
                    else if (type == "WEAPON")
                    {
                        player.WeaponID = ((Item)items[cursorSelection]).ID;
                    }
                    else if (type == "SHIELD")
                    {
                        player.ShieldID = ((Item)items[cursorSelection]).ID;
                    }
                    else if (type == "ARMOR")
                    {
                        player.ArmorID = ((Item)items[cursorSelection]).ID;
                    }
                    else if (type == "ACCESSORY")
                    {
                        player.AccessoryID = ((Item)items[cursorSelection]).ID;
                    }
                    else if (type == "ITEM")
                    {
                        player.ItemID = ((Item)items[cursorSelection]).ID;
                    }
                }
                GaltaVikGame.PopScreen(this);
            }

            base.Update(gameTime);
        }
    }
}
