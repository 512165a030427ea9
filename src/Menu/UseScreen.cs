/*
 * Runs the in-game pause menu: a row of tabs for items, spells, the journal, loading, saving, a
 * controls reference and quitting to the title screen. Update routes input by activeMenu. With no
 * panel active, UpdateNoActive moves across the tab row, and Down or Confirm hands input to one
 * per-panel update method until Back, or Up from the top row, returns it. Draw always paints the
 * tab row and the panel of selectedMenu, so a panel previews while its tab is only highlighted and
 * shows cursors only once entered. Initialize must run before LoadContent, and Player must be set
 * before the screen is pushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using GaltaVik.Items;

namespace GaltaVik.Menu
{
    /// <summary>
    /// The item and spell panels share selectedItem, activeItem and itemRowStartIndex.
    /// UpdateNoActive resets all three on every frame spent in the tab row, so switching between
    /// those two panels never carries a cursor or scroll position across.
    /// </summary>
    class UseScreen : MenuScreen
    {
        /// <summary>
        /// Values 0 to 6 line up with the indices of menuOptions, which Draw and UpdateNoActive
        /// rely on when casting between int and this enum. None sits past the end, so the modulo
        /// over menuOptions.Length (7) never lands on it.
        /// </summary>
        enum UseMenuItem { Use, Magic, Journal, Load, Save, Controls, Quit, None};
        /// <summary>
        /// Pairs a display label with a key array taken from the game settings. The array reference
        /// is kept as is, which lets DrawKeyboardSetting recognise the attack, spell and item
        /// bindings by reference comparison.
        /// </summary>
        class KeyBoardSettings
        {
            public string Label { get; set; }
            public Keys[] Keys { get; set; }
            public KeyBoardSettings(string label, Keys[] keys)
            {
                Label = label; 
                Keys = keys; 
            }
        }
        /// <summary>
        /// One wrapped display line of the journal, carrying the color of the entry it came from.
        /// </summary>
        class JournalEntryLine
        {
            public string Line { get; set; }
            public Color LineColor { get; set; }
            public JournalEntryLine(Color color, string line)
            {
                LineColor = color; Line = line;
            }
        }

        /// <summary>
        /// Built in the constructor with one row per action, and drawn in this order on the
        /// keyboard controls panel.
        /// </summary>
        private KeyBoardSettings[] keyboardSettings;

        /// <summary>
        /// Values 0, 1 and 2 match the indices of journalOptions, and RebuildJournalLines compares
        /// currentJournalOption against their int casts.
        /// </summary>
        enum JournalEntryType { 
            All, Active, Complete
        };

        private int saveGameStartIndex = 0;
        /// <summary>
        /// Index into GaltaVikGame.SavedGames of the highlighted slot; it also picks the file name
        /// used for saving and loading.
        /// </summary>
        private int selectedSaveGame = 0;
        /// <summary>
        /// Journal lines visible at once; at 10 pixel spacing from y 70 they cover y 70 to 190.
        /// </summary>
        private int maxJournalLines = 13;
        private int maxSaveGameRows = 3;
        /// <summary>
        /// First grid row visible in the item or spell panel; rows itemRowStartIndex to
        /// itemRowStartIndex + maxItemRows - 1 are drawn.
        /// </summary>
        private int itemRowStartIndex = 0;
        private int maxItemRows = 8;
        /// <summary>
        /// Row pitch in pixels. Column positions add 50 to itemColumnWidth, giving a column step of
        /// 170.
        /// </summary>
        private int itemRowHeight = 17;
        private int itemColumnWidth = 120;
        private Texture2D activeSaveGameBackground;
        private Texture2D saveGameBackground;
        private Texture2D useScreen;
        private Texture2D blueBar;
        private Texture2D instructions;
        /// <summary>
        /// Order must match UseMenuItem, because Draw compares loop indices against the enum
        /// values.
        /// </summary>
        private string[] menuOptions = { "Item", "Magic", "Journal", "Load", "Save", "Controls", "Quit Game" };

        /// <summary>
        /// Tab highlighted in the top row; it also decides which panel Draw paints.
        /// </summary>
        private UseMenuItem selectedMenu;
        /// <summary>
        /// Panel that receives input; None means input goes to the tab row.
        /// </summary>
        private UseMenuItem activeMenu = UseMenuItem.None;
        /// <summary>
        /// Column (X, 0 or 1) and row (Y) of the cursor in the item or spell grid.
        /// </summary>
        private Point selectedItem = new Point(0,0);
        /// <summary>
        /// Slot marked by a first Confirm press; (-1, -1) means nothing is marked. A second Confirm
        /// on another slot swaps the two, and on the same slot uses it.
        /// </summary>
        private Point activeItem = new Point(-1,-1);
        private Player player;
        private SpriteFont tinyFont;
        private string[] journalOptions = { "All", "Active", "Complete" };
        /// <summary>
        /// Index into journalOptions, cycled modulo 3 by UpdateJournalMenu.
        /// </summary>
        private int currentJournalOption = 0;
        private List<JournalEntryLine> journalEntryLines = new List<JournalEntryLine>();
        /// <summary>
        /// Index of the first journal line drawn; RebuildJournalLines and UpdateJournalMenu keep it
        /// from going below 0.
        /// </summary>
        private int journalEntriesStartLine;
        /// <summary>
        /// Recomputed in OnPush. It gates selecting the Save tab and makes Draw grey it out.
        /// </summary>
        private bool saveEnabled = false;
        private GaltaVik.Events.Prompt prompt;
        /// <summary>
        /// One builder reused for every formatted label drawn each frame, instead of building new
        /// strings by concatenation.
        /// </summary>
        private GarbageFreeStringBuilder stringBuilder = new GarbageFreeStringBuilder();

        /// <summary>
        /// Modal yes/no prompt; while it is open, Update gives it all input.
        /// </summary>
        private MenuPrompt quitPrompt;

        /// <summary>
        /// Static, so every UseScreen shares one instance. It is created in Initialize and reused
        /// for the save confirmation and the item-not-needed notice.
        /// </summary>
        static MessageBoxScreen messageBox;
        
        /// <summary>
        /// Must be assigned before OnPush, which reads player.FieldScreen and
        /// player.TouchingSavePoint. The panel updates and draws also index its slot arrays.
        /// </summary>
        public Player Player
        {
            get { return player; }
            set { player = value; }
        }

        /// <summary>
        /// The quit prompt exists from construction so that LoadContent can fill it in. The
        /// keyboard table stores references to the settings key arrays as they are at this moment.
        /// </summary>
        public UseScreen(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            : base(game,graphicsDevice,content,spriteBatch)
        {
            quitPrompt = new MenuPrompt(game, graphicsDevice,content,spriteBatch);
            keyboardSettings = new KeyBoardSettings[]{
                new KeyBoardSettings("Attack", GaltaVikGame.Settings.AttackKeys), 
                new KeyBoardSettings("Jump", GaltaVikGame.Settings.JumpKeys), 
                new KeyBoardSettings("Item", GaltaVikGame.Settings.ItemKeys),
                new KeyBoardSettings("Dash", GaltaVikGame.Settings.DashKeys),
                new KeyBoardSettings("Spell", GaltaVikGame.Settings.SpellKeys),
                new KeyBoardSettings("Next Spell", GaltaVikGame.Settings.EquipNextSpellKeys),
                new KeyBoardSettings("Prev Spell", GaltaVikGame.Settings.EquipPrevSpellKeys), 
                new KeyBoardSettings("Toggle Map", GaltaVikGame.Settings.ToggleMapKeys),
                new KeyBoardSettings("Up", GaltaVikGame.Settings.UpKeys),
                new KeyBoardSettings("Down", GaltaVikGame.Settings.DownKeys),
                new KeyBoardSettings("Left", GaltaVikGame.Settings.LeftKeys),
                new KeyBoardSettings("Right", GaltaVikGame.Settings.RightKeys),
                new KeyBoardSettings("Equip Menu", GaltaVikGame.Settings.StatMenuKeys),
                new KeyBoardSettings("Use Menu", GaltaVikGame.Settings.UseMenuKeys)
            };
        }

        public override void LoadContent()
        {
            useScreen = Content.Load<Texture2D>("Menu//Use");
            blueBar = Content.Load<Texture2D>("Menu//blueBar");
            saveGameBackground = Content.Load<Texture2D>("Menu//SavedGameBackground");
            activeSaveGameBackground = Content.Load<Texture2D>("Menu//ActiveSavedGameBackground");
            instructions = Content.Load<Texture2D>("Menu//Controls");
            quitPrompt.LoadContent();
            // tinyFont is used only by DrawKeyboardSetting, for the keyboard controls table.
            tinyFont = Content.Load<SpriteFont>("040b03");
            tinyFont.Spacing = 1;
            // The option text matters: Update compares SelectedOption with the literal "Yes". "No"
            // is listed first.
            List<string> options = new List<string>();
            options.Add("No");
            options.Add("Yes");
            quitPrompt.Options = options;
            quitPrompt.Message = "Return to main menu?";

            // Requires Initialize to have run already, because messageBox is only created there.
            messageBox.LoadContent();
            base.LoadContent();
        }

        public void Initialize()
        {
            // Replaces the static instance, so an Initialize call on any UseScreen swaps the box
            // that all of them share.
            messageBox = new MessageBoxScreen(GaltaVikGame, GraphicsDevice, Content, spriteBatch);
            messageBox.Initialize();
            base.Initialize();
        }

        public override void OnPop()
        {
            base.OnPop();
        }

        public override void OnPush()
        {
            base.OnPush();

            // The journal is rebuilt on each push so that entries gained since the last visit
            // appear. The filter chosen last time is kept.
            RebuildJournalLines();
            journalEntriesStartLine = journalEntryLines.Count - maxJournalLines;
            if (journalEntriesStartLine < 0)
            {
                journalEntriesStartLine = 0;
            }


            // Saving is allowed when the current map permits saving anywhere, when the player
            // touches a save point, or in debug mode. The flag stays fixed while the screen
            // remains pushed.
            if (player.FieldScreen.Map.SaveAnywhere == true || player.TouchingSavePoint == true || this.GaltaVikGame.DebugMode == true)
            {
                saveEnabled = true;
            }
            else
            {
                saveEnabled = false;
            }
        }

        /// <summary>
        /// Allows the menu to navigate through the menu options
        /// </summary>
        protected void UpdateNoActive()
        {
            // Back leaves the pause menu entirely. The rest of this method still runs in the same
            // call.
            if ((InputManager.ButtonJustPressed(GaltaVikGame.Settings.BackButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.BackKeys)))
            {
                this.GaltaVikGame.PopScreen(this);
            }
            if (InputManager.InputDirectionPressed(InputDirection.Right))
            {
                // Wraps around: from Quit (6), Right gives 7 % 7 = 0, which is Item.
                selectedMenu = (UseMenuItem)(((int)selectedMenu + 1) % menuOptions.Length);
                GaltaVikGame.PlaySFX("CursorMoved");
            }
            else if (InputManager.InputDirectionPressed(InputDirection.Left))
            {
                // Adding Length before subtracting keeps the operand non-negative: from Item (0),
                // Left gives (7 + 0 - 1) % 7 = 6, which is Quit.
                selectedMenu = (UseMenuItem)((menuOptions.Length + (int)selectedMenu - 1) % menuOptions.Length);
                GaltaVikGame.PlaySFX("CursorMoved");
            }
            else if (InputManager.InputDirectionPressed(InputDirection.Down) && selectedMenu != UseMenuItem.Quit)
            {
                // Down enters the highlighted panel as Confirm does, except on Quit, on Save while
                // saving is disabled, and on Controls, which has no interactive panel. Unlike
                // Confirm, Down on a disabled Save plays no sound.
                if (!(selectedMenu == UseMenuItem.Save && saveEnabled == false))
                {
                    if(selectedMenu != UseMenuItem.Controls)
                    {
                        GaltaVikGame.PlaySFX("CursorMoved");
                        activeMenu = selectedMenu;
                    }
                }
            }

            // Confirm opens the quit prompt, refuses a disabled Save with the Prohibited sound, or
            // enters any other panel except Controls.
            if ((InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys)))
            {
                if (selectedMenu == UseMenuItem.Quit)
                {
                    quitPrompt.Show();
                }
                else if (selectedMenu == UseMenuItem.Save && saveEnabled == false)
                {
                    GaltaVikGame.PlaySFX("Prohibited");
                }
                
                else if (selectedMenu != UseMenuItem.Controls)
                {
                    GaltaVikGame.PlaySFX("CursorMoved");
                    activeMenu = selectedMenu;
                }
            }

            // Reset on every frame spent in the tab row, so the item and spell panels always open
            // with the cursor on the top-left slot, nothing marked and no scroll.
            selectedItem = new Point(0, 0);
            activeItem = new Point(-1, -1);
            itemRowStartIndex = 0;
        }


        /// <summary>
        /// Drives the item grid: two columns, with the row count taken from the length of the first
        /// column of player.ItemSlots.
        /// </summary>
        protected void UpdateUseMenu()
        {
            //navigate select state
            if (InputManager.InputDirectionPressed(InputDirection.Right))
            {
                if (selectedItem.X != 1)
                {
                    GaltaVikGame.PlaySFX("CursorMoved");
                    selectedItem.X = 1;
                }
            }
            else if (InputManager.InputDirectionPressed(InputDirection.Left))
            {
                if (selectedItem.X != 0)
                {
                    selectedItem.X = 0;
                    GaltaVikGame.PlaySFX("CursorMoved");
                }
            }
            else if (InputManager.InputDirectionHeld(InputDirection.Down))
            {
                // Up and Down use the held check, while Left and Right use the pressed check as
                // the tab row does.
                if (selectedItem.Y < player.ItemSlots[0].Length - 1)
                {
                    selectedItem.Y++;
                    GaltaVikGame.PlaySFX("CursorMoved");

                    // Scrolls only when the cursor would leave the bottom of the window and rows
                    // remain below it. With 12 rows and 8 visible, Y moves 0 to 7 without
                    // scrolling; at Y = 8, 8 - 0 > 7 and 0 < 4, so the window starts at row 1.
                    if (selectedItem.Y - itemRowStartIndex > maxItemRows - 1 &&
                        itemRowStartIndex < player.ItemSlots[0].Length - maxItemRows)
                    {
                        itemRowStartIndex++;
                    }
                }
            }
            else if (InputManager.InputDirectionHeld(InputDirection.Up))
            {
                if (selectedItem.Y > 0)
                {
                    selectedItem.Y--;
                    // Moving up scrolls the window by one whenever it is not already at the top,
                    // even if the cursor was not on the top visible row.
                    if (itemRowStartIndex > 0)
                    {
                        itemRowStartIndex--;
                    }

                }
                else
                {
                    // Up on the first row leaves the panel and returns input to the tab row.
                    activeMenu = UseMenuItem.None;
                }

                // Plays on every Up, including the one that leaves the panel.
                GaltaVikGame.PlaySFX("CursorMoved");
            }

            if ((InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys)))
            {
                // Confirm works in two presses: the first marks a slot, and the second either
                // swaps it with another slot or uses it.
                if (activeItem.X != selectedItem.X || activeItem.Y != selectedItem.Y)
                {
                    //its a swap item operation, without actually using the item
                    GaltaVikGame.PlaySFX("CursorMoved");
                    // A mark exists, so the two item IDs are exchanged in place and the mark is
                    // cleared. Nothing is consumed.
                    if (activeItem.X >= 0)
                    {

                        int swap = player.ItemSlots[activeItem.X][activeItem.Y];
                        player.ItemSlots[activeItem.X][activeItem.Y] =
                        player.ItemSlots[selectedItem.X][selectedItem.Y];
                        player.ItemSlots[selectedItem.X][selectedItem.Y] = swap;
                        activeItem = new Point(-1, -1);
                    }
                    else
                    {
                        // With no mark yet, this slot becomes the marked one. Point is a struct,
                        // so later cursor moves do not shift the mark.
                        activeItem = selectedItem;
                    }
                }
                else
                {
                    //its a use item operation
                    int itemID = player.ItemSlots[activeItem.X][activeItem.Y];
                    // Reached only when the same slot is confirmed twice. An ID of 0 or below is
                    // an empty slot and does nothing.
                    if (itemID > 0)
                    {
                        // A usable item with stock goes through Use. Its result chooses between
                        // the used sound and a notice in the message box. Items that cannot be
                        // used, or have no stock, give the Prohibited sound.
                        if(GaltaVikGame.ItemList[itemID].Useable &&
                            player.GetItemQuantity(itemID) > 0)
                        {
                            bool used = GaltaVikGame.ItemList[itemID].Use(player);
                            if (used == true)
                            {
                                GaltaVikGame.PlaySFX("ItemUsed");
                            }
                            else
                            {
                                messageBox.Message = "Don't need to use this now.";
                                this.GaltaVikGame.PushScreen(messageBox);
                            }
                        }
                        else
                        {
                            GaltaVikGame.PlaySFX("Prohibited");
                        }
                    }

                    // The mark is cleared after any use attempt, whatever its outcome.
                    activeItem = new Point(-1, -1);
                }
            }
        }

        /// <summary>
        /// Create the journal entry lines and apply filter
        /// </summary>
        protected void RebuildJournalLines()
        {
            // Rebuilt from GameLog.JournalEntryStates. Each kept entry adds a block of lines: a
            // timestamp line, the wrapped message lines and an empty spacer line.
            journalEntryLines.Clear();
            foreach (JournalEntryState journalEntryState in GaltaVikGame.GameLog.JournalEntryStates)
            {
                //filter entries
                //0==all 1==active only - 2==completed only

                if ((currentJournalOption == (int)JournalEntryType.Complete && journalEntryState.Complete == false) ||
                    (currentJournalOption == (int)JournalEntryType.Active && journalEntryState.Complete == true))
                {
                    continue;
                }

                Color labelColor = Color.White;
                // Incomplete entries are drawn yellow and completed ones white, including their
                // timestamp and spacer lines.
                if (journalEntryState.Complete == false)
                {
                    labelColor = Color.Yellow;
                }

                int maxSpace = 300;
                // The timestamp is built from the Hours, Minutes and Seconds of Acquired, each
                // padded to two digits: 1, 5 and 9 give "01:05:09".
                journalEntryLines.Add(new JournalEntryLine(labelColor, 
                    journalEntryState.Acquired.Hours.ToString().PadLeft(2,'0') + ":" +
                    journalEntryState.Acquired.Minutes.ToString().PadLeft(2,'0') + ":" +
                    journalEntryState.Acquired.Seconds.ToString().PadLeft(2,'0') ));
               

                string currentLine = string.Empty;
                // Greedy word wrap. It measures the current line plus the next word, without the
                // joining space, against 299 pixels. When that would be exceeded, the current line
                // is emitted and the word starts a new line. A word wider than the limit is never
                // split.
                foreach (string word in GaltaVikGame.JournalEntries[journalEntryState.ID].Message.Split(' '))
                {
                    if (font.MeasureString(currentLine + word).X > maxSpace - 1)
                    {
                        journalEntryLines.Add(new JournalEntryLine(labelColor, currentLine));
                        currentLine = word;
                    }
                    else
                    {
                        if (currentLine != string.Empty)
                        {
                            currentLine += " ";
                        }
                        currentLine += word;
                    }
                    
                }
                
                // Flushes the last partial line; the empty line that follows separates this entry
                // from the next.
                journalEntryLines.Add(new JournalEntryLine(labelColor, currentLine));
                journalEntryLines.Add(new JournalEntryLine(labelColor, string.Empty));
                
            }
            // Every rebuild, including a filter change, leaves the view on the last page, as
            // OnPush does.
            journalEntriesStartLine = journalEntryLines.Count - maxJournalLines;
            if (journalEntriesStartLine < 0)
            {
                journalEntriesStartLine = 0;
            }
        }

        /// <summary>
        /// Allow for moving up and down the journal
        /// </summary>
        protected void UpdateJournalMenu()
        {
            //move through journal lines
            if (InputManager.InputDirectionHeld(InputDirection.Down))
            {
                // Scrolls down only while lines remain below the window.
                if (journalEntriesStartLine + maxJournalLines < journalEntryLines.Count)
                {
                    journalEntriesStartLine++;
                }
            }
            else if (InputManager.InputDirectionHeld(InputDirection.Up))
            {
                if (journalEntriesStartLine > 0)
                {
                    journalEntriesStartLine--;
                }
            }
            else if (InputManager.InputDirectionPressed(InputDirection.Right))
            {
                GaltaVikGame.PlaySFX("CursorMoved");
                // Cycles All, Active, Complete. The rebuild also moves the view back to the last
                // page.
                currentJournalOption = (currentJournalOption + 1) % 3;
                RebuildJournalLines();
            }
            else if (InputManager.InputDirectionPressed(InputDirection.Left))
            {
                // Adding 3 keeps the operand non-negative: from All (0) this gives (3 - 1) % 3 =
                // 2, which is Complete.
                currentJournalOption = (3 + currentJournalOption - 1) % 3;
                GaltaVikGame.PlaySFX("CursorMoved");
                RebuildJournalLines();
            }

            // Keeps the window within the list after scrolling or a rebuild. With 5 lines, 5 - 13
            // - 1 = -9, which the next check raises to 0.
            if (journalEntriesStartLine + maxJournalLines > journalEntryLines.Count)
            {
                journalEntriesStartLine = journalEntryLines.Count - maxJournalLines - 1;
            }

            if (journalEntriesStartLine < 0)
            {
                journalEntriesStartLine = 0;
            }
        }


        /// <summary>
        /// Allow for scrolling trough the spell 
        /// </summary>
        protected void UpdateSpellMenu()
        {
            //navigate select state
            if (InputManager.InputDirectionPressed(InputDirection.Right))
            {
                if (selectedItem.X != 1)
                {
                    GaltaVikGame.PlaySFX("CursorMoved");
                    selectedItem.X = 1;
                }
            }
            else if (InputManager.InputDirectionPressed(InputDirection.Left))
            {
                if (selectedItem.X != 0)
                {
                    selectedItem.X = 0;
                    GaltaVikGame.PlaySFX("CursorMoved");
                }
            }
            else if (InputManager.InputDirectionHeld(InputDirection.Down))
            {
                if (selectedItem.Y < player.SpellSlots[0].Length - 1)
                {
                    selectedItem.Y++;
                    GaltaVikGame.PlaySFX("CursorMoved");

                    if (selectedItem.Y - itemRowStartIndex > maxItemRows - 1 &&
                        itemRowStartIndex < player.SpellSlots[0].Length - maxItemRows)
                    {
                        itemRowStartIndex++;
                    }
                }
            }
            else if (InputManager.InputDirectionHeld(InputDirection.Up))
            {
                if (selectedItem.Y > 0)
                {
                    selectedItem.Y--;
                    if (itemRowStartIndex > 0)
                    {
                        itemRowStartIndex--;
                    }

                }
                else
                {
                    activeMenu = UseMenuItem.None;
                }

                GaltaVikGame.PlaySFX("CursorMoved");
            }

            if ((InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys)))
            {
                if (activeItem.X != selectedItem.X || activeItem.Y != selectedItem.Y)
                {
                    //its a swap item operation, without actually using the item
                    GaltaVikGame.PlaySFX("CursorMoved");
                    if (activeItem.X >= 0)
                    {
                        int swap = player.SpellSlots[activeItem.X][activeItem.Y];
                        player.SpellSlots[activeItem.X][activeItem.Y] =
                        player.SpellSlots[selectedItem.X][selectedItem.Y];
                        player.SpellSlots[selectedItem.X][selectedItem.Y] = swap;
                        activeItem = new Point(-1, -1);
                    }
                    else
                    {
                        activeItem = selectedItem;
                    }
                }
                else
                {
                    //its a use item operation
                    int spellID = player.SpellSlots[activeItem.X][activeItem.Y];
                    // Only spells whose Target is "SELF", and whose Cost the player's MP covers,
                    // are cast from here through player.CastSpellFromMenu. Any other spell gives
                    // the Prohibited sound, and empty slots (ID 0 or below) do nothing.
                    if (spellID > 0)
                    {
                        if (GaltaVikGame.SpellList[spellID].Target == "SELF" && player.MP >= GaltaVikGame.SpellList[spellID].Cost)
                        {
                            player.CastSpellFromMenu(spellID);
                        }
                        else
                        {
                            GaltaVikGame.PlaySFX("Prohibited");
                        }
                    }

                    activeItem = new Point(-1, -1);
                }
            }
        }

        /// <summary>
        /// Shared by the Load and Save panels; activeMenu tells which action Confirm performs on
        /// the highlighted slot.
        /// </summary>
        protected void UpdateSaveMenu()
        {
            if ((InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys)))
            {
                // Slot index 2 gives "savedGame2.dat".
                string saveSlot = "savedGame" + selectedSaveGame + ".dat";
                if (activeMenu == UseMenuItem.Save)
                {
                    // Save writes to the chosen slot with no check for an existing file, then
                    // shows a confirmation box.
                    GaltaVikGame.SaveGame(saveSlot);
                    messageBox.Message = "Save complete!";
                    this.GaltaVikGame.PushScreen(messageBox);
                }
                else if (activeMenu == UseMenuItem.Load)
                {
                    // Load only proceeds when the slot's file exists. The pause menu is popped
                    // first, then the game is loaded.
                    if (GaltaVikGame.FileExists(saveSlot))
                    {
                        this.GaltaVikGame.PopScreen(this);
                        GaltaVikGame.LoadGame(saveSlot);
                    }
                    else
                    {
                        GaltaVikGame.PlaySFX("Prohibited");
                    }

                }

                // Every Confirm returns input to the tab row, whether or not a save or load
                // happened.
                activeMenu = UseMenuItem.None;
            }
            else if (InputManager.InputDirectionPressed(InputDirection.Down))
            {
                // Bounded by the length of SavedGames; at the last slot Down does nothing and
                // plays no sound.
                if (selectedSaveGame < GaltaVikGame.SavedGames.Length - 1)
                {
                    selectedSaveGame++;
                    GaltaVikGame.PlaySFX("CursorMoved");
                        
                }
            }
            else if (InputManager.InputDirectionPressed(InputDirection.Up))
            {
                if (selectedSaveGame > 0)
                {
                    selectedSaveGame--;
                }
                else
                {
                    // Up from the first slot returns input to the tab row.
                    activeMenu = UseMenuItem.None;
                }

                GaltaVikGame.PlaySFX("CursorMoved");
            }
        }

        /// <summary>
        /// Allows the player to navigate the save/load menus
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (quitPrompt.Open == true)
            {
                quitPrompt.Update(gameTime);
                // Returns to the title screen only on the frame the prompt closes with "Yes";
                // closing with "No" keeps the pause menu open.
                if (quitPrompt.Open == false && quitPrompt.SelectedOption == "Yes")
                {
                    this.GaltaVikGame.ReturnToTitleScreen();
                }
                return;
            }


            // The tab row is checked first. Then Back is tested before any panel dispatch, so a
            // Back press inside a panel never reaches that panel's update method.
            if (activeMenu == UseMenuItem.None)
            {
                UpdateNoActive();
            }
            else if ((InputManager.ButtonJustPressed(GaltaVikGame.Settings.BackButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.BackKeys)))
            {
                GaltaVikGame.PlaySFX("CursorMoved");
                activeMenu = UseMenuItem.None;
            }
            else if(activeMenu == UseMenuItem.Use)
            {
                UpdateUseMenu();
            }
            else if(activeMenu == UseMenuItem.Magic)
            {
                UpdateSpellMenu();
            }
            else if (activeMenu == UseMenuItem.Save || activeMenu == UseMenuItem.Load)
            {
                UpdateSaveMenu();
            }
            else if (activeMenu == UseMenuItem.Journal)
            {
                UpdateJournalMenu();
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();
            spriteBatch.Draw(useScreen, Vector2.Zero, Color.White);

            // Tab labels start at x 60, and each one begins 20 pixels after the measured width of
            // the previous label.
            int xPos = 60;
            for (int ix = 0; ix < menuOptions.Length; ix++)
            {
                Vector2 optionPosition = new Vector2(
                    xPos,
                    26);

                // A disabled Save tab is drawn silver even when highlighted, but the cursor is
                // still placed beside it.
                if (ix == (int)UseMenuItem.Save && saveEnabled == false)
                {
                    spriteBatch.DrawString(font, menuOptions[ix], optionPosition, Color.Silver);
                }
                else if (ix == (int)selectedMenu)
                {
                    spriteBatch.DrawString(font, menuOptions[ix], optionPosition, Color.Yellow);
                }
                else
                {
                    spriteBatch.DrawString(font, menuOptions[ix], optionPosition, Color.White);
                }
                if (ix == (int)selectedMenu)
                {
                    // The cursor sits to the left of the label, its own width plus 4 pixels away,
                    // and 4 pixels lower.
                    optionPosition.X = optionPosition.X - (smallCursor.Width+4);
                    optionPosition.Y = optionPosition.Y + 4;
                    spriteBatch.Draw(smallCursor, new Rectangle((int)optionPosition.X, (int)optionPosition.Y,
                        smallCursor.Width, smallCursor.Height), null, Color.White, 0, Vector2.Zero,
                        SpriteEffects.None, 0);

                }
                xPos = xPos + (int)font.MeasureString(menuOptions[ix]).X + 20;
            }



            //userscreen
            if (selectedMenu == UseMenuItem.Use)
            {
                // Panels are chosen by selectedMenu, not activeMenu, so a panel is already shown
                // while its tab is only highlighted. Quit draws no panel.
                DrawUseItem(gameTime);    
            }
            if (selectedMenu == UseMenuItem.Magic)
            {
                DrawUseSpell(gameTime);
            }
            if ((selectedMenu == UseMenuItem.Save || selectedMenu == UseMenuItem.Load))
            {
                DrawSaveLoad(gameTime);
            }
            if (selectedMenu == UseMenuItem.Journal)
            {
                DrawJournalEntries(gameTime);
            }
            if (selectedMenu == UseMenuItem.Controls)
            {
                DrawControls(gameTime);
            }
            
            
            // The batch is ended before base.Draw. The quit prompt is drawn last, after everything
            // else.
            spriteBatch.End();
            base.Draw(gameTime);

            if (quitPrompt.Open == true)
            {
                quitPrompt.Draw(gameTime);
            }

        }

        protected void DrawSaveLoad(GameTime gameTime)
        {
            
            // Always draws maxSaveGameRows slots and reads SavedGames[0] to SavedGames[2], so
            // SavedGames must hold at least that many entries. Each row sits 3 pixels below the
            // previous background.
            for (int ix = 0; ix < maxSaveGameRows; ix++)
            {
                // The highlighted background appears only while a Save or Load panel is entered.
                // While the tabs are browsed, all slots look alike.
                if (ix == selectedSaveGame && (activeMenu == UseMenuItem.Load || activeMenu == UseMenuItem.Save))
                {
                    spriteBatch.Draw(activeSaveGameBackground, new Vector2(45, 58 + (ix * (saveGameBackground.Height + 3))), Color.White);
                }
                else
                {
                    spriteBatch.Draw(saveGameBackground, new Vector2(45, 58 + (ix * (saveGameBackground.Height + 3))), Color.White);
                }
                Vector2 textPosition = new Vector2(55, 62+ ix* (saveGameBackground.Height+3));
                DrawSavedGameInfo(GaltaVikGame.SavedGames[ix], textPosition);
            }
        }

        protected void DrawSavedGameInfo(SavedGame savedGame, Vector2 infoPosition)
        {
            Vector2 currentPos = infoPosition;
            // A null entry is an empty slot and shows only "NEW GAME".
            if (savedGame == null)
            {
                spriteBatch.DrawString(font, "NEW GAME", currentPos, Color.White);
                return;
            }
            
            // Three lines, 10 pixels apart: location name, player level and saved time.
            stringBuilder.Set("Location: ");
            stringBuilder.Append(savedGame.GameLog.LevelName);
            spriteBatch.DrawString(font, stringBuilder.ToString(), currentPos, Color.White);
            currentPos.Y = currentPos.Y + 10;
            stringBuilder.Set("Level: ");
            stringBuilder.Append(savedGame.Player.Level);
            spriteBatch.DrawString(font, stringBuilder.ToString(), currentPos, Color.White);
            currentPos.Y = currentPos.Y + 10;
            stringBuilder.Set("Time: ");
            stringBuilder.Append(savedGame.Time);
            spriteBatch.DrawString(font, stringBuilder.ToString(), currentPos, Color.White);
        }

        /// <summary>
        /// Draws maxItemRows rows starting at itemRowStartIndex and reads both columns at each row.
        /// Each column therefore needs at least itemRowStartIndex + maxItemRows entries. The second
        /// column starts at 60 + 120 + 50 = 230.
        /// </summary>
        protected void DrawUseItem(GameTime gameTime)
        {
            
            for (int rowIndex = 0; rowIndex < maxItemRows; rowIndex++)
            {
                Point itemPosition = new Point(60, 60 + (rowIndex * itemRowHeight));
                int itemRowIndex = itemRowStartIndex + rowIndex;
                
                int itemID = player.ItemSlots[0][itemRowIndex];

                bool showDescription = (activeMenu == UseMenuItem.Use && selectedItem.X == 0 && selectedItem.Y == itemRowIndex);

                // A slot whose item has zero quantity is drawn empty even though it still holds an
                // ID.
                if (itemID > 0&& player.GetItemQuantity(itemID) > 0)
                {
                    DrawItem(GaltaVikGame.ItemList[itemID], itemPosition.X, itemPosition.Y, showDescription);
                }

                itemID = player.ItemSlots[1][itemRowIndex];
                itemPosition.X = itemPosition.X + itemColumnWidth +  50;
                showDescription = (activeMenu == UseMenuItem.Use && selectedItem.X == 1 && selectedItem.Y == itemRowIndex);

                if(itemID > 0 && player.GetItemQuantity(itemID) > 0)
                {
                    DrawItem(GaltaVikGame.ItemList[itemID], itemPosition.X, itemPosition.Y, showDescription);
                }
            }
            // The marked slot's cursor is drawn only when its row is visible and only on frames
            // where FlickerOn is true, so it blinks. Its x is 50 + column * 170, so column 1 gives
            // 220.
            if (activeItem.Y >= itemRowStartIndex && activeItem.Y - itemRowStartIndex < maxItemRows &&
                activeItem.X >= 0 && GaltaVikGame.FlickerOn == true && activeMenu == UseMenuItem.Use)
            {
                spriteBatch.Draw(smallCursor, new Vector2(
                    50 + activeItem.X * (itemColumnWidth + 50), 60 + (activeItem.Y - itemRowStartIndex) * itemRowHeight), Color.White);
            }

            // A steady cursor marks the selected slot whenever it differs from the mark. When the
            // two coincide, only the blinking cursor shows.
            if (activeItem != selectedItem && activeMenu == UseMenuItem.Use)
            {
                spriteBatch.Draw(smallCursor, new Vector2(
                    50 + selectedItem.X * (itemColumnWidth + 50), 60 + (selectedItem.Y-itemRowStartIndex) * itemRowHeight), Color.White);
            }
            
        }

        protected void DrawJournalEntries(GameTime gameTime)
        {
            spriteBatch.Draw(blueBar, new Vector2(43, 199), Color.White);
 
            int ypos = 70;

            // Draws up to maxJournalLines lines, 10 pixels apart from y 70, and stops early at the
            // end of the list.
            for (int ix = journalEntriesStartLine; ix < Math.Min(journalEntriesStartLine + maxJournalLines, journalEntryLines.Count); ix++)
            {
                spriteBatch.DrawString(font, journalEntryLines[ix].Line, new Vector2(50, ypos),journalEntryLines[ix].LineColor, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                ypos = ypos + 10;
            }

            // A flipped arrow at the bottom means more lines lie below. The unflipped arrow at the
            // top means lines lie above.
            if (journalEntriesStartLine + maxJournalLines < journalEntryLines.Count)
            {
                spriteBatch.Draw(moreArrow, new Vector2(200, 216), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.FlipVertically, 0);
            }

            if (journalEntriesStartLine > 0)
            {
                spriteBatch.Draw(moreArrow, new Vector2(200, 64), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            }

            //filter by this
            Vector2 filterPosition = new Vector2(115, 50);
            // Filter labels start at x 115, each one placed 50 pixels past the previous label's
            // measured width. The cursor and the yellow highlight appear only while the journal
            // panel is entered.
            for (int ix = 0; ix < journalOptions.Length; ix++)
            {
                Color textColor = Color.White;
                if (ix == currentJournalOption && activeMenu == UseMenuItem.Journal)
                {
                    spriteBatch.Draw(smallCursor, new Vector2(filterPosition.X - 12, filterPosition.Y + 3), Color.White);
                    textColor = Color.Yellow;
                }
                spriteBatch.DrawString(font, journalOptions[ix], filterPosition, textColor);
                filterPosition.X = filterPosition.X + font.MeasureString(journalOptions[ix]).X + 50;
            }
        }
        /// <summary>
        /// Shows the controller picture with labels when InputManager reports a controller;
        /// otherwise it lists the keyboard bindings.
        /// </summary>
        protected void DrawControls(GameTime gameTime)
        {
            bool showControllerControls = true;
            showControllerControls = InputManager.ControllerAvailable == true;

            if (showControllerControls == true)
            {
                spriteBatch.Draw(instructions, Vector2.Zero, Color.White);
                spriteBatch.DrawString(font, "Prev. Spell", new Vector2(65, 65), Color.White);
                spriteBatch.DrawString(font, "Next Spell", new Vector2(285, 65), Color.White);
                spriteBatch.DrawString(font, "\"Equip/Status\" Menu", new Vector2(155, 60), Color.White);
                spriteBatch.DrawString(font, "Move", new Vector2(60, 130), Color.White);
                spriteBatch.DrawString(font, "\"Use\" Menu", new Vector2(85, 198), Color.White);
                spriteBatch.DrawString(font, "Cast Spell", new Vector2(210, 194), Color.White);
                spriteBatch.DrawString(font, "Attack/Confirm", new Vector2(275, 214), Color.White);
                spriteBatch.DrawString(font, "Attack/Confirm", new Vector2(280, 50), Color.White);
                spriteBatch.DrawString(font, "Cancel", new Vector2(310, 166), Color.White);
                spriteBatch.DrawString(font, "Use Item", new Vector2(310, 105), Color.White);
                spriteBatch.DrawString(font, "Toggle Map", new Vector2(150, 214), Color.White);
            }
            else
            {
                for (int ix = 0; ix < keyboardSettings.Length; ix++)
                {
                    // Fourteen rows 10 pixels apart, from y 50 to 180; Confirm and Cancel follow
                    // at y 190 and 200.
                    DrawKeyboardSetting(keyboardSettings[ix].Label, keyboardSettings[ix].Keys, 60, 50 + (ix * 10), true);
                }

                DrawKeyboardSetting("Confirm", GaltaVikGame.Settings.ConfirmKeys, 60, 190, false);
                DrawKeyboardSetting("Cancel", GaltaVikGame.Settings.BackKeys, 60, 200, false);
            }
            
        }

        /// <summary>
        /// Same layout and cursor rules as DrawUseItem, applied to player.SpellSlots. Every spell
        /// ID above 0 is drawn, with no quantity check.
        /// </summary>
        protected void DrawUseSpell(GameTime gameTime)
        {
            for (int rowIndex = 0; rowIndex < maxItemRows; rowIndex++)
            {
                Point itemPosition = new Point(60, 60 + (rowIndex * itemRowHeight));
                int itemRowIndex = itemRowStartIndex + rowIndex;
                int spellID = player.SpellSlots[0][itemRowIndex];

                bool showDescription = (activeMenu == UseMenuItem.Magic && selectedItem.X == 0 && selectedItem.Y == itemRowIndex);

                if (spellID > 0)
                {
                    DrawSpell(GaltaVikGame.SpellList[spellID], itemPosition.X, itemPosition.Y, showDescription);
                }

                spellID = player.SpellSlots[1][itemRowIndex];
                itemPosition.X = itemPosition.X + itemColumnWidth + 50;
                showDescription = (activeMenu == UseMenuItem.Magic && selectedItem.X == 1 && selectedItem.Y == itemRowIndex);

                if (spellID > 0)
                {
                    DrawSpell(GaltaVikGame.SpellList[spellID], itemPosition.X, itemPosition.Y, showDescription);
                }
            }
            if (activeItem.Y >= itemRowStartIndex && activeItem.Y - itemRowStartIndex < maxItemRows &&
                activeItem.X >= 0 && GaltaVikGame.FlickerOn == true && activeMenu == UseMenuItem.Magic)
            {
                spriteBatch.Draw(smallCursor, new Vector2(
                    50 + activeItem.X * (itemColumnWidth + 50), 60 + (activeItem.Y - itemRowStartIndex) * itemRowHeight), Color.White);
            }

            if (activeItem != selectedItem && activeMenu == UseMenuItem.Magic)
            {
                spriteBatch.Draw(smallCursor, new Vector2(
                    50 + selectedItem.X * (itemColumnWidth + 50), 60 + (selectedItem.Y - itemRowStartIndex) * itemRowHeight), Color.White);
            }
        }

        protected void DrawItem(Item item, int x, int y, bool showDescription)
        {
            if (item != null)
            {
                // Icons are 16 pixel cells in a grid. A SpriteSheetIndex of (3, 2) gives a source
                // rectangle at (48, 32). The icon is drawn 1 pixel right of and 3 pixels above the
                // row position.
                spriteBatch.Draw(itemIcons, new Rectangle(x+1, y-3, 16, 16), new Rectangle(item.SpriteSheetIndex.X * 16,
                    item.SpriteSheetIndex.Y * 16, 16, 16), Color.White);

                spriteBatch.DrawString(font, item.Name, new Vector2(x + 24, y), Color.White,0,Vector2.Zero, fontScale, SpriteEffects.None,0);
                if (showDescription == true)
                {
                    // Every description goes to the same spot at (60, 215). Only the one slot
                    // under the cursor of the entered panel passes showDescription as true.
                    spriteBatch.DrawString(font, item.Description, new Vector2(60, 215), Color.White,0,Vector2.Zero, fontScale, SpriteEffects.None,0);
                }

                stringBuilder.Set(":");
                // The quantity follows a colon, 10 pixels before the column's right edge at x +
                // itemColumnWidth.
                stringBuilder.Append(player.GetItemQuantity(item.ID),2);
                spriteBatch.DrawString(font, stringBuilder.ToString(), new Vector2(x + itemColumnWidth-10, y), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
                
            }
        }

        protected void DrawSpell(Spell spell, int x, int y, bool showDescription)
        {
            if(spell != null)
            {
                spriteBatch.Draw(spellIcons, new Rectangle(x+1, y-3, 16, 16), new Rectangle(spell.IconSpriteSheetIndex.X * 16,
                    spell.IconSpriteSheetIndex.Y * 16, 16, 16), Color.White);

                spriteBatch.DrawString(font, spell.Name, new Vector2(x + 24, y), Color.White,0,Vector2.Zero, fontScale, SpriteEffects.None,0);
                if (showDescription == true)
                {
                    spriteBatch.DrawString(font, spell.Description, new Vector2(60, 215), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
                }

                // The MP cost goes in the same column position that DrawItem uses for quantities.
                stringBuilder.Set("MP:");
                stringBuilder.Append(spell.Cost,2);
                spriteBatch.DrawString(font, stringBuilder.ToString(), new Vector2(x + itemColumnWidth - 10, y), Color.White, 0, Vector2.Zero, fontScale, SpriteEffects.None, 0);
                
            }
        }

        private void DrawKeyboardSetting(string label, Keys[] keys, int x, int y, bool editable)
        {
            Color textColor = Color.White;
            
            spriteBatch.DrawString(tinyFont, label + ":", new Vector2(x, y), textColor);
            // Only the first key of each binding is shown.
            string keyString = keys[0].ToString();
            spriteBatch.DrawString(tinyFont, keyString, new Vector2(x + 100, y), textColor);
            // Array == compares references, so this matches only when keys is the same array
            // instance held by Settings. That holds for rows built from keyboardSettings. The
            // mouse button note goes at x + 150.
            if (keys == GaltaVikGame.Settings.AttackKeys)
            {
                spriteBatch.DrawString(tinyFont, "Mouse - LeftButton", new Vector2(x + 150, y), textColor);
            }
            if (keys == GaltaVikGame.Settings.SpellKeys)
            {
                spriteBatch.DrawString(tinyFont, "Mouse - RightButton", new Vector2(x + 150, y), textColor);
            }
            if (keys == GaltaVikGame.Settings.ItemKeys)
            {
                spriteBatch.DrawString(tinyFont, "Mouse - MiddleButton", new Vector2(x + 150, y), textColor);
            }
        }

    }
}
