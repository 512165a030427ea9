/*
 * Puts the shared game into field states and checks its menus, shops, warp and message screens by
 * pressing keys the way a player would. Field.Play resets the game onto a map with a new GameLog,
 * Stand moves the player, and ConfirmUntil and UseMenu press keys until a given screen or option
 * is reached. The tests share one game, so most begin by resetting through Field.Play or
 * ReturnToTitleScreen. Private state is read with GameHost.Get, and TopScreen is read between
 * presses, once the game thread has finished the queued frames.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using GaltaVik.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static GaltaVik.Tests.GameHost;

namespace GaltaVik.Tests
{
    /// <summary>Puts the game into a state in the field and reads what the screens hold (MenuTests, SaveTests).</summary>
    static class Field
    {
        /// <summary>A fresh game on a map, as after a warp there, with the given flags set.</summary>
        public static Player Play(GameHost host, string map, int startPoint, params int[] flags)
        {
            // Returns to the title, then pops whatever is on top so that no menu sits above the
            // loaded map. A new GameLog drops flags and map states left by an earlier test on the
            // shared game. The flags are set before LoadMap, so they are already in place when the
            // map loads.
            host.Run(g =>
            {
                g.ReturnToTitleScreen();
                g.PopScreen(GaltaVikGame.TopScreen);
                GaltaVikGame.GameLog = new GameLog();
                foreach (int flag in flags)
                    GaltaVikGame.GameLog.SetFlagState(flag, true);
                g.FieldScreen.LoadMap(map, startPoint);
            });
            // Gives the map up to 100 frames to run and empty its event queue. Nothing here fails
            // if the queue is still busy after that.
            host.Frames(100, g => Events(g).Count == 0);
            return host.Run(g => g.FieldScreen.Player);
        }

        /// <summary>The field's event queue.</summary>
        public static List<GaltaVik.Events.Event> Events(GaltaVikGame game)
        {
            // eventQueue is a private field of the field screen, so it is read through reflection.
            return Get<List<GaltaVik.Events.Event>>(game.FieldScreen, "eventQueue");
        }

        /// <summary>Puts the player's feet on a spot (a box's centre), facing a direction.</summary>
        public static void Stand(GameHost host, Rectangle box, AvatarDirection direction)
        {
            host.Run(g =>
            {
                Player player = g.FieldScreen.Player;
                // Shifts the position by the gap between the two centres, so the foot box ends up
                // centred on the box. For example, a foot centre of (100,120) and a box centre of
                // (110,130) move the player by (10,10).
                g.FieldScreen.SetPlayerPosition(player.Position + (box.Center - player.WorldSpaceFootBox.Center).ToVector2());
                player.Direction = direction;
            });
            // Two frames let the move and the new direction take effect before any key is pressed.
            host.Frames(2);
        }

        /// <summary>Presses Confirm (talking, closing dialogs) until a screen of type T is on top.</summary>
        public static T ConfirmUntil<T>(GameHost host) where T : GameScreen
        {
            // Tries at most 20 rounds of Enter followed by 20 frames. If T is still not on top,
            // Assert.IsType fails the test.
            for (int i = 0; i < 20 && !(GaltaVikGame.TopScreen is T); i++)
            {
                host.Press(Keys.Enter);
                host.Frames(20);
            }
            return Assert.IsType<T>(GaltaVikGame.TopScreen);
        }

        /// <summary>Opens the use menu (Esc), leaves the part it was left in, and moves along its top row to an option (0 Item .. 6 Quit Game).</summary>
        public static UseScreen UseMenu(GameHost host, int option)
        {
            host.Press(Keys.Escape);
            UseScreen use = Assert.IsType<UseScreen>(GaltaVikGame.TopScreen);
            // The use menu can reopen inside the part it was left in. In that case a second Escape
            // backs out to the top row.
            if (Get<object>(use, "activeMenu").ToString() != "None")
                host.Press(Keys.Escape);
            // Presses Right at most 7 times. If the option is never reached, the menu is returned
            // as it stands.
            for (int i = 0; i < 7 && System.Convert.ToInt32(Get<object>(use, "selectedMenu")) != option; i++)
                host.Press(Keys.Right);
            return use;
        }
    }

    /// <summary>
    /// Joins the "Game" collection, so these tests share the one GameHost fixture and run one after
    /// another.
    /// </summary>
    [Collection("Game")]
    public class MenuTests
    {
        readonly GameHost host;
        public MenuTests(GameHost host) { this.host = host; }

        [Fact]
        public void StatScreenEquipsGearChangingTheStatsShownAndTheSprite()
        {
            Player player = Field.Play(host, "TOWN1ENTRANCE", 1);
            host.Run(g => { player.AddItemQuantity(102, 1); player.AddItemQuantity(6, 1); });
            host.Press(Keys.E);
            StatScreen stats = Assert.IsType<StatScreen>(GaltaVikGame.TopScreen);
            // playerDEF holds defense as text. It reads "2" before anything is equipped and "9"
            // once item 102 is worn.
            Assert.Equal("2", Get<string>(stats, "playerDEF"));
            // Moves the cursor down until it is on row 2, the row whose equip screen sets ArmorID
            // below.
            for (int i = 0; i < 6 && Get<int>(stats, "cursorSelection") != 2; i++)
                host.Press(Keys.Down);
            host.Press(Keys.Enter);
            Assert.IsType<EquipScreen>(GaltaVikGame.TopScreen);
            host.Press(Keys.Down, Keys.Enter);
            Assert.Same(stats, GaltaVikGame.TopScreen);
            Assert.Equal(102, player.ArmorID);
            Assert.Equal("9", Get<string>(stats, "playerDEF"));
            host.Press(Keys.Escape);
            // Wearing armor 102 switches the player's sprite sheet to armoredSheet.
            Assert.Same(Get<Texture2D>(player, "armoredSheet"), Get<Texture2D>(player, "spriteSheet"));

            // The stat screen reopens on the row it was left on. Two presses of Up reach the row
            // whose choice sets WeaponID, and equipping weapon 6 switches the sheet to demonSheet.
            host.Press(Keys.E, Keys.Up, Keys.Up, Keys.Enter, Keys.Down, Keys.Enter, Keys.Escape);
            Assert.Equal(6, player.WeaponID);
            Assert.Same(Get<Texture2D>(player, "demonSheet"), Get<Texture2D>(player, "spriteSheet"));
        }

        [Fact]
        public void UseMenuUsesAndSwapsItems()
        {
            Player player = Field.Play(host, "PRISON1", 1, 1);
            UseScreen use = Field.UseMenu(host, 0);
            // At full HP, the chosen item is refused with a message. Once HP is set to 5, the same
            // item raises HP to 25 and leaves 2 of item 400.
            host.Press(Keys.Down, Keys.Enter, Keys.Enter);
            Assert.Equal("Don't need to use this now.", Assert.IsType<MessageBoxScreen>(GaltaVikGame.TopScreen).Message);
            host.Press(Keys.Enter);
            host.Run(g => player.HP = 5);
            host.Press(Keys.Enter, Keys.Enter);
            Assert.Equal(25, player.HP);
            Assert.Equal(2, player.GetItemQuantity(400));

            // Right moves to the second item column. Using that item there leaves 1 of item 1, and
            // the use menu stays on top.
            host.Press(Keys.Right, Keys.Enter, Keys.Enter);
            Assert.Equal(1, player.GetItemQuantity(1));
            Assert.Same(use, GaltaVikGame.TopScreen);
            // Enter marks the item, and Left then Enter swaps it with the first column's item. As
            // a result, slot 0 holds item 1 and slot 1 holds item 400.
            host.Press(Keys.Enter, Keys.Left, Keys.Enter);
            Assert.Equal(1, player.ItemSlots[0][0]);
            Assert.Equal(400, player.ItemSlots[1][0]);
            host.Press(Keys.Escape, Keys.Escape);
        }

        [Fact]
        public void UseMenuCastsSelfSpellsOnlyAndSwapsSpells()
        {
            Player player = Field.Play(host, "PRISON1", 1, 1);
            // Spell 601 costs 4 MP here, taking MP from 7 to 3. Spell 1, cast from the second
            // column, leaves MP at 3, because it is refused.
            host.Run(g => { player.GiveSpell(601); player.GiveSpell(1); player.HP = 5; player.MP = 7; });
            Field.UseMenu(host, 1);
            host.Press(Keys.Down, Keys.Enter, Keys.Enter);
            Assert.True(player.HP > 5);
            Assert.Equal(3, player.MP);
            host.Press(Keys.Right, Keys.Enter, Keys.Enter);
            Assert.Equal(3, player.MP);
            host.Press(Keys.Enter, Keys.Left, Keys.Enter);
            Assert.Equal(1, player.SpellSlots[0][0]);
            Assert.Equal(601, player.SpellSlots[1][0]);
            host.Press(Keys.Escape, Keys.Escape);
        }

        [Fact]
        public void JournalShowsAllActiveOrCompleteEntries()
        {
            Field.Play(host, "PRISON1", 1, 1);
            // The asserts below treat entry 1 (state false) as active and entry 2 (state true) as
            // complete.
            host.Run(g => { GaltaVikGame.GameLog.SetJournalEntryState(1, false); GaltaVikGame.GameLog.SetJournalEntryState(2, true); });
            UseScreen use = Field.UseMenu(host, 2);
            host.Press(Keys.Down);
            // Cycles the journal filter to option 0, the filter that shows both entries.
            for (int i = 0; i < 3 && Get<int>(use, "currentJournalOption") != 0; i++)
                host.Press(Keys.Right);
            string[] shown = new string[3];
            for (int option = 0; option < 3; option++)
            {
                // Each element of journalEntryLines has a Line property, read through reflection.
                // All of an option's lines are joined into one string.
                shown[option] = string.Join(" ", Get<System.Collections.IEnumerable>(use, "journalEntryLines").Cast<object>()
                    .Select(line => (string)line.GetType().GetProperty("Line").GetValue(line)));
                host.Press(Keys.Right);
            }
            string active = GaltaVikGame.JournalEntries[1].Message, complete = GaltaVikGame.JournalEntries[2].Message;
            Assert.True(shown[0].Contains(active) && shown[0].Contains(complete));
            Assert.True(shown[1].Contains(active) && !shown[1].Contains(complete));
            Assert.True(!shown[2].Contains(active) && shown[2].Contains(complete));
            host.Press(Keys.Escape, Keys.Escape);
        }

        [Fact]
        public void QuitGameAsksAndYesReturnsToTheTitle()
        {
            Field.Play(host, "PRISON1", 1, 1);
            UseScreen use = Field.UseMenu(host, 6);
            host.Press(Keys.Enter);
            // The first Enter opens quitPrompt. Confirming its first answer keeps the use menu,
            // while Down then Enter picks the answer that leads to the title.
            Assert.True(Get<MenuPrompt>(use, "quitPrompt").Open);
            host.Press(Keys.Enter);
            Assert.Same(use, GaltaVikGame.TopScreen);
            host.Press(Keys.Enter, Keys.Down, Keys.Enter);
            Assert.IsType<TitleScreen>(GaltaVikGame.TopScreen);
        }

        [Fact]
        public void CancelWhileWaitingForAKeyStopsOnlyTheRebinding()
        {
            // Six presses of Down and an Enter open the keyboard settings. The next Enter waits
            // for a new key, and Escape cancels only that wait.
            host.Run(g => { g.ReturnToTitleScreen(); g.ShowSettingsScreen(); });
            host.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter, Keys.Enter, Keys.Escape);
            KeyboardSettingsScreen keys = Assert.IsType<KeyboardSettingsScreen>(GaltaVikGame.TopScreen);
            // After the cancel, no option stays selected and no warning shows. The attack key
            // keeps Enter.
            Assert.False(Get<bool>(keys, "optionSelected") || Get<bool>(keys, "showWarningMessage"));
            Assert.Equal(Keys.Enter, GaltaVikGame.Settings.AttackKeys[0]);
            host.Press(Keys.Escape, Keys.Down, Keys.Right, Keys.Enter);
            Assert.IsType<TitleScreen>(GaltaVikGame.TopScreen);
        }

        [Fact]
        public void AMessageBoxShowsTheOneWordLeftOnAPageOfItsOwn()
        {
            host.Run(g => g.ReturnToTitleScreen());
            // messageBox is a static field of UseScreen, so the type itself is passed to Get.
            MessageBoxScreen box = Get<MessageBoxScreen>(typeof(UseScreen), "messageBox");
            host.Run(g =>
            {
                // The first message of 100 words sets nextWord to the index of the first word that
                // does not fit on the first page.
                box.Message = string.Join(" ", Enumerable.Repeat("word", 100));
                // The second message has exactly one word more than the first page holds. For
                // example, a page of 30 words gives 31 words here, so the 31st is left alone on
                // page 2.
                box.Message = string.Join(" ", Enumerable.Repeat("word", Get<int>(box, "nextWord") + 1));
                g.PushScreen(box);
            });
            // The first Enter turns the page, so the box stays on top showing "word" as its first
            // line. The second Enter closes the box.
            host.Press(Keys.Enter);
            Assert.Same(box, GaltaVikGame.TopScreen);
            Assert.Equal("word", Get<string[]>(box, "lines")[0]);
            host.Press(Keys.Enter);
            Assert.IsType<TitleScreen>(GaltaVikGame.TopScreen);
        }

        [Fact]
        public void ASoundRegisteredPastTheInstanceLimitStillGetsAnInstance()
        {
            host.Run(g =>
            {
                SoundEffectManager sounds = new SoundEffectManager(g.Content);
                // Registers 301 names, CursorMoved0 to CursorMoved300, all for the same asset,
                // then asks for the last one.
                for (int i = 0; i <= 300; i++)
                    sounds.RegisterSound("CursorMoved" + i, "SFX/CursorMoved");
                Assert.NotNull(sounds.GetInstance("CursorMoved300"));
            });
        }

        /// <summary>Talks to an NPC (feet just below it, facing up) and closes its dialog until the shop opens.</summary>
        ShopScreen OpenShopOf(int npc, int gold)
        {
            // Sets the gold first, then reads the NPC's collision box on the game thread.
            Rectangle box = host.Run(g => { g.FieldScreen.Player.Gold = gold; return g.FieldScreen.GetNPCByInstanceID(npc).WorldSpaceCollisionBox; });
            // Moves the box to start 2 pixels below the NPC, with a height of 4. For example,
            // Y=100 and Height=16 become Y=118 and Height=4, so the feet are centred at y=120,
            // just below the NPC and facing up.
            box.Y += box.Height + 2;
            box.Height = 4;
            Field.Stand(host, box, AvatarDirection.Up);
            return Field.ConfirmUntil<ShopScreen>(host);
        }

        /// <summary>
        /// Fails the test unless a message box is on top.
        /// </summary>
        static string Message { get { return Assert.IsType<MessageBoxScreen>(GaltaVikGame.TopScreen).Message; } }

        [Fact]
        public void ItemShopFromItsNPCBuysWithTheQuantityDigitsAndSellsAtHalfPrice()
        {
            Player player = Field.Play(host, "TOWN1ENTRANCE", 1);
            OpenShopOf(6, 500);
            // The quantity digits are stepped to 12. At 10 gold each, this turns 500 gold into 380
            // and 3 of item 400 into 15.
            host.Press(Keys.Enter, Keys.Enter, Keys.Up, Keys.Left, Keys.Up, Keys.Enter);
            Assert.Equal(3 + 12, player.GetItemQuantity(400));
            Assert.Equal(500 - 12 * 10, player.Gold);
            // Switches to selling and sells 2 of item 400 at half price: 2 × 5 gold brings 380 to
            // 390, and the count drops from 15 to 13.
            host.Press(Keys.Escape, Keys.Escape, Keys.Down, Keys.Enter, Keys.Enter, Keys.Up, Keys.Enter);
            Assert.Equal(13, player.GetItemQuantity(400));
            Assert.Equal(380 + 2 * 5, player.Gold);
            host.Press(Keys.Escape, Keys.Escape);
            // The two Escapes close the shop. Five frames later the field is on top again.
            host.Frames(5);
            Assert.Same(host.Run(g => g.FieldScreen), GaltaVikGame.TopScreen);
        }

        [Fact]
        public void SellingTheLastItemWithADirectionHeldEmptiesTheList()
        {
            Player player = Field.Play(host, "TOWN1ENTRANCE", 1);
            ShopScreen shop = OpenShopOf(6, 0);
            // Adds 1 minus the current count, leaving exactly one of item 400.
            host.Run(g => player.AddItemQuantity(400, 1 - player.GetItemQuantity(400)));
            host.Press(Keys.Down, Keys.Enter, Keys.Enter);
            // Holds Enter and Up together for one frame to sell the last item. This leaves 0
            // items, gold of 0 + 5, and an empty playerItems list.
            host.Hold(1, Keys.Enter, Keys.Up);
            Assert.Equal(0, player.GetItemQuantity(400));
            Assert.Equal(5, player.Gold);
            Assert.Empty(Get<System.Collections.ICollection>(shop, "playerItems"));
            host.Press(Keys.Escape, Keys.Escape);
        }

        [Fact]
        public void ItemShopRefusesPastTheGoldOrThe99CapAndPreviewsGear()
        {
            Player player = Field.Play(host, "TOWN1ENTRANCE", 1);
            OpenShopOf(6, 5);
            // 5 gold is less than the price of 10, so the purchase is refused.
            host.Press(Keys.Enter, Keys.Enter, Keys.Enter);
            Assert.Equal("You do not have enough gold for that!", Message);
            host.Press(Keys.Enter);
            // Adding 94 and buying 2 reaches 99 of item 400, at a cost of 20 gold. A further
            // purchase is refused at the cap.
            host.Run(g => { player.Gold = 5000; player.AddItemQuantity(400, 94); });
            host.Press(Keys.Left, Keys.Up, Keys.Enter);
            Assert.Equal(99, player.GetItemQuantity(400));
            host.Press(Keys.Enter);
            Assert.Equal("You cannot own more than 99 of an item!", Message);
            Assert.Equal(5000 - 2 * 10, player.Gold);
            host.Press(Keys.Enter, Keys.Escape);

            int defense = player.Defense;
            // Eight presses of Down reach armor 102, which is put on the player as a preview.
            // Escape restores armor 100 and the old defense.
            for (int i = 0; i < 8; i++)
                host.Press(Keys.Down);
            Assert.Equal(102, player.ArmorID);
            Assert.True(player.Defense > defense);
            host.Press(Keys.Escape);
            Assert.Equal(100, player.ArmorID);
            Assert.Equal(defense, player.Defense);
            host.Press(Keys.Escape);
        }

        [Fact]
        public void SpellShopFromItsNPCTeachesASpellOnce()
        {
            Player player = Field.Play(host, "TOWN1ENTRANCE", 1);
            // Spell 1 costs 100 of the 150 gold, leaving 50. Spell 2, one row down, costs more
            // than 50 and is refused.
            OpenShopOf(7, 150);
            host.Press(Keys.Enter);
            Assert.True(player.HasSpell(1));
            Assert.Equal(50, player.Gold);
            host.Press(Keys.Enter);
            Assert.Equal("You already know that one!", Message);
            host.Press(Keys.Enter, Keys.Down, Keys.Enter);
            Assert.Equal("You do not have enough gold for that!", Message);
            Assert.False(player.HasSpell(2));
            host.Press(Keys.Enter, Keys.Escape);
        }

        [Fact]
        public void WarpSpellListsTheVisitedPlacesAndWarpsToTheChosenOne()
        {
            Player player = Field.Play(host, "TOWN1ENTRANCE", 1);
            // Recording a map state for PYRAMID1 brings the warp list to 5 places. Casting the
            // warp spell costs 6 MP, taking MP from 7 to 1.
            host.Run(g => { player.GiveSpell(603); player.MP = 7; GaltaVikGame.GameLog.MapStates["PYRAMID1"] = new MapState("PYRAMID1"); });
            Field.UseMenu(host, 1);
            host.Press(Keys.Down, Keys.Enter, Keys.Enter);
            WarpScreen warp = Assert.IsType<WarpScreen>(GaltaVikGame.TopScreen);
            Assert.Equal(5, Get<System.Collections.ICollection>(warp, "warpLocations").Count);
            Assert.Equal(1, player.MP);
            host.Press(Keys.Down, Keys.Enter);
            // The field returns at once, but MapName only changes to WORLD1 later. Up to 300
            // frames are given for that to happen.
            Assert.Same(host.Run(g => g.FieldScreen), GaltaVikGame.TopScreen);
            Assert.Equal("TOWN1ENTRANCE", GaltaVikGame.GameLog.MapName);
            host.Frames(300, g => GaltaVikGame.GameLog.MapName == "WORLD1");
            Assert.Equal("WORLD1", GaltaVikGame.GameLog.MapName);
        }

        /// <summary>The message of the dialog the field shows, or null.</summary>
        static string Dialog(GaltaVikGame g)
        {
            // Looks in the field's event queue for the first ShowDialog and returns its message,
            // or null when there is none.
            return Field.Events(g).OfType<GaltaVik.Events.ShowDialog>().Select(d => d.Message).FirstOrDefault();
        }

        [Fact]
        public void WarpIsRefusedWithTheCameraLockedOrInABossFight()
        {
            const string refusal = "A mysterious force prevents you from warping here...";
            Player player = Field.Play(host, "PRISON1", 1, 1);
            host.Run(g => { player.GiveSpell(603); player.MP = 7; g.FieldScreen.CameraLocked = true; });
            Field.UseMenu(host, 1);
            host.Press(Keys.Down, Keys.Enter, Keys.Enter);
            Assert.Same(host.Run(g => g.FieldScreen), GaltaVikGame.TopScreen);
            Assert.Equal(refusal, host.Run(Dialog));
            // Closes the refusal dialog, trying at most 10 rounds of Enter followed by 20 frames.
            for (int i = 0; i < 10 && host.Run(Dialog) != null; i++)
            {
                host.Press(Keys.Enter);
                host.Frames(20);
            }

            host.Run(g =>
            {
                g.FieldScreen.CameraLocked = false;
                // MP is refilled so that a cost from the first attempt cannot block the second
                // one.
                player.MP = 7;
                // Queues a one-off event that spawns boss 1, then removes it from Events once it
                // is queued, as RunEvent does with its own ID.
                GaltaVikGame.Events[-1] = XElement.Parse("<Event ID=\"-1\"><Events><SpawnBoss BossID=\"1\" Position=\"20,15\"/></Events></Event>");
                g.QueueEvent(-1);
                GaltaVikGame.Events.Remove(-1);
            });
            host.Frames(5);
            Assert.Null(host.Run(Dialog));
            host.Press(Keys.Z);
            // After Z is pressed, up to 300 frames are given for the refusal dialog to appear.
            host.Frames(300, g => Dialog(g) != null);
            Assert.Same(host.Run(g => g.FieldScreen), GaltaVikGame.TopScreen);
            Assert.Equal(refusal, host.Run(Dialog));
        }

        [Fact]
        public void TipAndChargeInstructionScreensOpenFromTheirEventsAndCloseWithConfirm()
        {
            Field.Play(host, "PRISON1", 1, 1);
            // Event 4 opens TipScreen1, which a single Enter closes.
            host.Run(g => g.QueueEvent(4));
            host.Frames(300, g => GaltaVikGame.TopScreen is TipScreen1);
            Assert.IsType<TipScreen1>(GaltaVikGame.TopScreen);
            host.Press(Keys.Enter);
            Assert.IsType<FieldScreen>(GaltaVikGame.TopScreen);
            // Gaining item 500 opens ChargeInstructionsScreen within 5 frames. It takes two
            // presses of Enter to close.
            host.Run(g => g.FieldScreen.Player.AddItemQuantity(500, 1));
            host.Frames(5);
            Assert.IsType<ChargeInstructionsScreen>(GaltaVikGame.TopScreen);
            host.Press(Keys.Enter);
            Assert.IsType<ChargeInstructionsScreen>(GaltaVikGame.TopScreen);
            host.Press(Keys.Enter);
            Assert.IsType<FieldScreen>(GaltaVikGame.TopScreen);
        }
    }
}
