/*
 * Runs a settings menu that edits the game's shared Settings in place while the player moves
 * through it. Up and Down move a cursor over the option rows and a final Save/Cancel row, wrapping
 * at both ends, and Left and Right change the value on the current row. Each Update first moves
 * the selection, then lets the handler for the selected row read input and write the result back.
 * Draw renders the labels, volume bars and choices from the current Settings. Confirming on the
 * last row either saves the edits or restores SavedSettings; in both cases it applies the settings
 * and pops the screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using TiledLib;
using System.Xml.Linq;
using System;

namespace GaltaVik.Menu
{
	class SettingsScreen : MenuScreen
	{
        /// <summary>
        /// Each enum value is also the row index into optionLabels and the row's vertical slot;
        /// Quit is the Save/Cancel row and has no label.
        /// </summary>
        private enum SettingOptions
        {
            MusicVolume,
            SFXVolume,
            Difficulty,
            DisableFlash,
            FullScreen,
            Resolution,
            Controls,
            Quit
        }

        string[] optionLabels;
        /// <summary>
        /// Set to the label count, which equals Quit's index, so the selection can reach every enum
        /// value.
        /// </summary>
        int maxSelectionIndex;
		SettingOptions selectedOption;

		Texture2D menu;

		/// <summary>
		/// Parallel arrays: a difficulty is stored in Settings as the number at the same index as
		/// its label.
		/// </summary>
		string[] difficultyOptions = new string[]{"Easy", "Normal", "Hard"};
		int[] difficultyValues = new int[]{1, 2, 3};

		KeyboardSettingsScreen keyboardSettings;
        /// <summary>
        /// Assigned from outside this class; Cancel copies it back into Settings, replacing every
        /// edit made on this screen.
        /// </summary>
        public BririVioSettings SavedSettings;
        /// <summary>
        /// Whether the Save/Cancel row points at Save; it is reset to true whenever the selection
        /// moves, so reaching that row always starts on Save.
        /// </summary>
        bool save = true;

        Texture2D blank;

		public SettingsScreen(Game game, GraphicsDevice graphicsDevice,
            ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
		{
			// The keyboard screen is created once, and this screen's LoadContent and Initialize
			// also load and initialize it.
			keyboardSettings = new KeyboardSettingsScreen(game, graphicsDevice, content, spriteBatch);
		}

		public override void OnPush()
		{
			// Each time the screen is pushed, the cursor starts on the first row.
			selectedOption = SettingOptions.MusicVolume;
			base.OnPush();
		}


		public override void LoadContent()
		{
			menu = content.Load<Texture2D>("Menu//Stats");

            // Order must match SettingOptions, because labels are looked up by enum value.
            optionLabels = new string[]
            {
                "Music Volume:",
                "SFX Volume:",
                "Difficulty:",
                "Flash Effects:",
                "Full Screen:",
                "Resolution:",
                "Keyboard Controls:"
            };


            // A 1x1 white texture that is stretched and tinted to draw the volume bars.
            blank = new Texture2D(graphicsDevice, 1, 1);
            blank.SetData(new Color[]{Color.White});

            maxSelectionIndex = optionLabels.Length;

            keyboardSettings.LoadContent();
			base.LoadContent();

            // Loaded after base.LoadContent, so this is the font the screen draws with.
            font = Content.Load<SpriteFont>("DialogFont");
			//draw them normally
			font.Spacing = 1;

		}


        private void DrawOptionLabel(SettingOptions option)
        {
            // Row y is 32 + 16 * index, so Music Volume sits at 32, Difficulty at 64 and Keyboard
            // Controls at 128.
            int index = (int)option;
            Color color = Color.White;

            if(option == selectedOption)
            {
                color = Color.Yellow;
            }

            spriteBatch.DrawString(font, optionLabels[index], new Vector2(50, 32 + index * 16), color);
        }

		public override void Initialize()
		{

			keyboardSettings.Initialize();
			base.Initialize();
		}

		public override void Draw(GameTime gameTime)
		{
			spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
			//draw the menu background
            spriteBatch.Draw(menu, Vector2.Zero, Color.White);

            DrawOptionLabel(SettingOptions.MusicVolume);
            DrawOptionLabel(SettingOptions.SFXVolume);
            DrawOptionLabel(SettingOptions.Difficulty);
            DrawOptionLabel(SettingOptions.DisableFlash);
            DrawOptionLabel(SettingOptions.Controls);
            DrawOptionLabel(SettingOptions.FullScreen);
            DrawOptionLabel(SettingOptions.Resolution);
 
            // Each volume bar is a 200-pixel grey track with a white fill of volume * 200 pixels;
            // a volume of 0.5 fills 100.
            Rectangle container = new Rectangle(150, 35, 200, 9);
            spriteBatch.Draw(blank, container, Color.Gainsboro);

            container = new Rectangle(150, 35, (int)(GaltaVikGame.Settings.BGMusicVolume * 200), 9);
            spriteBatch.Draw(blank, container, Color.White);

            container = new Rectangle(150, 48, 200, 9);
            spriteBatch.Draw(blank, container, Color.Gainsboro);

            container = new Rectangle(150, 48, (int)(GaltaVikGame.Settings.SFXVolume * 200), 9);
            spriteBatch.Draw(blank, container, Color.White);

            // The y values 64 to 112 line up with the Difficulty, Flash Effects, Full Screen and
            // Resolution labels.
            DrawIntValue(difficultyOptions, difficultyValues, GaltaVikGame.Settings.Difficulty, 64);
            DrawBooleanValue("On", "Off", GaltaVikGame.Settings.FlashEffectsEnabled, 80);
            DrawBooleanValue("Yes", "No", GaltaVikGame.Settings.FullScreen, 96);
            DrawBooleanValue("1280x720", "640x360", GaltaVikGame.Settings.FullSizeWindow, 112);

            if (selectedOption == SettingOptions.Quit)
            {
                // The cursor sits just left of Save at x 160, or 60 pixels further right when
                // Cancel is chosen, just left of Cancel at 220.
                Vector2 position = new Vector2(148, 194);
                if (!save)
                {
                    position.X += 60;
                }
                spriteBatch.Draw(smallCursor, position, Color.White);
            }

            spriteBatch.DrawString(font, "Save", new Vector2(160, 190), selectedOption == SettingOptions.Quit && save ?
                Color.Yellow : Color.White);

            spriteBatch.DrawString(font, "Cancel", new Vector2(220, 190), selectedOption == SettingOptions.Quit && !save ?
                Color.Yellow : Color.White);

			spriteBatch.End();
			base.Draw(gameTime);
		}

        /// <summary>
        /// Space is left for the cursor before every choice, but only the choice whose value equals
        /// selectedValue gets the cursor and white text; the rest are silver. Each choice moves x
        /// on by cursor width + 4, then by text width + 16.
        /// </summary>
        private void DrawIntValue(string[] options, int[] values, int selectedValue, int yPosition)
        {
            Vector2 position = new Vector2(150, yPosition);
            // The cursor is drawn 4 pixels lower than the text.
            Vector2 offset = new Vector2(0,4);
            for (int i = 0; i < options.Length; i++)
            {
                if (values[i] == selectedValue)
                {
                    spriteBatch.Draw(smallCursor, position + offset, Color.White);
                    position.X += smallCursor.Width + 4;
                    SpriteBatch.DrawString(font, options[i], position, Color.White);
                }
                else
                {
                    position.X += smallCursor.Width + 4;
                    SpriteBatch.DrawString(font, options[i], position, Color.Silver);
                }

                position.X += font.MeasureString(options[i]).X + 16;
            }
        }

        /// <summary>
        /// Two-choice form of DrawIntValue: the cursor and white text mark trueText when value is
        /// true and falseText otherwise.
        /// </summary>
        private void DrawBooleanValue(string trueText, string falseText, bool value, int yPosition)
        {
            Vector2 position = new Vector2(150, yPosition);
            Vector2 offset = new Vector2(0,4);
            if (value)
            {
                spriteBatch.Draw(smallCursor, position + offset, Color.White);
            }

            position.X += smallCursor.Width + 4;
            SpriteBatch.DrawString(font, trueText, position, value ? Color.White : Color.Silver);
            position.X += font.MeasureString(trueText).X + 16;

            if (!value)
            {
                spriteBatch.Draw(smallCursor, position + offset, Color.White);
            }
            position.X += smallCursor.Width + 4;
            SpriteBatch.DrawString(font, falseText, position, !value ? Color.White : Color.Silver);

        }

        /// <summary>
        /// Uses InputDirectionHeld, so the volume keeps stepping by 0.05 on each Update while the
        /// direction is held, clamped to 0..1; 0.98 plus one step gives 1.
        /// </summary>
        private void UpdateBGMusicVolume()
        {
            float value = GaltaVikGame.Settings.BGMusicVolume;
            //if the dpad is being held left
            if (InputManager.InputDirectionHeld(InputDirection.Left))
            {
                value = Math.Max(value - .05f, 0f);
                GaltaVikGame.PlaySFX("CursorMoved");
            }
            else if (InputManager.InputDirectionHeld(InputDirection.Right))
            {
                value = Math.Min(value + .05f, 1f);
                GaltaVikGame.PlaySFX("CursorMoved");
            }

            // The value is read from Settings.BGMusicVolume, which Draw uses for the bar, but
            // written through FieldScreen.BGMusicVolume.
            this.GaltaVikGame.FieldScreen.BGMusicVolume = value;
        }

        /// <summary>
        /// Same stepping as the music volume, but the result is written straight into Settings.
        /// </summary>
        private void UpdateSFXVolume() 
        {
            float value = GaltaVikGame.Settings.SFXVolume;

            //if the dpad is being held left
            if (InputManager.InputDirectionHeld(InputDirection.Left))
            {
                value = Math.Max(value - .05f, 0f);
                GaltaVikGame.PlaySFX("CursorMoved");
            }
            else if (InputManager.InputDirectionHeld(InputDirection.Right))
            {
                value = Math.Min(value + .05f, 1f);
                GaltaVikGame.PlaySFX("CursorMoved");


            }

            GaltaVikGame.Settings.SFXVolume = value;            
        }

        /// <summary>
        /// Uses InputDirectionPressed instead of Held; Left and Right both toggle.
        /// </summary>
        private bool UpdateBoolean(bool value)
        {
            if (InputManager.InputDirectionPressed(InputDirection.Left) ||
                InputManager.InputDirectionPressed(InputDirection.Right))
            {
                value = !value;
                GaltaVikGame.PlaySFX("CursorMoved");
            }

            return value;
        }

        private int UpdateIntRange(int[] values, int selectedValue)
        {
            // If selectedValue is not in values, index stays 0 and the move starts from the first
            // entry.
            int index = 0;
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] == selectedValue)
                {
                    index = i;
                    break;
                }
            }

            if (InputManager.InputDirectionPressed(InputDirection.Left))
            {
                index--;
                GaltaVikGame.PlaySFX("CursorMoved");

            }
            else if (InputManager.InputDirectionPressed(InputDirection.Right))
            {
                index++;
                GaltaVikGame.PlaySFX("CursorMoved");

            }

            // Wraps both ways: with values {1, 2, 3} and 1 selected, Left gives index -1, which
            // becomes 2 and returns 3.
            if (index >= values.Length)
            {
                index = 0;
            }
            else if (index < 0)
            {
                index = values.Length - 1;
            }

            return values[index];
        }

		private void UpdateSelection()
		{
            int oldIndex = (int)selectedOption;
            int index = oldIndex;

			if (InputManager.InputDirectionPressed(InputDirection.Down))
			{
				index++;
                GaltaVikGame.PlaySFX("CursorMoved");

			}
			else if (InputManager.InputDirectionPressed(InputDirection.Up))
			{
				index--;
                GaltaVikGame.PlaySFX("CursorMoved");
			}

			// Wraps between the first row and Quit, whose index is maxSelectionIndex.
			if (index < 0)
			{
				index = maxSelectionIndex;
			}
			else if (index > maxSelectionIndex)
			{
				index = 0;
			}

            selectedOption = (SettingOptions)index;

            // Any movement resets the Save/Cancel choice to Save.
            if(index != oldIndex)
            {
                save = true;
            }
		}

		public override void Update(GameTime gameTime)
		{
			// The selection moves first, so the handler below runs for the newly selected row in
			// the same frame.
			UpdateSelection();


            //if the cursor is at the Background Music
            if (selectedOption == SettingOptions.MusicVolume)
            {
                UpdateBGMusicVolume();
            }
            else if (selectedOption == SettingOptions.SFXVolume)
            {
                UpdateSFXVolume();
            }
            else if (selectedOption == SettingOptions.DisableFlash)
            {
                GaltaVikGame.Settings.FlashEffectsEnabled = UpdateBoolean(GaltaVikGame.Settings.FlashEffectsEnabled);
            }
            else if (selectedOption == SettingOptions.FullScreen)
            {
                GaltaVikGame.Settings.FullScreen = UpdateBoolean(GaltaVikGame.Settings.FullScreen);
            }
            else if (selectedOption == SettingOptions.Resolution)
            {
                GaltaVikGame.Settings.FullSizeWindow = UpdateBoolean( GaltaVikGame.Settings.FullSizeWindow);
            }
            else if (selectedOption == SettingOptions.Difficulty)
            {
                GaltaVikGame.Settings.Difficulty = UpdateIntRange(difficultyValues, GaltaVikGame.Settings.Difficulty);
            }
            //if they hit the control settings
            else if (selectedOption == SettingOptions.Controls)
            {
                // Confirm accepts either the gamepad button or the keys stored in Settings.
                if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton)
                    || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
                {
                    GaltaVikGame.PushScreen(keyboardSettings);
                }
            }
            else if (selectedOption == SettingOptions.Quit)
            {
                // Toggling runs before the confirm check, so a toggle and a confirm can both
                // happen in one frame.
                save = UpdateBoolean(save);

                if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton)
                    || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
                {
                    // SavedSettings is restored before ApplySettings, so on Cancel the restored
                    // values are the ones applied.
                    if (!save)
                    {
                        GaltaVikGame.Settings = SavedSettings;
                    }

                    base.GaltaVikGame.ApplySettings();
                    // Only Save writes the settings out; Cancel applies the restored values
                    // without saving them.
                    if (save)
                    {
                        GaltaVikGame.SaveSettings();
                    }

                    GaltaVikGame.PopScreen(this);

                }
                
            }






			base.Update(gameTime);
		}
	}
}
