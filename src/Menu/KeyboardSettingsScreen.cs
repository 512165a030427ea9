/*
 * Lets the player rebind the first key of each action. The constructor wraps each action's key
 * array from the settings in an option, and the option's index is both its cursor position and its
 * row on screen. Update runs in one of three modes. While the warning is shown, only Back or
 * Confirm is handled, and either one closes it. While capturing, the next key pressed is taken for
 * the selected option. Otherwise the cursor moves. A new key is written straight into element 0 of
 * the option's array.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace GaltaVik.Menu {
    /// <summary>
    /// Menu screen where you can change key mappings for actions.
    /// </summary>
    class KeyboardSettingsScreen : MenuScreen
    {        
        // key mapping options
        KeyBoardSettingOptions[] keyboardSettingOptions;
        /// <summary>
        /// When true, the next accepted key press is bound to the option under the cursor, instead
        /// of moving the cursor.
        /// </summary>
        bool optionSelected; // player currently selecting a key

        // textures
        Texture2D background;
        Texture2D messageWindow; // in use warning message

        // fonts
        SpriteFont tinyFont;

        // drawing messages
        bool showWarningMessage; // key already in use

        /// <summary>
        /// Initialize the keyboard setting screen.
        /// </summary>
        public KeyboardSettingsScreen(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
        {
            // Array order sets both cursor index and row: index i is drawn at y = 50 + 10i, so
            // "Up" (index 8) sits at y 130. The 14 rows span y 50 to 180, which puts the fixed
            // Confirm and Cancel rows at 190 and 200 directly below.
            keyboardSettingOptions = new KeyBoardSettingOptions[]{
                        new KeyBoardSettingOptions("Attack", GaltaVikGame.Settings.AttackKeys),
                        new KeyBoardSettingOptions("Jump", GaltaVikGame.Settings.JumpKeys),
                        new KeyBoardSettingOptions("Item", GaltaVikGame.Settings.ItemKeys),
                        new KeyBoardSettingOptions("Dash", GaltaVikGame.Settings.DashKeys),
                        new KeyBoardSettingOptions("Spell", GaltaVikGame.Settings.SpellKeys),
                        new KeyBoardSettingOptions("Next Spell", GaltaVikGame.Settings.EquipNextSpellKeys),
                        new KeyBoardSettingOptions("Prev Spell", GaltaVikGame.Settings.EquipPrevSpellKeys),
                        new KeyBoardSettingOptions("Toggle Map", GaltaVikGame.Settings.ToggleMapKeys),
                        new KeyBoardSettingOptions("Up", GaltaVikGame.Settings.UpKeys),
                        new KeyBoardSettingOptions("Down", GaltaVikGame.Settings.DownKeys),
                        new KeyBoardSettingOptions("Left", GaltaVikGame.Settings.LeftKeys),
                        new KeyBoardSettingOptions("Right", GaltaVikGame.Settings.RightKeys),
                        new KeyBoardSettingOptions("Equip Menu", GaltaVikGame.Settings.StatMenuKeys),
                        new KeyBoardSettingOptions("Use Menu", GaltaVikGame.Settings.UseMenuKeys)
                    };
        }

        /// <summary>
        /// Load start-up information into this screen.
        /// </summary>
        public override void OnPush()
        {
            // Reset on every push, so reopening the screen starts at the top with no capture or
            // warning left over.
            cursorSelection = 0;
            optionSelected = false;
            showWarningMessage = false;
            base.OnPush();
        }

        /// <summary>
        /// Load common content used for drawing elements on this screen.
        /// </summary>
        public override void LoadContent()
        {
            background = content.Load<Texture2D>("Menu//Stats");
            base.LoadContent();

            dialogFont = Content.Load<SpriteFont>("DialogFont");
            // The spacing is set on the loaded font object itself. The content manager hands back
            // the same cached object for the same asset name.
            dialogFont.Spacing = 1;

            tinyFont = Content.Load<SpriteFont>("040b03");
            tinyFont.Spacing = 1;

            messageWindow = Content.Load<Texture2D>("Menu//messageWindow");
        }

        /// <summary>
        /// Draw the keyboard settings screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Point sampling keeps the small bitmap fonts and textures from being blurred when
            // drawn.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

            // background
            spriteBatch.Draw(background, Vector2.Zero, Color.White);

            // instructions
            if (optionSelected)
            {
                // The instruction line switches with the mode, so the player can tell whether a
                // key press will be captured.
                spriteBatch.DrawString(dialogFont, "Press the key that you want to assign to this action", new Vector2(50, 32), Color.White);
            }
            else
            {
                spriteBatch.DrawString(dialogFont, "Press \"Enter\" to select a key to change", new Vector2(50, 32), Color.White);
            }

            // show controls
            int labelX = 60;
            
            for (int i = 0; i < keyboardSettingOptions.Length; i++)
            {
                // Each row is tied to a cursor index only through this y formula. The cursor drawn
                // below uses the same 50 + 10 * index spacing.
                DrawKeyboardSetting(keyboardSettingOptions[i].Label, keyboardSettingOptions[i].Keys, labelX, 50 + (i * 10), true);
            }

            // can't change these ones
            DrawKeyboardSetting("Confirm", GaltaVikGame.Settings.ConfirmKeys, labelX, 190, false);
            // These rows are drawn as not editable and sit outside the option array.
            // UpdateSelection wraps within that array, so the cursor can never land on them.
            DrawKeyboardSetting("Cancel", GaltaVikGame.Settings.BackKeys, labelX, 200, false);

            // cursor
            spriteBatch.Draw(smallCursor, new Vector2(50, 50 + (cursorSelection * 10)), Color.White);

            // already in use warning message
            if (showWarningMessage)
            {
                // The message window is drawn at the origin on top of the list while the warning
                // is shown.
                spriteBatch.Draw(messageWindow, Vector2.Zero, Color.White);
                spriteBatch.DrawString(dialogFont, "That key is already in use.", new Vector2(120, 80), Color.White);
            }

            spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Draws a keyboard setting
        /// </summary>
        private void DrawKeyboardSetting(string label, Keys[] keys, int x, int y, bool editable)
        {
            // Colour rule: editable rows are white, fixed rows are silver, and the option being
            // captured turns yellow.
            Color textColor = Color.White;
            if (!editable)
            {
                textColor = Color.Silver;
            }

            // highlight label when it's selected
            if (optionSelected && label == (keyboardSettingOptions[cursorSelection].Label))
                textColor=Color.Yellow;

            // label
            spriteBatch.DrawString(tinyFont, label + ":", new Vector2(x, y), textColor);

            // keys
            string keysString = keys[0].ToString();
            // Only the first key in the array is shown, and an empty array would make keys[0]
            // throw.
            spriteBatch.DrawString(tinyFont, keysString, new Vector2(x + 100, y), textColor);

            // mouse controls
            if (ReferenceEquals(keys, GaltaVikGame.Settings.AttackKeys))
            {
                // ReferenceEquals checks whether the passed array is the same object the settings
                // return for that action. That is how the Attack, Spell and Item rows get their
                // mouse hints.
                spriteBatch.DrawString(tinyFont, "Mouse - LeftButton", new Vector2(x + 150, y), Color.Silver);
            }
            if (ReferenceEquals(keys, GaltaVikGame.Settings.SpellKeys))
            {
                spriteBatch.DrawString(tinyFont, "Mouse - RightButton", new Vector2(x + 150, y), Color.Silver);
            }
            if (ReferenceEquals(keys, GaltaVikGame.Settings.ItemKeys))
            {
                spriteBatch.DrawString(tinyFont, "Mouse - MiddleButton", new Vector2(x + 150, y), Color.Silver);
            }
        }

        /// <summary>
        /// Player has selected to change an option, capturing key input.
        /// </summary>
        private void UpdateSelectKey()
        {
            // Only the first entry of the returned array is looked at. If several keys are held,
            // whichever comes first decides.
            Keys[] pressedKeys = InputManager.GetPressedKeys();
            // Enter is skipped because the Enter press that started capture may still be down.
            // Back keys are skipped so that Update's Back check cancels the capture instead of
            // binding it.
            if (pressedKeys != null && pressedKeys.Length > 0 && pressedKeys[0] != Keys.Enter // enter key was what selected this option
                && !InputManager.InKeySet(GaltaVikGame.Settings.BackKeys, pressedKeys[0])) // back key cancels the selection
            {
                // Capture ends before the in-use check, so a rejected key returns to cursor mode
                // with the warning shown.
                optionSelected = false;

                // If InputManager reports the key as already used, the binding is left unchanged.
                if (InputManager.KeyInUse(pressedKeys[0]))
                {
                    showWarningMessage = true;
                    return;
                }

                // This writes into the array the option got from the settings when the screen was
                // built. The change lands there at once, with no separate save step in this class.
                keyboardSettingOptions[cursorSelection].Keys[0] = pressedKeys[0];
            }
        }

        /// <summary>
        /// Allow the player to select options on the menu to change.
        /// </summary>
        private void UpdateSelection()
        {
            // The else-if means only one step is taken per update, even if both Up and Down are
            // pressed.
            if (InputManager.InputDirectionPressed(InputDirection.Down))
            {
                cursorSelection++;
                GaltaVikGame.PlaySFX("CursorMoved");
            }
            else if (InputManager.InputDirectionPressed(InputDirection.Up))
            {
                cursorSelection--;
                GaltaVikGame.PlaySFX("CursorMoved");
            }

            // Wrap-around: Up from index 0 goes to 13 (Length - 1), and Down from 13 goes back to
            // 0.
            if (cursorSelection < 0)
            {
                cursorSelection = keyboardSettingOptions.Length - 1;
            }
            else if (cursorSelection >= keyboardSettingOptions.Length)
            {
                cursorSelection = 0;
            }
        }

        /// <summary>
        /// Update the keyboard settings screen.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // The warning blocks navigation, capture and leaving the screen until it is dismissed.
            if (showWarningMessage)
            {
                // closes the window
                if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.BackButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.BackKeys)
                    || InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
                {
                    showWarningMessage = false;
                }
            }
            else
            {

                // Only one of the two handlers runs per update. The Back and Confirm checks below
                // then run in either mode.
                if (optionSelected)
                {
                    UpdateSelectKey();
                }
                else
                {
                    UpdateSelection();
                }

                // back menu, or cancel selecting a key
                if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.BackButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.BackKeys))
                {
                    // During capture, Back only cancels the capture, which is why UpdateSelectKey
                    // ignores Back keys. Otherwise Back leaves the screen.
                    if (optionSelected)
                        optionSelected = false;
                    else
                        GaltaVikGame.PopScreen(this);
                }
                    // select an option
                else if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
                {
                    // Capture starts on the next update, because UpdateSelectKey already ran this
                    // frame. Pressing Confirm while capturing just keeps capture mode on.
                    optionSelected = true;
                    GaltaVikGame.PlaySFX("CursorMoved");
                }
            }

            // Runs in every mode, including while the warning is shown.
            base.Update(gameTime);
        }

        /// <summary>
        /// Contains information about what options are selectable on this menu.
        /// </summary>
        class KeyBoardSettingOptions
        {
            // label
            public string Label { get; set; }

            // keys that map to this action
            public Keys[] Keys { get; set; }

            /// <summary>
            /// Stores the array reference as given, without copying it; UpdateSelectKey relies on
            /// this to change the setting.
            /// </summary>
            public KeyBoardSettingOptions(string label, Keys[] keys)
            {
                Label = label;
                Keys = keys;
            }
        }
    }
}
