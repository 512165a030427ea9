/*
 * Plays the game end to end through a shared GameHost, asserting on maps, flags, items, music,
 * camera and dialog text, much of it read from private fields by name. Most scenes start with
 * Enter, which begins a new game, drops its queued events, sets world flags and then calls Go to
 * load a map with its spawned enemies disabled. Place then moves the player on the tile grid. Run
 * holds keys over a number of frames, and PressUntil alternates key presses with short runs until
 * a condition holds. Message searches the field screen's event queue, including nested running
 * events, for the text of the open dialog or prompt. The first fact instead checks every reference
 * in the data tables, the events and each map reachable from PRISON1 or the warp screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using GaltaVik.Events;
using GaltaVik.Intro;
using GaltaVik.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static GaltaVik.Tests.GameHost;

namespace GaltaVik.Tests
{
    /// <summary>
    /// The world's maps, warps and events, played from the title or from a map's start point.
    /// Long scenes run through the game's own Update (keys included) without waiting for the clock.
    /// </summary>
    [Collection("Game")]
    public class EventTests
    {
        /// <summary>
        /// One host instance runs every step; xUnit runs facts in the same collection one after
        /// another, so game state left by one fact is still there when the next starts.
        /// </summary>
        readonly GameHost host;
        public EventTests(GameHost host) { this.host = host; }

        /// <summary>
        /// Shorthand for the field screen's player, used inside host lambdas.
        /// </summary>
        static Player Player(GaltaVikGame g) { return g.FieldScreen.Player; }

        /// <summary>Runs frames of the game with keys held; stops early once done is true.</summary>
        bool Run(int frames, Func<GaltaVikGame, bool> done = null, params Keys[] keys)
        {
            // The keys are held only while Step runs and are released before returning, so a held
            // key never carries into a later host call. The result is whether done was reached
            // within the frame budget.
            return host.Run(g =>
            {
                SetKeys(keys);
                bool reached = Step(g, frames, done);
                SetKeys();
                return reached;
            });
        }

        /// <summary>Presses a key every few frames (dialog pages, cut-scene pages) until done.</summary>
        void PressUntil(Keys key, Func<GaltaVikGame, bool> done, int times = 40)
        {
            // done is checked before each press, so nothing is pressed once it already holds. With
            // the default of 40 this is at most 40 presses with up to 20 frames after each, 800
            // frames in all.
            for (int i = 0; i < times && !host.Run(done); i++)
            {
                host.Press(key);
                Run(20, done);
            }
            // Reaching the loop limit without meeting done fails the calling fact here.
            Assert.True(host.Run(done));
        }

        /// <summary>The message of the open dialog or prompt, if any.</summary>
        static string Message(GaltaVikGame g)
        {
            // find starts as null so that the lambda assigned to it can call itself recursively.
            Func<Event, string> find = null;
            find = e =>
            {
                // Only an event that is running counts, so a dialog that has already closed is
                // skipped. A dialog is checked before a prompt.
                if (e is ShowDialog && e.Running) return ((ShowDialog)e).Message;
                if (e is Prompt && e.Running) return ((Prompt)e).Message;
                // Otherwise the search goes depth-first into the event's private runningEvents
                // list and returns the first message found there.
                return Get<List<Event>>(e, "runningEvents").Select(find).FirstOrDefault(m => m != null);
            };
            // ToList takes a copy of the queue before walking it. The result is null when no
            // dialog or prompt is open anywhere in the queue.
            return Get<List<Event>>(g.FieldScreen, "eventQueue").ToList().Select(find).FirstOrDefault(m => m != null);
        }

        /// <summary>
        /// Reads the field screen's private currentMusic name rather than the playing sound.
        /// </summary>
        static string Music(GaltaVikGame g) { return Get<string>(g.FieldScreen, "currentMusic"); }

        /// <summary>A new game put straight on a map's start point, with some world flags already set.</summary>
        void Enter(string map, int startPoint, params int[] flags)
        {
            // NewGame puts the intro on top (the Esc fact asserts this), so ReturnToFieldScreen
            // and ClearEventQueue bring back the field screen and discard any queued events. The
            // flags are set before Go loads the map.
            host.Run(g =>
            {
                g.NewGame();
                g.ReturnToFieldScreen();
                g.FieldScreen.ClearEventQueue();
                foreach (int flag in flags)
                    GaltaVikGame.GameLog.SetFlagState(flag, true);
            });
            Go(map, startPoint);
        }

        /// <summary>Loads a map as a warp does, the map's own enemies held off (they move at random).</summary>
        void Go(string map, int startPoint)
        {
            host.Run(g =>
            {
                // Spawned enemies are disabled after LoadMap, since loading creates them. Enemies
                // loaded later by events are not touched.
                g.FieldScreen.LoadMap(map, startPoint);
                foreach (EnemySpawnPoint spawnPoint in Get<List<EnemySpawnPoint>>(g.FieldScreen, "enemySpawnPoints"))
                    spawnPoint.Enemy.Enabled = false;
            });
            // Five frames pass with no keys held, letting the map load settle before the fact
            // acts.
            Run(5);
        }

        /// <summary>Puts the player at a tile position, facing a direction.</summary>
        void Place(float x, float y, AvatarDirection direction)
        {
            host.Run(g =>
            {
                // Tile coordinates become pixels at 16 per tile, so (29.5, 20) is (472, 320).
                g.FieldScreen.SetPlayerPosition(new Vector2(x * 16, y * 16));
                Player(g).Direction = direction;
            });
        }

        [Fact]
        public void EveryMapEventAndTableNamesOnlyThingsThatExist()
        {
            // found collects one line per bad reference, so a failure lists all of them together
            // instead of stopping at the first.
            List<string> errors = host.Run(g =>
            {
                List<string> found = new List<string>();
                // Each entry is an upper-cased map name with a start point. Entries are added as
                // MapName attributes are found and as warp locations are read.
                Queue<KeyValuePair<string, int>> maps = new Queue<KeyValuePair<string, int>>();
                maps.Enqueue(new KeyValuePair<string, int>("PRISON1", 1));
                // check looks at every attribute of one element. where labels the element's source
                // in the report.
                Action<string, XElement> check = (where, node) =>
                {
                    foreach (XAttribute a in node.Attributes())
                    {
                        string name = a.Name.LocalName, value = a.Value;
                        // key has the form Element.Attribute, for example Item.ID, so the same
                        // attribute name can be judged differently under different elements.
                        string key = node.Name.LocalName + "." + name;
                        int id;
                        // TryParse leaves id at 0 for text that is not a number. The branches that
                        // accept id <= 0 therefore also accept any text that is not a number, and
                        // the branches without that allowance then test key 0.
                        int.TryParse(value, out id);
                        try
                        {
                            bool ok = true;
                            // The branches are tried in order and the first match wins. Since &&
                            // binds tighter than ||, an Item.ID inside a Shop whose Type is Spell
                            // is checked against SpellList before the general Item.ID branch is
                            // reached. A MapName is not looked up directly: it is queued for the
                            // crawl, and int.Parse throws if its element has no StartPointID,
                            // which the catch then reports. Content loads that throw are reported
                            // with the exception message.
                            if (name == "MusicName")
                                g.Content.Load<SoundEffect>(value);
                            else if (name == "ContentName")
                                g.Content.Load<Texture2D>(value);
                            else if (name == "SFXName")
                                ok = GaltaVikGame.SoundEffectManager.GetInstance(value) != null;
                            else if (name == "SongName")
                                ok = new[] { "MinorBossMusic", "MajorBossMusic", "BossDialogMusic" }.Contains(value);
                            else if (name == "MapName")
                                maps.Enqueue(new KeyValuePair<string, int>(value.ToUpper(), int.Parse(node.Attribute("StartPointID").Value)));
                            else if (name == "SoundEffect" || name == "SoundEffectName")
                                ok = GaltaVikGame.SoundEffectManager.GetInstance(value) != null;
                            else if (key == "Item.ID" && node.Parent.Name == "Shop" && node.Parent.Attribute("Type").Value == "Spell" || name == "SpellID" || key == "Spell.ID")
                                ok = id <= 0 || GaltaVikGame.SpellList.ContainsKey(id);
                            else if (name.EndsWith("ItemID") || name == "WeaponID" || key == "Item.ID")
                                ok = id <= 0 || GaltaVikGame.ItemList.ContainsKey(id);
                            else if (name.EndsWith("EventID"))
                                ok = id <= 0 || GaltaVikGame.Events.ContainsKey(id);
                            else if (name == "NPCID")
                                ok = GaltaVikGame.NPCS.ContainsKey(id);
                            else if (name == "ShopID")
                                ok = GaltaVikGame.Shops.ContainsKey(id);
                            else if (key == "LoadEnemy.EnemyID" || name == "TypeID")
                                ok = GaltaVikGame.EnemyTypes.ContainsKey(id);
                            else if (key == "SetJournalEntryState.ID")
                                ok = GaltaVikGame.JournalEntries.ContainsKey(id);
                            else if (name == "BossID")
                                ok = id >= 1 && id <= 20;
                            else if (name == "ScreenSetNumber")
                                ok = id >= 2 && id <= 4;
                            // An attribute matched by no branch keeps ok true, so only the
                            // recognised names can ever fail.
                            if (!ok)
                                found.Add(where + ": " + key + "=" + value);
                        }
                        catch (Exception e)
                        {
                            found.Add(where + ": " + key + "=" + value + ": " + e.Message);
                        }
                    }
                };

                // Descendants leaves out the root element of each table, so only the entries and
                // their children are checked.
                foreach (string table in new[] { "Items", "EnemyTypes", "NPCs", "Shops", "LevelUps", "Spells" })
                    using (System.IO.Stream stream = TitleContainer.OpenStream("Content/Data/" + table + ".xml"))
                        foreach (XElement node in XDocument.Load(stream).Root.Descendants())
                            check(table, node);

                // Each enemy type is built, initialised and content-loaded, so a bad sprite or
                // setting shows up as that type's exception.
                foreach (EnemyType type in GaltaVikGame.EnemyTypes.Values)
                    try
                    {
                        Enemy enemy = new Enemy(g.FieldScreen, type);
                        enemy.Initialize();
                        enemy.LoadContent();
                    }
                    catch (Exception e)
                    {
                        found.Add("enemy type " + type.ID + ": " + e.Message);
                    }

                // Each event is built and loaded the same way as at run time. Its XML, root
                // element included, is then scanned by check as well.
                foreach (KeyValuePair<int, XElement> pair in GaltaVikGame.Events)
                {
                    try
                    {
                        Event built = new Event(g.FieldScreen);
                        built.LoadXML(pair.Value);
                        built.Initialize();
                        built.LoadContent();
                    }
                    catch (Exception e)
                    {
                        found.Add("event " + pair.Key + ": " + e.Message);
                    }
                    foreach (XElement node in pair.Value.DescendantsAndSelf())
                        check("event " + pair.Key, node);
                }

                // Entries have the form "NAME startPoint", so the same map reached at different
                // start points is loaded once for each.
                HashSet<string> loaded = new HashSet<string>();
                // A breadth-first walk: checking a map's objects queues more maps through their
                // MapName attributes, so the loop keeps running until no new destination turns up.
                Action crawl = () =>
                {
                    while (maps.Count > 0)
                    {
                        KeyValuePair<string, int> map = maps.Dequeue();
                        if (!loaded.Add(map.Key + " " + map.Value))
                            continue;
                        try
                        {
                            // A load that throws is recorded, and that map's contents are skipped.
                            g.FieldScreen.LoadMap(map.Key, map.Value);
                        }
                        catch (Exception e)
                        {
                            found.Add("map " + map.Key + " start point " + map.Value + ": " + e.Message);
                            continue;
                        }
                        finally
                        {
                            // finally also runs when the catch continues. Every load attempt
                            // therefore ends with the field screen on top and no queued map events
                            // left to run into the next load.
                            g.ReturnToFieldScreen();
                            g.FieldScreen.ClearEventQueue();
                        }
                        // A map's properties and objects are checked only for the first start
                        // point loaded. Loading PRISON1 at start point 2 after start point 1 only
                        // confirms that start point 2 loads.
                        if (loaded.Any(l => l.StartsWith(map.Key + " ") && l != map.Key + " " + map.Value))
                            continue;
                        // The map's EventID and MusicName properties, where set, are wrapped in a
                        // made-up Map element so the same check can judge them.
                        check("map " + map.Key, new XElement("Map", new[] { "EventID", "MusicName" }
                            .Where(n => g.FieldScreen.Map.Properties[n] != null).Select(n => new XAttribute(n, g.FieldScreen.Map.Properties[n].RawValue))));
                        // Each map object becomes an element named by its type, carrying only the
                        // listed properties it has. Its MapName can queue new maps during this
                        // crawl.
                        foreach (TiledLib.MapObject obj in g.FieldScreen.Map.GetAllObjects())
                            check("map " + map.Key + " " + obj.Type, new XElement(obj.Type, new[] { "MapName", "StartPointID", "EventID", "ItemID", "KeyItemID", "ContentName", "MusicName" }
                                .Where(n => obj.Properties[n] != null).Select(n => new XAttribute(n, obj.Properties[n].RawValue))));
                    }
                };
                crawl();
                // The warp screen's location list is read by reflection from the top screen. This
                // reaches destinations that no MapName link leads to, and the second crawl then
                // covers them.
                g.ShowWarpScreen(g.FieldScreen.Player);
                foreach (object location in Get<System.Collections.IList>(GaltaVikGame.TopScreen, "warpLocations"))
                    maps.Enqueue(new KeyValuePair<string, int>(((string)location.GetType().GetProperty("MapName").GetValue(location)).ToUpper(),
                        (int)location.GetType().GetProperty("StartPointID").GetValue(location)));
                g.ReturnToFieldScreen();
                crawl();
                // Going back to the title leaves a known screen for whichever fact runs next.
                g.ReturnToTitleScreen();
                return found;
            });
            Assert.Empty(errors);
        }

        [Fact]
        public void NewGameShowsTheArrestThenWakesInThePrisonWithHudAndMusic()
        {
            // The title menu's selection is moved by key presses to item 0 instead of being set
            // directly, so menu input is exercised too.
            host.Run(g => g.ReturnToTitleScreen());
            TitleScreen title = (TitleScreen)host.Run(g => GaltaVikGame.TopScreen);
            // Convert.ToInt32 turns the private selectedMenuItem into a number whether it holds an
            // enum or an int.
            while (host.Run(g => Convert.ToInt32(Get<object>(title, "selectedMenuItem"))) != 0)
                host.Press(Keys.Up);
            host.Press(Keys.Enter);
            // Choosing item 0 should reach IntroScreenMaster2 within 90 frames.
            Assert.True(Run(90, g => GaltaVikGame.TopScreen is IntroScreenMaster2));
            host.Frames(5);
            // Up to 60 presses page through the arrest pictures until the field screen is back on
            // top.
            PressUntil(Keys.Enter, g => GaltaVikGame.TopScreen == g.FieldScreen, 60);

            Assert.Equal("PRISON1", host.Run(g => GaltaVikGame.GameLog.MapName));
            Assert.Equal("Prison", host.Run(g => GaltaVikGame.GameLog.LevelName));
            // Both the level name timer and the HUD are expected right after the prison loads.
            Assert.True(host.Run(g => Get<Timer>(g.FieldScreen, "showLevelNameTimer").Running && g.FieldScreen.ShowHUD));
            Assert.Equal("PrisonTheme", host.Run(Music));
            Assert.Equal(SoundState.Playing, host.Run(g => Get<SoundEffectInstance>(typeof(GaltaVikGame), "bgMusic").State));
            host.Frames(30);

            // The wake-up dialog opens within 300 frames without input. The HUD is expected to be
            // hidden while it runs.
            Assert.True(Run(300, g => Message(g) != null));
            Assert.StartsWith("Ugh", host.Run(Message));
            Assert.False(host.Run(g => g.FieldScreen.ShowHUD));
            host.Frames(5);
            // Paging the dialog ends on TipScreen1, and flag 1 is already set by then.
            PressUntil(Keys.Enter, g => GaltaVikGame.TopScreen is TipScreen1, 30);
            Assert.True(host.Run(g => GaltaVikGame.GameLog.GetFlagState(1)));
            // Closing the tip lets the scene finish. The checks that follow cover the player's
            // starting state: full HP, and item 400 selected with a quantity of 3.
            host.Press(Keys.Enter);
            Assert.True(Run(60, Idle));
            host.Run(g =>
            {
                Assert.True(g.FieldScreen.ShowHUD);
                Assert.Equal(1f, g.FieldScreen.Opacity);
                Assert.False(g.FieldScreen.CameraLocked);
                Assert.Equal(Player(g).MaxHP, Player(g).HP);
                Assert.Equal(400, Player(g).ItemID);
                Assert.Equal(3, Player(g).GetItemQuantity(400));
            });
            host.Frames(5);
        }

        [Fact]
        public void EscSkipsTheArrestPicturesTheWakeUpSceneAndTheAmbush()
        {
            // NewGame runs after ReturnToFieldScreen, so the intro is the top screen when Esc is
            // pressed.
            host.Run(g => { g.ReturnToFieldScreen(); g.NewGame(); });
            Assert.IsType<IntroScreenMaster2>(host.Run(g => GaltaVikGame.TopScreen));
            host.Press(Keys.Escape);
            Assert.True(Run(60, g => GaltaVikGame.TopScreen == g.FieldScreen && GaltaVikGame.GameLog.MapName == "PRISON1"));
            Assert.True(Run(300, g => Message(g) != null));
            host.Frames(5);
            // Esc during the wake-up dialog jumps straight to the tip screen. The checks below
            // confirm that skipping still left the scene's end state: flag 1 set, journal entry 1
            // not complete, full opacity, HUD shown, camera unlocked and sprite 1 not flickering.
            host.Press(Keys.Escape);
            Assert.True(Run(60, g => GaltaVikGame.TopScreen is TipScreen1));
            host.Run(g =>
            {
                Assert.True(GaltaVikGame.GameLog.GetFlagState(1));
                Assert.False(GaltaVikGame.GameLog.GetJournalEntry(1).Complete);
                Assert.Equal(1f, g.FieldScreen.Opacity);
                Assert.True(g.FieldScreen.ShowHUD);
                Assert.False(g.FieldScreen.CameraLocked);
                Assert.False(g.FieldScreen.GetSpriteAnimation(1).Flicker);
            });
            host.Press(Keys.Enter);
            Assert.True(Run(60, Idle));

            Go("WORLD1", 1);
            // Walking right from tile (29.5, 20) on WORLD1 sets off the ambush, which the ambush
            // fact plays in full.
            Place(29.5f, 20, AvatarDirection.Right);
            Assert.True(Run(600, g => Message(g) != null, Keys.Right));
            host.Press(Keys.Escape);
            Assert.True(Run(300, Idle));
            host.Run(g =>
            {
                Assert.Equal(2, Player(g).WeaponID);
                Assert.Equal("WorldTheme", Music(g));
                Assert.Equal(1f, g.FieldScreen.VolumeModifier);
                Assert.False(g.FieldScreen.CameraLocked || g.FieldScreen.ShakeScreen);
                // A missing enemy 60 counts as not enabled, because of ?? false.
                Assert.False(g.FieldScreen.GetEnemyByEnemyID(60)?.Enabled ?? false);
            });
        }

        [Fact]
        public void WarpsJoinPrisonSewerGrasslandsAndTown()
        {
            // Each tuple is: source map, source start point, tile x, tile y, key to hold,
            // destination map, destination start point and level name. The eighth item sits in
            // Rest.Item1, because Tuple.Create nests any eighth value.
            var warps = new[]
            {
                Tuple.Create("PRISON1", 2, 23f, 17f, Keys.Down, "SEWER1", 1, "Sewer"),
                Tuple.Create("SEWER1", 1, 1f, 4.5f, Keys.Up, "PRISON1", 2, "Prison"),
                Tuple.Create("SEWER1", 2, 35f, 13f, Keys.Right, "WORLD1", 1, "Grasslands"),
                Tuple.Create("WORLD1", 1, 2f, 19.5f, Keys.Left, "SEWER1", 2, "Sewer"),
                Tuple.Create("WORLD1", 2, 46f, 19.5f, Keys.Right, "TOWN1ENTRANCE", 1, "Drekia"),
                Tuple.Create("TOWN1ENTRANCE", 1, 2f, 13.5f, Keys.Left, "WORLD1", 2, "Grasslands"),
            };
            foreach (var warp in warps)
            {
                // The same six flags are set before every warp, so each warp is tried in the same
                // world state.
                Enter(warp.Item1, warp.Item2, 1, 4, 5, 8, 9, 10);
                Place(warp.Item3, warp.Item4, AvatarDirection.Down);
                // The assertion message names the warp, so a failure shows which link broke.
                Assert.True(Run(300, g => GaltaVikGame.GameLog.MapName == warp.Item6, warp.Item5), warp.Item1 + " to " + warp.Item6);
                Assert.True(Run(120, Idle));
                host.Run(g =>
                {
                    // The player must land exactly on the destination start point, and the music
                    // must equal the map's own MusicName property.
                    Assert.Equal(g.FieldScreen.GetStartPointPosition(warp.Item7), Player(g).Position);
                    Assert.Equal(warp.Rest.Item1, GaltaVikGame.GameLog.LevelName);
                    Assert.Equal(g.FieldScreen.Map.Properties["MusicName"].RawValue, Music(g));
                    Assert.True(g.FieldScreen.Opacity >= 1);
                });
            }
        }

        [Fact]
        public void JumpBootsCrossTheSewerAndPondJumpZonesToTheDashBootsThatRunFaster()
        {
            Enter("SEWER1", 1, 1, 4, 9);
            // Walking right from tile 6 with no boots stops short of tile 9. That stopping point,
            // bank, is reused later as the jump spot.
            Place(6, 9, AvatarDirection.Right);
            Run(60, null, Keys.Right);
            float bank = host.Run(g => Player(g).Position.X);
            Assert.True(bank < 9 * 16);
            // Space does nothing before the boots are picked up.
            host.Press(Keys.Space);
            Assert.False(host.Run(g => Player(g).Jumping));

            Place(5.75f, 4.5f, AvatarDirection.Up);
            host.Press(Keys.Enter);
            Assert.True(Run(60, g => Message(g) == "Obtained the Jump Boots!"));
            PressUntil(Keys.Enter, Idle);
            Assert.Equal(1, host.Run(g => Player(g).GetItemQuantity(503)));
            // Picking up item 503 leaves a popup tip whose text is read from private fields.
            Assert.StartsWith("Press the \"Space\" key", host.Run(g => Get<string>(Get<PopupText>(g.FieldScreen, "popupTip"), "tipText")));

            int hp = host.Run(g => Player(g).HP);
            // Space is pressed on a single frame together with Right, and Right alone is then held
            // until the jump ends.
            Place(3, 9, AvatarDirection.Right);
            Run(1, null, Keys.Right, Keys.Space);
            Assert.True(Run(60, g => !Player(g).Jumping, Keys.Right));
            // A jump from tile 3 is expected to end with the player back within 2 px of tile 3 and
            // exactly 1 HP lower.
            Assert.InRange(host.Run(g => Player(g).Position.X), 3 * 16, 3 * 16 + 2);
            Assert.Equal(hp - 1, host.Run(g => Player(g).HP));

            // A jump from bank, divided back into tiles, is expected to clear the gap and land at
            // tile 11 or beyond.
            Place(bank / 16, 9, AvatarDirection.Right);
            Run(1, null, Keys.Right, Keys.Space);
            Assert.True(Run(60, g => !Player(g).Jumping, Keys.Right));
            Assert.True(host.Run(g => Player(g).Position.X) >= 11 * 16);

            Go("WORLD1", 1);
            // run waits 20 frames, places the player at tile (3, 19.5), holds the keys for 30
            // frames and returns the distance covered in pixels.
            Func<Keys[], float> run = keys =>
            {
                Run(20);
                Place(3, 19.5f, AvatarDirection.Right);
                Run(30, null, keys);
                return host.Run(g => Player(g).Position.X) - 3 * 16;
            };
            float walk = run(new[] { Keys.Right });
            // Without the dash boots, holding LeftAlt must give exactly the walking distance.
            Assert.Equal(walk, run(new[] { Keys.Right, Keys.LeftAlt }));

            Place(8.5f, 26.5f, AvatarDirection.Down);
            Run(1, null, Keys.Down, Keys.Space);
            Assert.True(Run(60, g => !Player(g).Jumping, Keys.Down));
            // A jump down from tile y 26.5 must land at or below tile 30, which is 480 px.
            Assert.True(host.Run(g => Player(g).Position.Y) >= 30 * 16);
            Place(10.5f, 32.25f, AvatarDirection.Up);
            host.Press(Keys.Enter);
            Assert.True(Run(60, g => Message(g) == "Obtained the Dash Boots!"));
            PressUntil(Keys.Enter, Idle);
            Assert.StartsWith("Hold the \"LeftAlt\" key", host.Run(g => Get<string>(Get<PopupText>(g.FieldScreen, "popupTip"), "tipText")));
            Place(8.5f, 31, AvatarDirection.Up);
            Run(1, null, Keys.Up, Keys.Space);
            Assert.True(Run(60, g => !Player(g).Jumping, Keys.Up));
            // A jump up from tile y 31 must reach 28 * 16 - 32 = 416 px or higher.
            Assert.True(host.Run(g => Player(g).Position.Y) <= 28 * 16 - 32);
            // With the dash boots, a walk of, for example, 60 px must become 84 to 96 px.
            Assert.InRange(run(new[] { Keys.Right, Keys.LeftAlt }), walk * 1.4f, walk * 1.6f);
        }

        [Fact]
        public void TheLeverNeedsTheCellKeyThenOpensTheCellDoorAndStaysOn()
        {
            Enter("PRISON1", 1, 1);
            Place(4.25f, 8, AvatarDirection.Down);
            // Before the lever is used, walking down from (4.25, 8) is stopped above tile 9.
            Run(40, null, Keys.Down);
            Assert.True(host.Run(g => Player(g).Position.Y) < 9 * 16);

            Place(7.5f, 4.5f, AvatarDirection.Up);
            host.Press(Keys.Enter);
            Assert.True(Run(30, g => Message(g) == "You need a key to open this door"));
            PressUntil(Keys.Enter, Idle);
            // A lever used without item 501 leaves switch 0 off and door 1 shut.
            Assert.False(host.Run(g => g.FieldScreen.Switches[0].On || g.FieldScreen.Doors[1].Open));

            // Item 501 is added directly, and pressing Enter at the same spot then opens the door.
            host.Run(g => Player(g).AddItemQuantity(501, 1));
            host.Press(Keys.Enter);
            Assert.True(Run(60, g => Message(g) == "The key turns in the lock and the cell door swings open."));
            Assert.True(host.Run(g => g.FieldScreen.Switches[0].On && g.FieldScreen.Doors[1].Open));
            PressUntil(Keys.Enter, Idle);
            host.Press(Keys.Enter);
            // A second use shows no message within 30 frames, and the switch stays on.
            Assert.False(Run(30, g => Message(g) != null));
            Assert.True(host.Run(g => g.FieldScreen.Switches[0].On));

            // The map is reloaded under a lower-case name. The switch and door keep their state,
            // and the player can now walk down past tile 10.
            host.Run(g => g.FieldScreen.LoadMap("Prison1", 1));
            Run(5);
            Assert.True(host.Run(g => g.FieldScreen.Switches[0].On && g.FieldScreen.Doors[1].Open));
            Place(4.25f, 8, AvatarDirection.Down);
            Run(40, null, Keys.Down);
            Assert.True(host.Run(g => Player(g).Position.Y) > 10 * 16);
        }

        [Fact]
        public void ExaminedBrickAndBribedGuardBranchOnTheChoiceFlagAndGold()
        {
            Enter("PRISON1", 1, 1);
            Place(1.5f, 4, AvatarDirection.Up);
            host.Press(Keys.Enter);
            Assert.True(Run(30, g => Message(g) == "One of the bricks is loose. Pull it out?"));
            Run(30);
            // Down and then Enter picks the prompt's second choice. That path must give neither
            // item 501 nor flag 3.
            host.Press(Keys.Down, Keys.Enter);
            Assert.True(Run(60, Idle));
            Assert.False(host.Run(g => Player(g).GetItemQuantity(501) > 0 || GaltaVikGame.GameLog.GetFlagState(3)));

            Run(30);
            // Enter alone takes the default choice, which pages through to the rusty key message
            // and sets flag 3.
            host.Press(Keys.Enter);
            Assert.True(Run(30, g => Message(g) != null));
            PressUntil(Keys.Enter, g => Message(g) != null && Message(g).StartsWith("A rusty key"));
            PressUntil(Keys.Enter, Idle);
            Assert.True(host.Run(g => Player(g).GetItemQuantity(501) == 1 && GaltaVikGame.GameLog.GetFlagState(3)));
            Run(30);
            host.Press(Keys.Enter);
            // A third look at the brick gives the message for the already-emptied wall.
            Assert.True(Run(30, g => Message(g) == "Just an empty hole in the wall."));
            PressUntil(Keys.Enter, Idle);

            // talk pages until the guard's question about 30 gold, then keeps the first message
            // after it and waits for the events to finish.
            Func<string> talk = () =>
            {
                Place(16.5f, 12, AvatarDirection.Right);
                host.Press(Keys.Enter);
                PressUntil(Keys.Enter, g => Message(g) != null && Message(g).Contains("30 gold would"));
                string reply = null;
                // reply ?? keeps the first reply captured, so later pages do not overwrite it.
                PressUntil(Keys.Enter, g => (reply = reply ?? (Message(g) != null && !Message(g).Contains("30 gold would") ? Message(g) : null)) != null && Idle(g));
                return reply;
            };
            Assert.Equal("Guard: You don't have 30 gold. Back to your cell!", talk());
            // A refused bribe leaves fence 0 enabled.
            Assert.True(host.Run(g => g.FieldScreen.Fences[0].Enabled));
            host.Run(g => Player(g).Gold = 35);
            Assert.Equal("Guard: Pleasure doing business. Off you go.", talk());
            host.Run(g =>
            {
                // Starting from 35 gold, 5 left shows that exactly 30 was taken. NPC instance 1
                // must end within 2 px of waypoint 1.
                Assert.Equal(5, Player(g).Gold);
                Assert.False(g.FieldScreen.Fences[0].Enabled);
                Assert.True(GaltaVikGame.GameLog.GetFlagState(2));
                Assert.InRange(Vector2.Distance(g.FieldScreen.Waypoints[1].Bounds.Location.ToVector2(), g.FieldScreen.GetNPCByInstanceID(1).Position), 0, 2);
            });
        }

        [Fact]
        public void SteppingOnTheSewerTriggerShakesAndFlashesOnce()
        {
            // The fact starts at SEWER1 start point 2 with flags 1 and 9 set. Walking right from
            // (11.5, 12) reaches the trigger.
            Enter("SEWER1", 2, 1, 9);
            Place(11.5f, 12, AvatarDirection.Right);
            Assert.True(Run(60, g => g.FieldScreen.ShakeScreen, Keys.Right));
            // At the moment of shaking, the screen effect is already active and flag 4 is already
            // set.
            Assert.True(host.Run(g => g.FieldScreen.CurrentEffect != null && GaltaVikGame.GameLog.GetFlagState(4)));
            host.Frames(10);
            // Up to 900 frames are allowed for the message, and by then both the shake and the
            // effect have ended.
            Assert.True(Run(900, g => Message(g) != null));
            Assert.Equal("The whole sewer shook! Something terrible is happening up there.", host.Run(Message));
            Assert.False(host.Run(g => g.FieldScreen.ShakeScreen || g.FieldScreen.CurrentEffect != null));
            PressUntil(Keys.Enter, Idle);

            // Stepping back left and then right over the same ground must not start the scene
            // again, and the player must pass tile 14.
            Run(30, null, Keys.Left);
            Assert.False(Run(60, g => Message(g) != null || g.FieldScreen.ShakeScreen, Keys.Right));
            Assert.True(host.Run(g => Player(g).Position.X) > 14 * 16);
        }

        [Fact]
        public void TheAmbushLocksAndMovesTheCameraChangesMusicAndMovesThePlayer()
        {
            // Flag 5 is left out of the set flags, so the ambush can run. It is then expected to
            // be set at the end.
            Enter("WORLD1", 1, 1, 4, 8, 9, 10);
            Place(29.5f, 20, AvatarDirection.Right);
            // The camera locks as soon as the player walks in, before any dialog opens.
            Assert.True(Run(60, g => g.FieldScreen.CameraLocked, Keys.Right));
            Assert.True(Run(600, g => Message(g) != null));
            host.Run(g =>
            {
                Assert.StartsWith("Soldier:", Message(g));
                Assert.Equal("AmbushTheme", Music(g));
                // The locked camera must sit within 2 px of tile (23, 11), which is (368, 176).
                // The player must be at waypoint 2 and enemy 60 must be active.
                Assert.InRange(Vector2.Distance(new Vector2(23 * 16, 11 * 16), g.FieldScreen.Camera), 0, 2);
                Assert.InRange(Vector2.Distance(g.FieldScreen.Waypoints[2].Bounds.Location.ToVector2(), Player(g).Position), 0, 2);
                Assert.NotNull(g.FieldScreen.ActiveEnemies.FirstOrDefault(e => e.ID == 60));
            });
            host.Frames(5);
            PressUntil(Keys.Enter, g => Message(g) != null && Message(g).StartsWith("A bolt"), 60);
            PressUntil(Keys.Enter, Idle, 60);
            host.Run(g =>
            {
                Assert.Equal(2, Player(g).WeaponID);
                Assert.Equal("WorldTheme", Music(g));
                Assert.False(g.FieldScreen.CameraLocked);
                // Once unlocked, the camera must be back at the position the field screen computes
                // for it.
                Assert.Equal(g.FieldScreen.GetCameraPosition(), g.FieldScreen.Camera);
                Assert.True(GaltaVikGame.GameLog.GetFlagState(5));
                Assert.False(g.FieldScreen.GetEnemyByEnemyID(60)?.Enabled ?? false);
            });
        }

        [Fact]
        public void TheShrineFadesToWhiteFlashesAnimatesAndTeachesWarpOnce()
        {
            // Flag 5 is set here, which keeps the ambush from starting near the shrine.
            Enter("WORLD1", 1, 1, 4, 5, 8, 9, 10);
            Place(28, 8.5f, AvatarDirection.Up);
            host.Press(Keys.Enter);
            Assert.True(Run(30, g => Message(g) == "A crystal glows with a strange light. Touch it?"));
            Run(30);
            host.Press(Keys.Enter);
            // The first Enter opens the prompt, and the second takes its default choice. A drop in
            // opacity shows that the fade has begun.
            Assert.True(Run(60, g => g.FieldScreen.Opacity < 1));
            host.Run(g =>
            {
                Assert.Equal(Color.White, g.FieldScreen.FadeColor);
                Assert.False(g.FieldScreen.EnemiesEnabled);
                Assert.NotNull(g.FieldScreen.CurrentEffect);
                // The fade is white, enemies are paused and sprite 1 runs a 200-length animation.
                Assert.Equal(200, g.FieldScreen.GetSpriteAnimation(1).AnimLength);
            });
            host.Frames(5);
            Assert.True(Run(300, g => Message(g) != null));
            PressUntil(Keys.Enter, g => Message(g) != null && Message(g).StartsWith("Learned Warp!"));
            PressUntil(Keys.Enter, Idle);
            host.Run(g =>
            {
                // Afterwards spell 603 is learned and every effect is undone: black fade colour,
                // full opacity, no effect, enemies back on and sprite 1's end frame at 0.
                Assert.True(Player(g).HasSpell(603));
                Assert.Equal(Color.Black, g.FieldScreen.FadeColor);
                Assert.Equal(1f, g.FieldScreen.Opacity);
                Assert.Null(g.FieldScreen.CurrentEffect);
                Assert.True(g.FieldScreen.EnemiesEnabled);
                Assert.Equal(0, g.FieldScreen.GetSpriteAnimation(1).EndFrame);
            });
            Run(30);
            host.Press(Keys.Enter);
            // A second touch only gives the short message, so the lesson happens once.
            Assert.True(Run(30, g => Message(g) == "The crystal hums quietly."));
        }

        [Fact]
        public void DrekiaWelcomesOnceAndTheEldersVisionHidesThePlayerForCutScene3()
        {
            // Flag 8 is left out of the set flags. Holding Right from the start point brings up
            // popup text 1.
            Enter("TOWN1ENTRANCE", 1, 1, 4, 5, 9, 10);
            Assert.True(Run(120, g => g.FieldScreen.GetPopupText(1) != null, Keys.Right));
            Assert.Equal("Welcome to Drekia", host.Run(g => Get<string>(g.FieldScreen.GetPopupText(1), "tipText")));
            host.Frames(5);
            Assert.True(Run(400, Idle));
            host.Run(g =>
            {
                Assert.Null(g.FieldScreen.GetPopupText(1));
                // The welcome completes journal entry 3 but not entry 5.
                Assert.True(GaltaVikGame.GameLog.GetJournalEntry(3).Complete);
                Assert.False(GaltaVikGame.GameLog.GetJournalEntry(5).Complete);
            });
            Run(10, null, Keys.Left);
            // Walking back over the same ground shows no popup again and does not warp.
            Assert.False(Run(60, g => g.FieldScreen.GetPopupText(1) != null, Keys.Right));
            Assert.Equal("TOWN1ENTRANCE", host.Run(g => GaltaVikGame.GameLog.MapName));

            Place(19, 26, AvatarDirection.Down);
            host.Press(Keys.Enter);
            Assert.True(Run(30, g => Message(g) == "You knock on the door..."));
            // Knocking pages into IntroScreenMaster3. During it the player is hidden, the map is
            // invisible, the volume is scaled to 0.4 and NPC 100 has been loaded.
            PressUntil(Keys.Enter, g => GaltaVikGame.TopScreen is IntroScreenMaster3, 60);
            host.Run(g =>
            {
                Assert.False(Player(g).Visible);
                Assert.Equal(0f, g.FieldScreen.MapOpacity);
                Assert.Equal(0.4f, g.FieldScreen.VolumeModifier);
                Assert.NotNull(g.FieldScreen.GetNPCByInstanceID(100));
            });
            host.Frames(5);
            PressUntil(Keys.Enter, g => GaltaVikGame.TopScreen == g.FieldScreen, 60);
            PressUntil(Keys.Enter, g => Message(g) != null && Message(g).StartsWith("Elder: Touch"));
            // Once the elder's line starts, visibility, map opacity and volume are all back to
            // normal.
            Assert.True(host.Run(g => Player(g).Visible && g.FieldScreen.MapOpacity == 1 && g.FieldScreen.VolumeModifier == 1));
            PressUntil(Keys.Enter, Idle);
            // After the scene NPC 100 is removed and flag 7 is set.
            Assert.True(host.Run(g => g.FieldScreen.GetNPCByInstanceID(100) == null && GaltaVikGame.GameLog.GetFlagState(7)));
        }

        [Fact]
        public void TheStatueEndsTheGameWithCutScene4TheCreditsAndTheTitle()
        {
            Enter("TOWN1ENTRANCE", 1, 1, 4, 5, 8, 9, 10);
            Place(33.5f, 20.5f, AvatarDirection.Down);
            host.Press(Keys.Enter);
            Assert.True(Run(30, g => Message(g) != null && Message(g).StartsWith("An ancient statue")));
            Run(30);
            // Down and then Enter declines the statue's prompt, which must end with no cut-scene.
            host.Press(Keys.Down, Keys.Enter);
            Assert.True(Run(60, Idle));
            Run(30);
            host.Press(Keys.Enter);
            // The second attempt takes the default choice, and the field screen is fully faded out
            // when IntroScreenMaster4 takes over.
            PressUntil(Keys.Enter, g => GaltaVikGame.TopScreen is IntroScreenMaster4);
            Assert.Equal(0f, host.Run(g => g.FieldScreen.Opacity));
            host.Frames(5);
            // The private currentScreenIndex is read from the top screen, and pressing continues
            // until it reaches 2.
            PressUntil(Keys.Enter, g => Get<int>(GaltaVikGame.TopScreen, "currentScreenIndex") == 2, 60);
            host.Frames(5);
            // 3200 frames pass without any check. After that, one Enter must return to the title
            // screen.
            Run(3200);
            host.Frames(5);
            host.Press(Keys.Enter);
            Assert.IsType<TitleScreen>(host.Run(g => GaltaVikGame.TopScreen));
        }

        [Fact]
        public void FlagGoldAndItemChecksPassOverCommentsAmongTheirBranches()
        {
            Enter("PRISON1", 1, 1);
            host.Run(g => Player(g).Gold = 30);
            // Comments are placed before each condition's branch. Flag 1 is set, so True runs.
            // Gold of exactly 30 meets Quantity 30, so True runs. Item 501 is not held, so False
            // runs. All three flags being set shows that no comment hid its branch.
            host.RunEvent("<CheckFlag FlagID=\"1\"><!-- once --><True><!-- note --><Events><SetFlag FlagID=\"90\" Value=\"true\"/></Events></True></CheckFlag>" +
                "<HasGP Quantity=\"30\"><!-- price --><True><Events><SetFlag FlagID=\"91\" Value=\"true\"/></Events></True></HasGP>" +
                "<HasItem ItemID=\"501\"><!-- key --><False><Events><SetFlag FlagID=\"92\" Value=\"true\"/></Events></False></HasItem>");
            Assert.True(Run(30, Idle));
            Assert.True(host.Run(g => GaltaVikGame.GameLog.GetFlagState(90) && GaltaVikGame.GameLog.GetFlagState(91) && GaltaVikGame.GameLog.GetFlagState(92)));
        }

        [Fact]
        public void AnInstantEnemyMoveByAnOffsetPutsTheEnemyThere()
        {
            Enter("WORLD1", 1, 1, 4, 5, 8, 9, 10);
            // Position is given in tiles and the offset in pixels. The enemy starts at x = 320 and
            // should end near 368, with 4 px of slack either way.
            host.RunEvent("<LoadEnemy EnemyID=\"1\" InstanceID=\"900\" Position=\"20,20\" Direction=\"Left\"/><MoveEnemy EnemyID=\"900\" Speed=\"0\" CurrentPositionOffset=\"48,0\"/>");
            Assert.InRange(host.Run(g => g.FieldScreen.GetEnemyByEnemyID(900).Position.X), 20 * 16 + 44, 20 * 16 + 52);
        }

        [Fact]
        public void ALoadMapWithFadeInOffShowsTheMapOnceFadedOut()
        {
            Enter("PRISON1", 1, 1);
            // The reload uses FadeInSpeed 0. The map must still end fully shown after the
            // fade-out.
            host.RunEvent("<LoadMap MapName=\"Prison1\" StartPointID=\"2\" FadeInSpeed=\"0\" FadeOutSpeed=\"100\"/>");
            Assert.True(Run(20, Idle));
            Assert.Equal(1f, host.Run(g => g.FieldScreen.Opacity));
        }

        [Fact]
        public void AnAsynchronousBackgroundChangeLetsTheNextStepStart()
        {
            Enter("PRISON1", 1, 1);
            // The SetFlag after the asynchronous change must already have run while the background
            // velocity is still below its target of 1.
            host.RunEvent("<ChangeBackground Velocity=\"1,0\" TransitionSpeed=\"1000\" Asynchronous=\"true\"/><SetFlag FlagID=\"93\" Value=\"true\"/>");
            Assert.True(host.Run(g => GaltaVikGame.GameLog.GetFlagState(93) && g.FieldScreen.BackgroundVelocity.X < 1));
            Assert.True(Run(90, Idle));
        }

        [Fact]
        public void SteppingOnASavePointPlaysItsSound()
        {
            Enter("PRISON1", 1, 1);
            // playing reads the private instance list kept for the SavePoint sound and is true
            // while any instance of it is playing.
            Func<GaltaVikGame, bool> playing = g => Get<List<SoundEffectInstance>>(
                Get<Dictionary<string, SoundEffectInstanceManager>>(GaltaVikGame.SoundEffectManager, "soundEffects")["SavePoint"], "instances")
                .Any(i => i.State == SoundState.Playing);
            Place(21, 7, AvatarDirection.Up);
            // Standing still for 10 frames plays nothing. Walking up onto the point starts the
            // sound and sets TouchingSavePoint.
            Assert.False(Run(10, playing));
            Assert.True(Run(60, playing, Keys.Up));
            Assert.True(host.Run(g => Player(g).TouchingSavePoint));
        }
    }
}
