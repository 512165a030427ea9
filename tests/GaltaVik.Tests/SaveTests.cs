/*
 * Exercises saving and loading through the game's own menus. Each test drives the running game
 * through GameHost by pressing keys and reads private screen fields by reflection. It then checks
 * the files in the data folder and the state restored into GaltaVikGame. Saves live in
 * savedGame0.dat to savedGame2.dat, and the constructor deletes all three so every test starts
 * with empty slots. Slot and Continue move a menu selection by pressing Up or Down until the
 * screen's selected index matches, with at most three or four presses so a selection that never
 * moves cannot loop forever.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GaltaVik.Menu;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static GaltaVik.Tests.GameHost;

namespace GaltaVik.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which these need because they all drive
    /// the same static game state and the same save files.
    /// </summary>
    [Collection("Game")]
    public class SaveTests
    {
        readonly GameHost host;

        public SaveTests(GameHost host)
        {
            this.host = host;
            // Clearing the slots here means no test depends on what an earlier test in the
            // collection left behind; EmptySlotsShowNewGameAndCannotBeLoaded relies on it, since
            // it never writes a slot.
            DeleteSaves();
        }

        static void DeleteSaves()
        {
            // Slots 0 to 2 are the three the menus cycle through, matching the three entries of
            // GaltaVikGame.SavedGames checked in the empty-slot test.
            for (int slot = 0; slot < 3; slot++)
                if (Saved(slot))
                    File.Delete(Path.Combine(GaltaVikGame.DataFolder, "savedGame" + slot + ".dat"));
        }

        static bool Saved(int slot) { return File.Exists(Path.Combine(GaltaVikGame.DataFolder, "savedGame" + slot + ".dat")); }

        /// <summary>In the use menu's Save or Load part (option 4 or 3), picks a slot with Down/Up.</summary>
        void Slot(UseScreen use, int slot)
        {
            // selectedSaveGame is read again before every press, so the loop stops as soon as the
            // slot is reached; from 0 to 2 it presses Down twice, and three presses in each
            // direction reach any slot from any start.
            for (int i = 0; i < 3 && Get<int>(use, "selectedSaveGame") < slot; i++)
                host.Press(Keys.Down);
            for (int i = 0; i < 3 && Get<int>(use, "selectedSaveGame") > slot; i++)
                host.Press(Keys.Up);
        }

        /// <summary>From the title, Continue: the load screen with its slot chosen.</summary>
        LoadGameScreen Continue(int slot)
        {
            // Returning to the title first lets the helper start from whatever screen the earlier
            // steps left on top.
            host.Run(g => g.ReturnToTitleScreen());
            TitleScreen title = Assert.IsType<TitleScreen>(GaltaVikGame.TopScreen);
            // selectedMenuItem is an enum read by reflection and compared by its name; up to four
            // Down presses are tried.
            for (int i = 0; i < 4 && Get<object>(title, "selectedMenuItem").ToString() != "Continue"; i++)
                host.Press(Keys.Down);
            host.Press(Keys.Enter);
            LoadGameScreen load = Assert.IsType<LoadGameScreen>(GaltaVikGame.TopScreen);
            for (int i = 0; i < 3 && Get<int>(load, "selectedSaveGame") > slot; i++)
                host.Press(Keys.Up);
            for (int i = 0; i < 3 && Get<int>(load, "selectedSaveGame") < slot; i++)
                host.Press(Keys.Down);
            return load;
        }

        [Fact]
        public void SaveAtASavePointThenContinueFromTheTitleBringsTheGameBack()
        {
            Player player = Field.Play(host, "PRISON1", 1, 1);
            // One of each kind of state a save should carry is changed here: gold, items, weapon,
            // spell, ailment, a flag, two journal entries, and the prison map's chest, switch and
            // fence. This lets the asserts after loading tell restored values from a fresh game's.
            host.Run(g =>
            {
                player.Gold = 77;
                player.AddItemQuantity(2, 1);
                player.WeaponID = 2;
                player.AddItemQuantity(401, 2);
                player.GiveSpell(601);
                player.ApplyAilment(AilmentType.Poison);
                GaltaVikGame.GameLog.SetFlagState(3, true);
                GaltaVikGame.GameLog.SetJournalEntryState(1, false);
                GaltaVikGame.GameLog.SetJournalEntryState(2, true);
                MapState prison = GaltaVikGame.GameLog.MapStates["PRISON1"];
                prison.ChestStates[2] = true;
                prison.SwitchStates[1] = true;
                prison.FenceStates[1] = false;
            });
            // Standing on the first save point and facing down is what allows saving on PRISON1;
            // the next test shows the same menu keys refused without it. Five frames let the field
            // notice the save point.
            Field.Stand(host, host.Run(g => g.FieldScreen.SavePoints[0].WorldSpaceCollisionBox), AvatarDirection.Down);
            host.Frames(5);
            // Cloned so that the comparison after loading is against the visit bytes as they were
            // when saved, not an array the game may go on writing to.
            byte[] visited = host.Run(g => (byte[])GaltaVikGame.GameLog.MapStates["PRISON1"].VisitData.Clone());
            Microsoft.Xna.Framework.Vector2 position = player.Position;
            // Option 4 of the use menu is Save; Down moves into its slot list before Slot picks
            // slot 0.
            UseScreen use = Field.UseMenu(host, 4);
            host.Press(Keys.Down);
            Slot(use, 0);
            host.Press(Keys.Enter);
            Assert.Equal("Save complete!", Assert.IsType<MessageBoxScreen>(GaltaVikGame.TopScreen).Message);
            host.Press(Keys.Enter);
            // The .dat file is read as XML, with Player and GameLog elements carrying their values
            // as attributes.
            XElement saved = XDocument.Load(Path.Combine(GaltaVikGame.DataFolder, "savedGame0.dat")).Root;
            Assert.Equal("77", saved.Element("Player").Attribute("Gold").Value);
            Assert.Equal("PRISON1", saved.Element("GameLog").Attribute("MapName").Value);

            LoadGameScreen load = Continue(0);
            // The load screen's slot summary shows the level name, the player level and the play
            // time as hh:mm:ss, which here must still be under a minute.
            Assert.Equal("Prison", GaltaVikGame.SavedGames[0].GameLog.LevelName);
            Assert.Equal(1, GaltaVikGame.SavedGames[0].Player.Level);
            Assert.Matches("^00:00:[0-9][0-9]$", GaltaVikGame.SavedGames[0].Time);
            // Swapping in a fresh GameLog before confirming proves that everything asserted below
            // comes from the file rather than from memory.
            host.Run(g => GaltaVikGame.GameLog = new GameLog());
            host.Press(Keys.Enter);
            // Waits at most 300 frames, stopping once the field is on top with an empty event
            // queue, that is, once the load's map change has finished.
            host.Frames(300, g => GaltaVikGame.TopScreen == g.FieldScreen && Field.Events(g).Count == 0);

            player = host.Run(g => g.FieldScreen.Player);
            Assert.Equal("PRISON1", GaltaVikGame.GameLog.MapName);
            Assert.Equal(position, player.Position);
            Assert.Equal(77, player.Gold);
            Assert.Equal(2, player.WeaponID);
            Assert.Equal(2, player.GetItemQuantity(401));
            Assert.True(player.HasSpell(601));
            Assert.Equal(AvatarStateType.Poisoned, player.CurrentStateType);
            Assert.True(GaltaVikGame.GameLog.GetFlagState(3));
            Assert.False(GaltaVikGame.GameLog.GetJournalEntry(1).Complete);
            Assert.True(GaltaVikGame.GameLog.GetJournalEntry(2).Complete);
            Assert.Equal(visited, GaltaVikGame.GameLog.MapStates["PRISON1"].VisitData);
            host.Run(g =>
            {
                // Chest 2 was set opened and chest 1 left alone, so both must match after the
                // load; switch 1 and fence 1 likewise come back from the saved prison map state.
                Assert.True(g.FieldScreen.TreasureChests.Single(c => c.ID == 2).Opened);
                Assert.False(g.FieldScreen.TreasureChests.Single(c => c.ID == 1).Opened);
                Assert.True(g.FieldScreen.Switches.Single(s => s.ID == 1).On);
                Assert.False(g.FieldScreen.Fences.Single(f => f.ID == 1).Enabled);
            });
            // Removes the slot written here, because test classes outside this one do not clear
            // the slots themselves.
            DeleteSaves();
        }

        [Fact]
        public void SaveNeedsASavePointOrASaveAnywhereMapAndLoadInPlayBringsItBack()
        {
            Field.Play(host, "PRISON1", 1, 1);
            UseScreen use = Field.UseMenu(host, 4);
            // Down, Enter, Enter away from a save point: the menu drops back to no active submenu
            // and no slot file appears.
            host.Press(Keys.Down, Keys.Enter, Keys.Enter);
            Assert.Equal("None", Get<object>(use, "activeMenu").ToString());
            Assert.False(Saved(0) || Saved(1) || Saved(2));
            host.Press(Keys.Escape);

            // On WORLD1 the same Save sequence succeeds without a save point.
            Player player = Field.Play(host, "WORLD1", 1);
            host.Run(g => player.Gold = 33);
            use = Field.UseMenu(host, 4);
            host.Press(Keys.Down);
            Slot(use, 1);
            // Enter picks the slot, the next Enter closes the completion message and Escape leaves
            // the use menu.
            host.Press(Keys.Enter, Keys.Enter, Keys.Escape);
            Assert.True(Saved(1));

            // Resetting gold and moving to another map make both differ from the save, so Load
            // (option 3) must bring back both the map and the 33 gold.
            host.Run(g => { player.Gold = 0; g.FieldScreen.LoadMap("TOWN1ENTRANCE", 1); });
            use = Field.UseMenu(host, 3);
            host.Press(Keys.Down);
            Slot(use, 1);
            host.Press(Keys.Enter);
            host.Frames(300, g => Field.Events(g).Count == 0);
            Assert.Equal("WORLD1", GaltaVikGame.GameLog.MapName);
            Assert.Equal(33, host.Run(g => g.FieldScreen.Player.Gold));
            DeleteSaves();
        }

        [Fact]
        public void EmptySlotsShowNewGameAndCannotBeLoaded()
        {
            LoadGameScreen load = Continue(2);
            // With every file deleted, all three SavedGames entries are null, and Enter on the
            // empty slot leaves the same load screen on top.
            Assert.True(GaltaVikGame.SavedGames.Length == 3 && GaltaVikGame.SavedGames.All(s => s == null));
            host.Press(Keys.Enter);
            Assert.Same(load, GaltaVikGame.TopScreen);
            host.Press(Keys.Escape);
            Assert.IsType<TitleScreen>(GaltaVikGame.TopScreen);

            // In play, choosing Load on empty slot 2 keeps the use menu on top and leaves the
            // current game untouched: flag 3, set just before, is still set.
            Field.Play(host, "PRISON1", 1, 1);
            host.Run(g => GaltaVikGame.GameLog.SetFlagState(3, true));
            UseScreen use = Field.UseMenu(host, 3);
            host.Press(Keys.Down);
            Slot(use, 2);
            host.Press(Keys.Enter);
            Assert.Same(use, GaltaVikGame.TopScreen);
            Assert.True(GaltaVikGame.GameLog.GetFlagState(3));
            host.Press(Keys.Escape);
        }
    }
}
