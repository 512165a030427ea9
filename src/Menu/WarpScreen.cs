/*
 * Warp menu that lists destinations in two columns and sends the player to the chosen one.
 * LoadWarpPoints rebuilds the list on each call. Four destinations are always offered, and each
 * later one is added only if the game log holds a map state under its upper-case key. Update moves
 * a cursor over the grid, clamps it to the list, and on Confirm returns to the field screen and
 * warps there. LoadWarpPoints must run before Update, because the list starts empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using static GaltaVik.GaltaVikGame;

namespace GaltaVik.Menu
{
    class WarpScreen : MenuScreen
    {
        /// <summary>
        /// One menu entry: the map name and start point ID passed to WarpTo, and the text shown in
        /// the list.
        /// </summary>
        private class WarpLocation
        {
            public String MapName { get; set; }
            public int StartPointID { get; set; }
            public String DisplayName { get; set; }

            public WarpLocation(String mapName, int startPointID, String displayName)
            {
                MapName = mapName;
                StartPointID = startPointID;
                DisplayName = displayName;
            }
        }

        private int selectedLocationIndex;
        private Texture2D statScreen;
        private List<WarpLocation> warpLocations = new List<WarpLocation>();
        private Player player;

        public WarpScreen(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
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

        public void LoadWarpPoints(Player player)
        {
            // Clearing first keeps repeated calls from duplicating entries. The order of the adds
            // sets the grid order, filling left then right in each row.
            warpLocations.Clear();
            warpLocations.Add(new WarpLocation("Prison1", 1, "Prison"));

            warpLocations.Add(new WarpLocation("Sewer1", 2, "Sewer"));

            warpLocations.Add(new WarpLocation("World1", 1, "Grasslands"));

            warpLocations.Add(new WarpLocation("Town1Entrance", 1, "Drekia"));

            if (GaltaVikGame.GameLog.MapStates.ContainsKey("PYRAMID1"))
                warpLocations.Add(new WarpLocation("Pyramid1", 1, "Pyramid"));

            if (GaltaVikGame.GameLog.MapStates.ContainsKey("OOKALAENTRANCE"))
                warpLocations.Add(new WarpLocation("OokalaEntrance", 1, "Ookala"));

            if (GaltaVikGame.GameLog.MapStates.ContainsKey("ICECAVE1"))
                warpLocations.Add(new WarpLocation("IceCave1", 1, "Ice Cave"));

            if (GaltaVikGame.GameLog.MapStates.ContainsKey("WATERCAVE1"))
                warpLocations.Add(new WarpLocation("WaterCave1", 1, "Water Cave"));

            if (GaltaVikGame.GameLog.MapStates.ContainsKey("GUNDALENTRANCE"))
                warpLocations.Add(new WarpLocation("GundalEntrance", 1, "Gundal"));

            if (GaltaVikGame.GameLog.MapStates.ContainsKey("VOLCANO1"))
                warpLocations.Add(new WarpLocation("Volcano1", 1, "Volcano"));

            // This entry is unlocked by the WORLD5 key but warps to OutsideCastle1 at start point
            // 9, so the key checked and the destination map differ.
            if (GaltaVikGame.GameLog.MapStates.ContainsKey("WORLD5"))
                warpLocations.Add(new WarpLocation("OutsideCastle1", 9, "Camelia Castle"));

            if (GaltaVikGame.GameLog.MapStates.ContainsKey("LITMOUNTAIN1"))
                warpLocations.Add(new WarpLocation("LitMountain1", 1, "Bolt Mtn."));

            if (GaltaVikGame.GameLog.MapStates.ContainsKey("NCAMELIA"))
                warpLocations.Add(new WarpLocation("NCAMELIA", 1, "N. Camelia"));

            this.player = player;
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();

            spriteBatch.Draw(statScreen, Vector2.Zero, Color.White);

            spriteBatch.DrawString(menuFont, "Select a warp location", new Vector2(70, 30), Color.White);

            // Entry n goes in row n / 2 and column n % 2: even entries at X 70, odd entries at X
            // 200, rows 12 pixels apart from Y 50. Entry 5, for example, is drawn at (200, 74).
            for (int n = 0; n < warpLocations.Count; n++)
            {
                Vector2 displayPosition = new Vector2(200, 50 + (n / 2 * 12));
                if(n % 2 == 0)
                {
                    displayPosition.X -= 130;
                }

                spriteBatch.DrawString(menuFont, warpLocations[n].DisplayName, displayPosition, Color.White);
            }

            spriteBatch.Draw(smallCursor, cursorPosition, Color.White);

            spriteBatch.End();

            base.Draw(gameTime);
        }
        public override void Update(GameTime gameTime)
        {
            if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.BackButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.BackKeys))
            {
                GaltaVikGame.PopScreen(this);
            }

            // Up and Down move by 2 to stay in the same column, and they test InputDirectionHeld,
            // while Left and Right test InputDirectionPressed. Right moves only from an even index
            // and Left only from an odd one, so horizontal moves stay in the row. The sound plays
            // even when the clamp below undoes the move.
            if (InputManager.InputDirectionHeld(InputDirection.Down))
            {
                selectedLocationIndex += 2;
                GaltaVikGame.PlaySFX("CursorMoved");
            }
            else if (InputManager.InputDirectionHeld(InputDirection.Up))
            {
                selectedLocationIndex -= 2;
                GaltaVikGame.PlaySFX("CursorMoved");
            }
            else if(InputManager.InputDirectionPressed(InputDirection.Right))
            {
                if (selectedLocationIndex % 2 == 0)
                {
                    selectedLocationIndex++;
                    GaltaVikGame.PlaySFX("CursorMoved");
                }
            }
            else if (InputManager.InputDirectionPressed(InputDirection.Left))
            {
                if (selectedLocationIndex % 2 != 0)
                {
                    selectedLocationIndex--;
                    GaltaVikGame.PlaySFX("CursorMoved");
                }
            }

            // Keeps the index inside the list. With 9 entries, Down from index 7 gives 9, which is
            // pulled back to 8, the last entry in the left column.
            selectedLocationIndex = Math.Min(Math.Max(selectedLocationIndex, 0), warpLocations.Count - 1);
            // The cursor sits 14 pixels left of and 4 pixels below its entry's text; index 5, for
            // example, puts it at (186, 78).
            cursorPosition = new Vector2(186, 54 + ((selectedLocationIndex / 2) * 12));
            if(selectedLocationIndex % 2 == 0)
            {
                cursorPosition.X -= 130;
            }
            
            if(InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
            {
                // The field screen is restored first, and WarpTo is then called on it with the
                // selected entry's map and start point.
                GaltaVikGame.ReturnToFieldScreen();
                GaltaVikGame.FieldScreen.WarpTo(warpLocations[selectedLocationIndex].MapName, warpLocations[selectedLocationIndex].StartPointID);
            }

            base.Update(gameTime);
        }
    }
}
