/*
 * Shows the load-game menu as a column of save slots, each with a background and either "NEW GAME"
 * or the save's location, player level and time. Update reads input once per frame and either
 * moves the selected slot, pops the screen on back, or on confirm loads savedGameN.dat when that
 * file exists. Draw paints the menu backdrop and then each slot, using the selection to pick the
 * highlighted background.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace GaltaVik.Menu
{
    class LoadGameScreen : MenuScreen
    {
        int saveGameStartIndex = 0;
        int selectedSaveGame = 0;
        /// <summary>
        /// Number of slot rows drawn; DrawSaveLoad reads SavedGames for each row, so the array
        /// needs at least this many entries.
        /// </summary>
        int maxSaveGameRows = 3;

        Texture2D activeSaveGameBackground;
        Texture2D saveGameBackground;
        Texture2D useScreen;

        /// <summary>
        /// One builder is reused for every text line drawn, through Set followed by Append.
        /// </summary>
        GarbageFreeStringBuilder stringBuilder = new GarbageFreeStringBuilder();
        
        public LoadGameScreen(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
        {
        }

        public override void LoadContent()
        {
            useScreen = Content.Load<Texture2D>("Menu//Use");
            saveGameBackground = Content.Load<Texture2D>("Menu//SavedGameBackground");
            activeSaveGameBackground = Content.Load<Texture2D>("Menu//ActiveSavedGameBackground");

            base.LoadContent();
        }

        public override void OnPop()
        {
            base.OnPop();
        }

        public override void OnPush()
        {
            base.OnPush();
        }

        protected void UpdateSaveMenu()
        {
            // The branches form an else-if chain, so at most one input action is handled per
            // frame, and confirm is checked first.
            if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton) ||
                InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
            {
                // The slot index names the file: slot 2 reads savedGame2.dat.
                string fileName = "savedGame" + selectedSaveGame + ".dat";
                
                if (GaltaVikGame.FileExists(fileName))
                {
                    // The field screen is restored first, and the save is loaded after that.
                    this.GaltaVikGame.ReturnToFieldScreen();
                    GaltaVikGame.LoadGame(fileName);
                }
                else
                {
                    // Confirming an empty slot only plays a sound and stays on this screen.
                    GaltaVikGame.PlaySFX("Prohibited");
                }
            }
            else if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.BackButton) ||
                InputManager.KeyJustPressed(GaltaVikGame.Settings.BackKeys))
            {
                this.GaltaVikGame.PopScreen(this);
            }
            else if (InputManager.InputDirectionPressed(InputDirection.Down))
            {
                // Selection stops at the last entry of SavedGames and at 0; the cursor sound plays
                // only when the selection actually moves.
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
                    GaltaVikGame.PlaySFX("CursorMoved");
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            UpdateSaveMenu();

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();
            spriteBatch.Draw(useScreen, Vector2.Zero, Color.White);
            DrawSaveLoad(gameTime);
            spriteBatch.End();

            base.Draw(gameTime);
        }

        protected void DrawSaveLoad(GameTime gameTime)
        {
            for (int i = 0; i < maxSaveGameRows; i++)
            {
                // Rows are spaced by the unselected background's height plus 3 pixels: with a
                // 40-pixel background, row 1 starts at y 101.
                if (i == selectedSaveGame)
                {
                    spriteBatch.Draw(activeSaveGameBackground, new Vector2(45, 58 + (i * (saveGameBackground.Height + 3))), Color.White);
                }
                else
                {
                    spriteBatch.Draw(saveGameBackground, new Vector2(45, 58 + (i * (saveGameBackground.Height + 3))), Color.White);
                }

                // Text sits 10 pixels to the right of the row's background and 4 pixels below its
                // top.
                Vector2 infoPosition = new Vector2(55, 62 + (i * (saveGameBackground.Height + 3)));
                DrawSavedGameInfo(GaltaVikGame.SavedGames[i], infoPosition);
            }
        }

        protected void DrawSavedGameInfo(SavedGame savedGame, Vector2 infoPosition)
        {
            Vector2 savedGameInfoPosition = infoPosition;

            // A null slot has no save and is labelled as a new game.
            if (savedGame == null)
            {
                spriteBatch.DrawString(defaultFont, "NEW GAME", savedGameInfoPosition, Color.White);
            }
            else
            {
                stringBuilder.Set("Location: ");
                stringBuilder.Append(savedGame.GameLog.LevelName);
                spriteBatch.DrawString(defaultFont, stringBuilder.ToString(), savedGameInfoPosition, Color.White);

                // Each following line is drawn 10 pixels lower.
                savedGameInfoPosition.Y += 10;
                stringBuilder.Set("Level: ");
                stringBuilder.Append(savedGame.Player.Level, 0);
                spriteBatch.DrawString(defaultFont, stringBuilder.ToString(), savedGameInfoPosition, Color.White);

                savedGameInfoPosition.Y += 10;
                stringBuilder.Set("Time: ");
                stringBuilder.Append(savedGame.Time);
                spriteBatch.DrawString(defaultFont, stringBuilder.ToString(), savedGameInfoPosition, Color.White);
            }
        }
    }
}
