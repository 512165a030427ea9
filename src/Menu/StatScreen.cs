/*
 * Shows the player's stats and equipped gear and lets the player pick a gear slot to change.
 * LoadStats has to run before Draw: it keeps the player and formats each number into a string, so
 * the numbers shown stay as they were at that call. Draw lays those strings out and looks up each
 * equipped ID in the game's item and spell lists, treating 0 or less as an empty slot. Update
 * moves a cursor whose index 0 to 5 lines up with the weapon, shield, armor, item, spell and
 * accessory rows, pops the screen on Back and opens the equip screen for the chosen slot on
 * Confirm.
 */
using GaltaVik;
using GaltaVik.Items;
using GaltaVik.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace GaltaVik.Menu
{
    internal class StatScreen : MenuScreen
    {
        private Texture2D statScreen;

        /// <summary>
        /// Kept only so Draw can read the equipment IDs live; the stat strings are snapshots taken
        /// in LoadStats.
        /// </summary>
        private Player player;

        private string playerHP;

        private string playerLevel;

        private string playerMP;

        private string playerXP;

        private string playerATK;

        private string playerDEF;

        private string playerSTR;

        private string playerTGH;

        private string playerVIT;

        private string playerINT;

        private string playerGold;

        private string playerMPower;

        private string time;

        public StatScreen(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void LoadContent()
        {
            statScreen = Content.Load<Texture2D>("Menu//Stats");
            base.LoadContent();
        }

        public void LoadStats(Player player)
        {
            this.player = player;
            playerHP = player.HP + "/" + player.MaxHP;
            playerMP = player.MP + "/" + player.MaxMP;
            playerLevel = player.Level.ToString();
            playerXP = player.Experience + "/" + player.NextLevelExperience;
            playerATK = player.Attack.ToString();
            playerDEF = player.Defense.ToString();
            playerSTR = player.Strength.ToString();
            playerTGH = player.Toughness.ToString();
            playerVIT = player.Vitality.ToString();
            playerINT = player.Intelligence.ToString();
            playerMPower = player.MagicPower.ToString();
            playerGold = player.Gold.ToString();
            // Hours come from TotalHours so play time past a day keeps counting: 26 h 5 min 9 s
            // shows as 26:05:09. Minutes and seconds are the 0 to 59 parts, and PadLeft adds a
            // leading zero without cutting longer hour counts, so 100 hours shows as 100.
            int hours = (int)Math.Floor(GaltaVikGame.GameLog.ElapsedTime.TotalHours);
            int minutes = GaltaVikGame.GameLog.ElapsedTime.Minutes;
            int seconds = GaltaVikGame.GameLog.ElapsedTime.Seconds;
            time = hours.ToString().PadLeft(2, '0') + ":" + minutes.ToString().PadLeft(2, '0') + ":" + seconds.ToString().PadLeft(2, '0');
        }

        /// <summary>
        /// Draws the label at x1, an item box at x2 raised 4 px so it frames the text line, and,
        /// for a non-null item, its 16×16 icon one pixel inside the box with its name 24 px right
        /// of the box. The icon cell is SpriteSheetIndex times 16, so (3, 2) reads the cell at x
        /// 48, y 32.
        /// </summary>
        protected void DrawItem(string type, Item item, int x1, int x2, int y)
        {
            spriteBatch.DrawString(statFont, type, new Vector2(x1, y), Color.White, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0f);
            spriteBatch.Draw(itemBox, new Vector2(x2, y - 4), Color.White);
            if (item != null)
            {
                spriteBatch.Draw(itemIcons, new Rectangle(x2 + 1, y - 3, 16, 16), new Rectangle(item.SpriteSheetIndex.X * 16, item.SpriteSheetIndex.Y * 16, 16, 16), Color.White);
                spriteBatch.DrawString(statFont, item.Name, new Vector2(x2 + 24, y), Color.White, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Same layout as DrawItem, but the icon comes from the spell icon sheet through
        /// IconSpriteSheetIndex.
        /// </summary>
        protected void DrawSpell(string type, Spell spell, int x1, int x2, int y)
        {
            spriteBatch.DrawString(statFont, type, new Vector2(x1, y), Color.White, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0f);
            spriteBatch.Draw(itemBox, new Vector2(x2, y - 4), Color.White);
            if (spell != null)
            {
                spriteBatch.Draw(spellIcons, new Rectangle(x2 + 1, y - 3, 16, 16), new Rectangle(spell.IconSpriteSheetIndex.X * 16, spell.IconSpriteSheetIndex.Y * 16, 16, 16), Color.White);
                spriteBatch.DrawString(statFont, spell.Name, new Vector2(x2 + 24, y), Color.White, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0f);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Label and value columns for the left-hand stat lines; the level line is placed
            // directly with its own coordinates.
            int x = 58;
            int x2 = 140;
            spriteBatch.Begin();
            spriteBatch.Draw(statScreen, Vector2.Zero, Color.White);
            spriteBatch.DrawString(statFont, "LEVEL:", new Vector2(58f, 36f), Color.White, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(statFont, playerLevel, new Vector2(90f, 36f), Color.White, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0f);
            DrawLabeledValue("EXP:", playerXP, x, x2, 57);
            DrawLabeledValue("HP:", playerHP, x, x2, 68);
            DrawLabeledValue("MP:", playerMP, x, x2, 79);
            DrawLabeledValue("GOLD:", playerGold, x, x2, 190);
            DrawLabeledValue("TIME:", time, x, x2, 200);
            DrawLabeledValue("ATTACK - ", playerATK, x, x2, 100);
            DrawLabeledValue("DEFENSE - ", playerDEF, x, x2, 112);
            DrawLabeledValue("STRENGTH - ", playerSTR, x, x2, 124);
            DrawLabeledValue("TOUGHNESS - ", playerTGH, x, x2, 136);
            DrawLabeledValue("VITALITY - ", playerVIT, x, x2, 148);
            DrawLabeledValue("INTELLIGENCE - ", playerINT, x, x2, 160);
            DrawLabeledValue("MAGIC POWER - ", playerMPower, x, x2, 172);
            // The keyboard prompt is longer and starts further left, at x 130 rather than 196; it
            // names the first configured confirm key.
            if (InputManager.ControllerAvailable)
            {
                spriteBatch.DrawString(statFont, "Press \"A\" to change equipment", new Vector2(196f, 32f), Color.Yellow, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0f);
            }
            else
            {
                spriteBatch.DrawString(statFont, "Press the \"" + GaltaVikGame.Settings.ConfirmKeys[0] + "\" key to change equipment", new Vector2(130f, 32f), Color.Yellow, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0f);
            }
            Item item;
            // An ID of 0 or less means nothing equipped; DrawItem still draws the label and an
            // empty box when given a null item.
            if (player.WeaponID > 0)
            {
                item = GaltaVikGame.ItemList[player.WeaponID];
            }
            else
            {
                item = null;
            }
            DrawItem("WEAPON:", item, 181, 230, 50);
            if (player.ShieldID > 0)
            {
                item = GaltaVikGame.ItemList[player.ShieldID];
            }
            else
            {
                item = null;
            }
            DrawItem("SHIELD:", item, 183, 230, 70);
            if (player.ArmorID > 0)
            {
                item = GaltaVikGame.ItemList[player.ArmorID];
            }
            else
            {
                item = null;
            }
            DrawItem("ARMOR:", item, 189, 230, 90);
            if (player.ItemID > 0)
            {
                item = GaltaVikGame.ItemList[player.ItemID];
            }
            else
            {
                item = null;
            }
            DrawItem("ITEM:", item, 196, 230, 110);
            // The empty spell slot is drawn by hand at the spots DrawSpell would use, with the box
            // at 130 - 4 = 126.
            if (player.SpellID > 0)
            {
                DrawSpell("SPELL:", GaltaVikGame.SpellList[player.SpellID], 189, 230, 130);
            }
            else
            {
                spriteBatch.DrawString(statFont, "SPELL:", new Vector2(189f, 130f), Color.White, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0f);
                spriteBatch.Draw(itemBox, new Vector2(230f, 126f), Color.White);
            }
            if (player.AccessoryID > 0)
            {
                item = GaltaVikGame.ItemList[player.AccessoryID];
            }
            else
            {
                item = null;
            }
            DrawItem("ACC:", item, 202, 230, 150);
            spriteBatch.Draw(cursor, cursorPosition, Color.White);
            spriteBatch.End();
            base.Draw(gameTime);
        }

        public override void Update(GameTime gameTime)
        {
            // Popping the screen does not return, so the rest of Update still runs this frame.
            if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.BackButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.BackKeys))
            {
                GaltaVikGame.PopScreen(this);
            }
            if (InputManager.InputDirectionPressed(InputDirection.Down))
            {
                // Down wraps from the last option to 0. Up adds cursorOptions before the modulo,
                // so 0 - 1 becomes the last option instead of a negative index; with 6 options, 0
                // goes to 5.
                cursorSelection = (cursorSelection + 1) % cursorOptions;
                GaltaVikGame.PlaySFX("CursorMoved");
            }
            else if (InputManager.InputDirectionPressed(InputDirection.Up))
            {
                cursorSelection = (cursorOptions + (cursorSelection - 1)) % cursorOptions;
                GaltaVikGame.PlaySFX("CursorMoved");
            }
            cursorPosition.X = 340f;
            // Rows are 20 px apart from y 50, matching the slot rows in Draw: selection 0 sits at
            // 50 by the weapon and 5 at 150 by the accessory.
            cursorPosition.Y = 50 + cursorSelection * 20;
            if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
            {
                // Each index opens the equip screen for the slot drawn on its row; any other index
                // does nothing.
                if (cursorSelection == 0)
                {
                    GaltaVikGame.ShowEquipScreen("WEAPON");
                }
                else if (cursorSelection == 1)
                {
                    GaltaVikGame.ShowEquipScreen("SHIELD");
                }
                else if (cursorSelection == 2)
                {
                    GaltaVikGame.ShowEquipScreen("ARMOR");
                }
                else if (cursorSelection == 3)
                {
                    GaltaVikGame.ShowEquipScreen("ITEM");
                }
                else if (cursorSelection == 4)
                {
                    GaltaVikGame.ShowEquipScreen("SPELL");
                }
                else if (cursorSelection == 5)
                {
                    GaltaVikGame.ShowEquipScreen("ACCESSORY");
                }
            }
            base.Update(gameTime);
        }
    }
}
