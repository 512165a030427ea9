/*
 * Runs the field screen of a live game and checks what a player would see and do. The helpers
 * start a new game on a chosen map, with its load events, enemy spawn points and level banner
 * removed. Wait steps frames inside a single host.Run until a condition holds. Pixel checks
 * convert world positions through the field camera into the 400x225 frame. Dialog text is found by
 * searching the event queue and every event's running child events, so a dialog started by a
 * nested event still counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using GaltaVik.Events;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TiledLib;
using Xunit;
using static GaltaVik.Tests.GameHost;

namespace GaltaVik.Tests
{
    /// <summary>Maps (TiledLib), walking a map, NPCs, treasure chests, flags and the journal (GameLog).</summary>
    [Collection("Game")]
    public class WorldTests
    {
        readonly GameHost host;
        public WorldTests(GameHost host) { this.host = host; }

        #region Helpers
        /// <summary>
        /// Both read through host.Game each time, so they follow the new field and player after
        /// NewGame or LoadGame.
        /// </summary>
        FieldScreen Field { get { return host.Game.FieldScreen; } }
        Player Player { get { return host.Game.FieldScreen.Player; } }

        /// <summary>A new game on a map with the player at a pixel position, no enemies and no level name banner.</summary>
        void Start(string map, float x, float y)
        {
            // The event queue is cleared both before and after LoadMap, so neither the new game's
            // opening events nor the map's load events run. Opacity 1 and ShowHUD make frames
            // drawn right away show the map and HUD fully.
            host.Run(g =>
            {
                g.ReturnToTitleScreen();
                g.NewGame();
                g.ReturnToFieldScreen();
                g.FieldScreen.ClearEventQueue();
                g.FieldScreen.LoadMap(map, 1);
                g.FieldScreen.ClearEventQueue();
                g.FieldScreen.Opacity = 1;
                g.FieldScreen.ShowHUD = true;
                // Emptying the spawn point list keeps enemies from appearing and disturbing
                // positions, pixels or HP.
                Get<List<EnemySpawnPoint>>(g.FieldScreen, "enemySpawnPoints").Clear();
                Get<Timer>(g.FieldScreen, "showLevelNameTimer").Stop();     // the level name banner would cover the HUD
                g.FieldScreen.SetPlayerPosition(new Vector2(x, y));
            });
            // Two frames let the new map and position take effect before a test reads state.
            host.Frames(2);
        }

        /// <summary>Lets the game run until a condition holds (at most some frames); returns the frames it took.</summary>
        int Wait(int frames, Func<bool> until)
        {
            // The condition is checked before each one-frame Step. A return of 0 means it already
            // held, and a return equal to frames means it never did, so tests assert a result
            // below the limit.
            return host.Run(g =>
            {
                for (int i = 0; i < frames; i++)
                {
                    if (until())
                        return i;
                    Step(g, 1);
                }
                return frames;
            });
        }

        /// <summary>Runs one frame and returns the picture drawn (400x225).</summary>
        Color[] Frame()
        {
            host.Frames(1);
            return host.Draw();
        }

        /// <summary>The colour drawn at a world position (the camera of the last frame applied).</summary>
        Color At(Color[] frame, float x, float y)
        {
            Vector2 camera = host.Run(g => g.FieldScreen.Camera);
            // Screen pixel is the world position minus the camera, row-major in a 400-wide frame.
            // World (184,240) with camera (100,150) reads index 90*400+84. The position must be
            // inside the view.
            return frame[(int)(y - camera.Y) * 400 + (int)(x - camera.X)];
        }

        /// <summary>The message of the dialog window showing, or null.</summary>
        string Dialog()
        {
            return host.Run(g => FindDialog(Get<List<Event>>(g.FieldScreen, "eventQueue")));
        }

        bool DialogShowing()
        {
            // Reads the queue without host.Run because it is used as a Wait condition, which
            // already runs inside host.Run.
            return FindDialog(Get<List<Event>>(Field, "eventQueue")) != null;
        }

        /// <summary>
        /// Searches depth first through each event and its private runningEvents list, returning
        /// the first match in queue order. A ShowDialog counts only while Running, so one that has
        /// finished but is still queued is skipped.
        /// </summary>
        static string FindDialog(List<Event> events)
        {
            foreach (Event e in events)
            {
                if (e is ShowDialog && e.Running)
                    return ((ShowDialog)e).Message;
                string message = FindDialog(Get<List<Event>>(e, "runningEvents"));
                if (message != null)
                    return message;
            }
            return null;
        }

        /// <summary>Confirms dialog windows as a player reads them, until none is showing.</summary>
        void CloseDialogs()
        {
            // Up to 30 Enter presses, with 10 frames after each so the next dialog of a chain can
            // open; afterwards none may be showing.
            for (int i = 0; i < 30 && Dialog() != null; i++)
            {
                host.Press(Keys.Enter);
                host.Frames(10);
            }
            Assert.Null(Dialog());
        }

        bool EventsDone()
        {
            // An empty eventQueue means every queued event, map loads and fades included, has
            // finished.
            return Get<List<Event>>(Field, "eventQueue").Count == 0;
        }

        NPC Npc(int instanceID)
        {
            // Null when no NPC has that instance ID, which the UnLoadNPC check relies on.
            return host.Run(g => g.FieldScreen.GetNPCByInstanceID(instanceID));
        }
        #endregion

        #region Maps and walking
        [Fact]
        public void ThePlayerIsDrawnOnTheSpriteLayerAndHidesBehindItsTiles()
        {
            // PRISON1's layer 3 (the sprite layer) has tiles at columns 10-12, rows 12-13; the player walks up behind them.
            Start("Prison1", 172, 216);
            Color[] frame = Frame();
            // Reference colours: a sprite-layer tile, the floor beside it and a pixel of the
            // player. They must differ so the later equalities show which of them is in front.
            Color tile = At(frame, 164, 196), floor = At(frame, 150, 196), player = At(frame, 184, 240);
            Assert.NotEqual(floor, tile);
            Assert.NotEqual(tile, player);
            Assert.Equal(player, At(frame, 184, 220));      // feet below the tiles' bottom: the player is in front

            // Fourteen frames of Up bring the player's Y to 186-190, between the two tile rows, so
            // one row is drawn in front and the other behind.
            host.Hold(14, Keys.Up);
            Assert.InRange(host.Run(g => Player.Position.Y), 186, 190);
            frame = Frame();
            Assert.Equal(tile, At(frame, 184, 214));        // row 13 still lower than the feet: it hides the player
            Assert.Equal(player, At(frame, 184, 200));      // row 12 is higher: the player is drawn over it
            Assert.Equal(player, At(frame, 184, 190));      // over the ground layer
        }

        [Fact]
        public void WallsAndAnEnabledFenceStopThePlayer()
        {
            Start("Prison1", 48, 96);                       // cell A
            host.Hold(30, Keys.Left);
            Assert.InRange(host.Run(g => Player.Position.X), 10, 12);   // the wall column 0 (WALKABLE=0)
            host.Hold(30, Keys.Up);
            Assert.InRange(host.Run(g => Player.Position.Y), 42, 44);   // the wall row 3

            host.Run(g => g.FieldScreen.SetPlayerPosition(new Vector2(240, 222)));  // corridor, under the guard
            host.Hold(40, Keys.Right);
            Assert.InRange(host.Run(g => Player.Position.X), 262, 264); // fence 1 at x 288
            // Disabling the fence removes its collision, so the same walk now passes x 300.
            host.Run(g => g.FieldScreen.Fences[0].Enabled = false);
            host.Hold(40, Keys.Right);
            Assert.True(host.Run(g => Player.Position.X) > 300);
        }

        [Fact]
        public void TheCameraFollowsThePlayerAndStopsAtTheMapEdges()
        {
            Start("World1", 400, 250);
            host.Hold(30, Keys.Right);
            Vector2 position = host.Run(g => Player.Position), camera = host.Run(g => g.FieldScreen.Camera);
            Assert.True(position.X > 450);
            // The player's centre, its position plus (12,16), is placed at (200,112) of the view
            // and the result rounded. A player at (460,250) gives camera (272,154).
            Assert.Equal(new Vector2((float)Math.Round(position.X + 12 - 200), (float)Math.Round(position.Y + 16 - 112)), camera);

            host.Run(g => g.FieldScreen.SetPlayerPosition(new Vector2(700, 560)));
            host.Hold(30, Keys.Right);
            host.Hold(30, Keys.Down);
            // Near the bottom-right the camera stops at map size minus view size, here (400,431),
            // while the player keeps walking past the point where the camera stopped.
            Assert.Equal(new Vector2(800 - 400, 656 - 225), host.Run(g => g.FieldScreen.Camera));
            Assert.True(host.Run(g => Player.Position.X) > 750);

            host.Run(g => g.FieldScreen.SetPlayerPosition(new Vector2(20, 70)));
            // Near the top-left the camera is clamped at zero, and SetPlayerPosition moves it at
            // once, with no frame in between.
            Assert.Equal(Vector2.Zero, host.Run(g => g.FieldScreen.Camera));
        }

        [Fact]
        public void TheMinimapFillsInWhereThePlayerWalksAndMToggles()
        {
            Start("Prison1", 48, 200);                      // corridor, west end
            // Turns a map tile into a screen pixel. Minimap tiles are 3 pixels, the minimap camera
            // is in those pixels, and the minimap starts at screen (314,20). Tile (14,13) with
            // camera (0,0) reads row 33, column 328.
            Func<Color[], int, int, Color> cell = (frame, x, y) =>
            {
                Vector2 camera = host.Run(g => Get<Vector2>(g.FieldScreen.InGameMap, "cameraPosition"));
                return frame[(int)(20 + (y * 3 - camera.Y) / 3) * 400 + (int)(314 + (x * 3 - camera.X) / 3)];
            };
            // One byte per tile, row-major with 30 tiles per row, so 13*30+3 is column 3 of row
            // 13. The live array is kept, so the read after walking sees the change.
            byte[] visits = host.Run(g => GaltaVikGame.GameLog.MapStates["PRISON1"].VisitData);
            Assert.True(visits[13 * 30 + 3] > 0);
            Assert.Equal(0, visits[13 * 30 + 14]);
            Color unvisited = cell(Frame(), 14, 13);

            host.Hold(60, Keys.Right);
            Assert.True(visits[13 * 30 + 14] > 0);
            Color[] shown = Frame();
            Color visited = cell(shown, 14, 13);
            // A visited cell is drawn brighter than an unvisited one, compared by the sum of its
            // colour channels.
            Assert.True(visited.R + visited.G + visited.B > unvisited.R + unvisited.G + unvisited.B);

            // M hides the map from the HUD so that pixel changes, and a second M brings back
            // exactly the visited colour.
            host.Press(Keys.M);
            Assert.False(host.Run(g => Player.ShowMapInHUD));
            Assert.NotEqual(visited, cell(Frame(), 14, 13));
            host.Press(Keys.M);
            Assert.True(host.Run(g => Player.ShowMapInHUD));
            Assert.Equal(visited, cell(Frame(), 14, 13));
        }

        [Fact]
        public void WalkingIntoAWarpLoadsTheOtherMapAtItsStartPointWithTheLevelName()
        {
            // Walking down from here enters a warp; Wait lets its events run until SEWER1 is
            // current and the queue is empty.
            Start("Prison1", 360, 300);
            host.Hold(25, Keys.Down);
            Assert.True(Wait(120, () => GaltaVikGame.GameLog.MapName == "SEWER1" && EventsDone()) < 120);
            Assert.Equal(new Vector2(48, 112), host.Run(g => Player.Position));
            Assert.Equal("Sewer", host.Run(g => GaltaVikGame.GameLog.LevelName));
            // Unlike in Start, the level name banner is left running after this load.
            Timer banner = host.Run(g => Get<Timer>(g.FieldScreen, "showLevelNameTimer"));
            Assert.True(banner.Running);
            Assert.InRange(Wait(150, () => !banner.Running), 60, 130);  // two seconds from the load
        }

        [Fact]
        public void IceMakesThePlayerSlideAndADamageFloorHurts()
        {
            Start("Sewer1", 240, 200);                      // plain floor: stops as the key is let go
            host.Hold(20, Keys.Right);
            float x = host.Run(g => Player.Position.X);
            host.Frames(10);
            Assert.Equal(x, host.Run(g => Player.Position.X));

            host.Run(g => g.FieldScreen.SetPlayerPosition(new Vector2(240, 100)));   // ice (Friction)
            int hp = host.Run(g => Player.HP);
            host.Hold(20, Keys.Right);
            x = host.Run(g => Player.Position.X);
            host.Frames(10);
            // On ice the player slides more than 3 pixels in the ten frames after the key is let
            // go, and the ice itself does no damage.
            Assert.True(host.Run(g => Player.Position.X) > x + 3);
            Assert.Equal(hp, host.Run(g => Player.HP));

            host.Run(g => g.FieldScreen.SetPlayerPosition(new Vector2(240, 310)));   // Damage=5 floor
            host.Frames(2);
            // Two frames on the damage floor are enough to lose HP.
            Assert.True(host.Run(g => Player.HP) < hp);
        }

        [Fact]
        public void TheMapLibraryAnswersTheGameAtEdgesAndOffTheMap()
        {
            Start("World1", 300, 250);
            host.Run(g =>
            {
                Map map = g.FieldScreen.Map;
                Assert.False(map.Walkable(28, 6));          // a tile on the hidden collision layer over grass
                Assert.True(map.Walkable(28, 8));
                Assert.False(map.Walkable(27, 6));          // WALKABLE=0
                // One tile past each edge in each direction, and none of them is walkable.
                Assert.False(map.Walkable(-1, 25) || map.Walkable(50, 25) || map.Walkable(25, -1) || map.Walkable(25, 41));
                // Layer 0 is the hidden collision layer from the first check: a tile layer that is
                // not drawn.
                Assert.True(map.Layers[0] is TileLayer && !map.Layers[0].Visible);
                Assert.False(map.AttackDisabled);
            });
            host.Run(g => g.FieldScreen.LoadMap("Sewer1", 1));
            host.Run(g =>
            {
                Map map = g.FieldScreen.Map;
                // The pixel is turned into a tile: (241,113) lies in tile (15,7), whose Friction
                // is 1. A tile without the property, or a point off the map, gives string.Empty
                // rather than null.
                Assert.Equal("1", map.WorldPositionPropertyValue(new Vector2(15 * 16 + 1, 7 * 16 + 1), "Friction"));
                Assert.Same(string.Empty, map.WorldPositionPropertyValue(new Vector2(15 * 16, 13 * 16), "Friction"));
                Assert.Same(string.Empty, map.WorldPositionPropertyValue(new Vector2(-5, -5), "Friction"));
                Assert.Same(string.Empty, map.WorldPositionPropertyValue(new Vector2(40 * 16 + 1, 20), "Friction"));
                // WorldPositionDamage gives the tile's Damage as a number, and 0 where there is
                // none, even far off the map.
                Assert.Equal(5, map.WorldPositionDamage(new Vector2(15 * 16, 21 * 16)));
                Assert.Equal(0, map.WorldPositionDamage(new Vector2(15 * 16, 13 * 16)) + map.WorldPositionDamage(new Vector2(-1, 9000)));
            });
            // PRISON1 is loaded twice so the checks below can show that a repeated load adds no
            // second sprite-layer handler.
            host.Run(g => g.FieldScreen.LoadMap("Prison1", 1));
            host.Run(g => g.FieldScreen.LoadMap("Prison1", 1));
            host.Run(g =>
            {
                Map map = g.FieldScreen.Map;
                Assert.True(map.IsMiniMapLink(12, 10));
                // IsMiniMapLink takes tile coordinates and is false on an ordinary tile and one
                // column off either side.
                Assert.False(map.IsMiniMapLink(1, 4) || map.IsMiniMapLink(-1, 10) || map.IsMiniMapLink(30, 10));
                Assert.Equal("Prison", map.Properties["LevelName"].RawValue);
                Assert.Null(map.Properties["SpriteLayer"]);
                Assert.Equal(3, map.SpriteLayer);
                // a map loaded again is the same object, drawing the sprites once
                Assert.Same(map, g.Content.Load<Map>("PRISON1"));
                // The handlers are read from the private OnDrawSpriteLayer delegate field; a
                // single entry means the second load did not subscribe again.
                Assert.Single(((Delegate)typeof(Map).GetField("OnDrawSpriteLayer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(map)).GetInvocationList());
            });
            host.Run(g => g.FieldScreen.LoadMap("Town1Entrance", 1));
            Assert.True(host.Run(g => g.FieldScreen.Map.AttackDisabled && !g.FieldScreen.InGameMapEnabled));
        }
        #endregion

        #region NPCs
        [Fact]
        public void NpcsMoveAsTheirTypeSaysAndBlockThePlayer()
        {
            Start("Town1Entrance", 32, 216);
            NPC shopkeeper = Npc(6), villager = Npc(2), dancer = Npc(3), child = Npc(4), chicken = Npc(5);
            Vector2 shop = shopkeeper.Position, walk = villager.Position, dance = dancer.Position, hen = chicken.Position;
            host.Run(g =>
            {
                child.Position = child.CirclePoint + new Vector2(40, 0);  // on its circle round the fountain, at angle 0
                // circleAngle is private; setting it to 0 matches the position just placed, so the
                // circle walk starts from a known point.
                typeof(NPC).GetField("circleAngle", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(child, 0f);
            });
            HashSet<AvatarDirection> facings = new HashSet<AvatarDirection>();
            host.Run(g =>
            {
                // Sixty one-frame steps in one Run call, recording the dancer's facing after each;
                // it stays put but faces at least three ways.
                for (int i = 0; i < 60; i++)
                {
                    Step(g, 1);
                    facings.Add(dancer.Direction);
                }
            });
            Assert.Equal(shop, shopkeeper.Position);
            Assert.Equal(dance, dancer.Position);
            Assert.True(facings.Count >= 3);
            Assert.InRange(Vector2.Distance(child.Position, child.CirclePoint), 39, 41);      // one radian round at 40 px/s
            // One radian on a 40 px circle is a chord of 2*40*sin(0.5), about 38 px, from the
            // starting point.
            Assert.InRange(Vector2.Distance(child.Position, child.CirclePoint + new Vector2(40, 0)), 35, 42);
            Assert.Equal(hen, chicken.Position);             // the player is far away
            Assert.True(Wait(200, () => villager.Position != walk) < 200);   // after a pause of at most 3 s

            // With the player 30 px away the chicken moves off, and after 20 frames it is more
            // than 45 px from the player.
            host.Run(g => g.FieldScreen.SetPlayerPosition(hen - new Vector2(30, 0)));
            host.Frames(20);
            Assert.True(Vector2.Distance(chicken.Position, Player.Position) > 45);

            host.Run(g => g.FieldScreen.SetPlayerPosition(shop - new Vector2(32, 0)));
            host.Hold(20, Keys.Right);
            // The shopkeeper blocks the player: walking right stops 24 to 28 px short of its
            // position.
            Assert.InRange(host.Run(g => Player.Position.X), shop.X - 28, shop.X - 24);
        }

        [Fact]
        public void AttackFacingAnNpcRunsItsEvent()
        {
            Start("Prison1", 264, 192);                     // left of the guard, behind the fence
            // Facing left, away from the guard, Attack opens no dialog; 30 frames later, facing
            // right toward the guard starts its dialog.
            host.Press(Keys.Left, Keys.Enter);
            Assert.Null(Dialog());
            host.Frames(30);
            host.Press(Keys.Right, Keys.Enter);
            Assert.Equal("Guard: Halt! How did you get out of your cell?", Dialog());
        }

        [Fact]
        public void LoadNpcMoveJumpFlickerAndUnloadActOnTheNpc()
        {
            Start("Town1Entrance", 32, 216);
            int count = host.Run(g => g.FieldScreen.NPCs.Count);
            host.RunEvent("<LoadNPC NPCID=\"2\" InstanceID=\"100\" Position=\"19,25.5\" MovementType=\"Stand\" Direction=\"Down\"/>");
            NPC elder = Npc(100);
            // Position is given in tiles: (19,25.5) times 16 is (304,408).
            Assert.Equal(new Vector2(304, 408), elder.Position);
            Assert.Equal(NPCMovementType.Stand, elder.MovementType);
            Assert.Equal(AvatarDirection.Down, elder.Direction);
            // The loaded NPC is a separate object from the template kept in GaltaVikGame.NPCS.
            Assert.NotSame(GaltaVikGame.NPCS[2], elder);

            host.RunEvent("<JumpNPC InstanceID=\"100\"/>");
            Assert.True(elder.Jumping);
            // The jump event stays queued until the jump ends, 35 to 50 frames later.
            Assert.InRange(Wait(60, () => EventsDone()), 35, 50);
            Assert.False(elder.Jumping);

            host.RunEvent("<MoveNPC InstanceID=\"100\" Speed=\"1\" WaypointID=\"1\" Direction=\"Left\"/>");
            Assert.True(Wait(90, () => EventsDone()) < 90);
            Assert.True(Vector2.Distance(new Vector2(336, 448), elder.Position) < 1);

            host.RunEvent("<NPCFlicker InstanceID=\"100\"/>");
            // Moves the player next to the NPC so the camera keeps it inside the frame for At.
            host.Run(g => g.FieldScreen.SetPlayerPosition(new Vector2(260, 430)));
            HashSet<Color> seen = new HashSet<Color>();
            for (int i = 0; i < 8; i++)
                seen.Add(At(Frame(), elder.Position.X + 12, elder.Position.Y + 12));
            Assert.Equal(2, seen.Count);                    // drawn on every other flicker only
            host.RunEvent("<UnLoadNPC InstanceID=\"100\"/>");
            Assert.Null(Npc(100));
            // Unloading removes the NPC from the list, bringing the count back to the map's own.
            Assert.Equal(count, host.Run(g => g.FieldScreen.NPCs.Count));
        }
        #endregion

        [Fact]
        public void AttackNextToAClosedDoorWithAnEventRunsItOnce()
        {
            Start("Prison1", 72, 128);                      // cell A, just above the cell door (door 1)
            host.Run(g =>
            {
                // Builds a second cell door the way a map object is read: a 48x16 collision box
                // and EventID 9001.
                PropertyCollection properties = new PropertyCollection();
                foreach (string[] p in new[] { new[] { "ID", "9" }, new[] { "ContentName", "Maps/CellDoor" }, new[] { "CollisionBox", "0,0,48,16" }, new[] { "EventID", "9001" } })
                    properties.Add(p[0], p[1]);
                Door door = new Door(new MapObject("DOOR", new Rectangle(64, 160, 48, 16), properties), g.FieldScreen);
                door.Initialize();
                door.LoadContent();
                g.FieldScreen.Doors[door.ID] = door;        // a second door, as FieldScreen.LoadMap adds one
                // Event 9001 takes one gold, so a single run turns 10 into 9, while a second run
                // would leave 8.
                GaltaVikGame.Events[9001] = XElement.Parse("<Event ID=\"9001\"><Events><TakeGP Quantity=\"1\"/></Events></Event>");
                Player.Gold = 10;
            });
            host.Press(Keys.Enter);
            // The temporary event is removed at once so it cannot reach later tests.
            host.Run(g => GaltaVikGame.Events.Remove(9001));
            Assert.Equal(9, host.Run(g => Player.Gold));
        }

        #region Chests, flags and the journal
        /// <summary>Stands under a chest, faces up and presses Attack; returns the message shown.</summary>
        string OpenChest(int chestID)
        {
            Vector2 chest = host.Run(g => g.FieldScreen.TreasureChests.First(c => c.ID == chestID).Position);
            // The chest position plus (-4,4) puts the player just below the chest. Up then Enter
            // faces it and attacks, and five frames let a dialog open; with no dialog the result
            // is null.
            host.Run(g => g.FieldScreen.SetPlayerPosition(chest + new Vector2(-4, 4)));
            host.Press(Keys.Up, Keys.Enter);
            host.Frames(5);
            return Dialog();
        }

        bool Opened(int chestID)
        {
            return host.Run(g => g.FieldScreen.TreasureChests.First(c => c.ID == chestID).Opened);
        }

        [Fact]
        public void ChestsOpenOnceFacingUpAndStayOpenAfterLeavingTheMap()
        {
            Start("Prison1", 48, 96);
            int gold = host.Run(g => Player.Gold), herbs = host.Run(g => Player.GetItemQuantity(400));

            Vector2 chest5 = host.Run(g => g.FieldScreen.TreasureChests.First(c => c.ID == 5).Position);
            host.Run(g => g.FieldScreen.SetPlayerPosition(chest5 + new Vector2(-4, 4)));
            host.Press(Keys.Down, Keys.Enter);                   // facing down: the player swings instead
            Assert.Null(Dialog());
            // Waits for the swing to end before moving to the next chest.
            Wait(60, () => !Player.IsAttacking);

            Assert.Equal("Obtained 50 Gold.", OpenChest(2));
            Assert.Equal(gold + 50, host.Run(g => Player.Gold));
            CloseDialogs();
            Assert.Equal("Empty.", OpenChest(3));
            CloseDialogs();
            Assert.Equal("Obtained 2x Herb.", OpenChest(4));
            Assert.Equal(herbs + 2, host.Run(g => Player.GetItemQuantity(400)));
            CloseDialogs();
            Wait(60, () => !Player.IsAttacking);
            Assert.Null(OpenChest(4));                      // once only: now Attack swings
            Assert.Equal(herbs + 2, host.Run(g => Player.GetItemQuantity(400)));
            Wait(60, () => !Player.IsAttacking);

            // Chest 5 is locked: without item 502 it only shows a message and stays closed, and
            // with one it opens.
            Assert.Equal("You need a key to open this chest", OpenChest(5));
            Assert.False(Opened(5));
            CloseDialogs();
            host.Run(g => Player.AddItemQuantity(502, 1));
            Assert.Equal("Obtained 2x " + GaltaVikGame.ItemList[401].Name + ".", OpenChest(5));
            CloseDialogs();

            Assert.Equal(0, host.Run(g => Player.GetItemQuantity(500)));
            OpenChest(1);                                     // its event gives the Charge Gauntlet
            Assert.Equal(1, host.Run(g => Player.GetItemQuantity(500)));

            // Sewer1 has its own chest 1, which is closed.
            host.Run(g => { g.ReturnToFieldScreen(); g.FieldScreen.ClearEventQueue(); g.FieldScreen.LoadMap("Sewer1", 1); });
            Assert.False(Opened(1));
            // Back in Prison1 all five chests are still open, because the prison's map state in
            // the GameLog kept them.
            host.Run(g => { g.FieldScreen.ClearEventQueue(); g.FieldScreen.LoadMap("Prison1", 2); g.FieldScreen.ClearEventQueue(); });
            Assert.True(new[] { 1, 2, 3, 4, 5 }.All(Opened));
            Assert.Null(OpenChest(4));
        }

        [Fact]
        public void FlagsBranchEventsJournalEntriesShowAndBothAreSavedWithTheMapStates()
        {
            Start("Prison1", 48, 96);
            // CheckFlag runs its True or False branch by the flag's state; the same XML runs
            // before and after flag 49 is set.
            string check = "<CheckFlag FlagID=\"49\"><True><Events><ShowDialog Message=\"yes\"/></Events></True>" +
                "<False><Events><ShowDialog Message=\"no\"/></Events></False></CheckFlag>";
            host.RunEvent(check);
            Wait(10, DialogShowing);
            Assert.Equal("no", Dialog());
            CloseDialogs();
            host.RunEvent("<SetFlag FlagID=\"49\" Value=\"true\"/>" + check);
            Wait(10, DialogShowing);
            Assert.Equal("yes", Dialog());
            CloseDialogs();
            Assert.True(host.Run(g => GaltaVikGame.GameLog.GetFlagState(49)));

            // With UpdateOnly, a missing entry is not created, so entry 2 stays null. The 60
            // frames that follow give the entry created next an acquired time above zero.
            host.RunEvent("<SetJournalEntryState ID=\"2\" State=\"Complete\" UpdateOnly=\"true\"/>");
            Assert.Null(host.Run(g => GaltaVikGame.GameLog.GetJournalEntry(2)));
            host.Frames(60);
            host.RunEvent("<SetJournalEntryState ID=\"2\" State=\"Active\"/>");
            JournalEntryState entry = host.Run(g => GaltaVikGame.GameLog.GetJournalEntry(2));
            Assert.False(entry.Complete);
            Assert.True(entry.Acquired > TimeSpan.Zero);

            host.Press(Keys.Escape);
            object use = GaltaVikGame.TopScreen;
            // Moves across the use menu's sections until Journal is selected, at most seven
            // presses.
            for (int i = 0; i < 7 && Get<object>(use, "selectedMenu").ToString() != "Journal"; i++)
                host.Press(Keys.Right);
            host.Press(Keys.Enter);
            // journalEntryLines is a private list whose items have a Line property. Non-empty
            // lines are joined with spaces because the message may be wrapped over several lines.
            List<string> lines = host.Run(g => ((IEnumerable)Get<object>(use, "journalEntryLines")).Cast<object>()
                .Select(l => (string)l.GetType().GetProperty("Line").GetValue(l)).ToList());
            Assert.Contains(GaltaVikGame.JournalEntries[2].Message, string.Join(" ", lines.Where(l => l != "")));
            host.Press(Keys.Escape, Keys.Escape);
            Assert.Same(Field, GaltaVikGame.TopScreen);

            OpenChest(2);
            CloseDialogs();
            host.Run(g => GaltaVikGame.GameLog.SetFlagState(1, true));   // the prison's wake-up scene was seen
            // SaveGame takes a file name inside DataFolder, where the delete below finds it.
            host.Run(g => g.SaveGame("worldTest.dat"));
            // A new game clears flag 49, so finding it set after loading shows it came from the
            // file.
            host.Run(g => { g.NewGame(); g.ReturnToFieldScreen(); g.FieldScreen.ClearEventQueue(); });
            Assert.False(host.Run(g => GaltaVikGame.GameLog.GetFlagState(49)));
            host.Run(g => g.LoadGame("worldTest.dat"));
            Assert.True(Wait(200, EventsDone) < 200);        // the map loads and fades in
            Assert.Equal("PRISON1", host.Run(g => GaltaVikGame.GameLog.MapName));
            host.Run(g =>
            {
                File.Delete(Path.Combine(GaltaVikGame.DataFolder, "worldTest.dat"));
                Assert.True(GaltaVikGame.GameLog.GetFlagState(49));
                JournalEntryState loaded = GaltaVikGame.GameLog.GetJournalEntry(2);
                // Acquired comes back exactly. Chest 2, opened in this game, stays open, while
                // chest 4, never opened here, stays closed.
                Assert.Equal(entry.Acquired, loaded.Acquired);
                Assert.False(loaded.Complete);
                Assert.True(g.FieldScreen.TreasureChests.First(c => c.ID == 2).Opened);
                Assert.False(g.FieldScreen.TreasureChests.First(c => c.ID == 4).Opened);
            });
        }
        #endregion
    }
}
