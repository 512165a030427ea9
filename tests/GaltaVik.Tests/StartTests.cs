/*
 * Drives the opening screens, the title menu and the options screens by pressing keys through the
 * shared GameHost. After each step it checks which screen is on top and what GaltaVikGame.Settings
 * holds. Because every test in the collection shares the game and its settings, the options tests
 * set the values they changed back by hand before they end.
 */
using System.Reflection;
using GaltaVik.Intro;
using GaltaVik.Menu;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace GaltaVik.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        readonly GameHost host;
        public StartTests(GameHost host) { this.host = host; }

        [Fact]
        public void SplashLegendAndIntroLeadToTheTitle()
        {
            // The splash screen is taken from a private field and pushed directly; 400 frames let
            // it run before Enter moves on. Each Escape then skips one screen: legend, then intro,
            // then title.
            host.Run(g => g.PushScreen(GameHost.Get<GameScreen>(g, "splashScreen")));
            host.Frames(400);
            host.Press(Keys.Enter);
            Assert.IsType<LegendScreen>(GaltaVikGame.TopScreen);
            host.Press(Keys.Escape);
            Assert.IsType<IntroScreenMaster>(GaltaVikGame.TopScreen);
            host.Press(Keys.Escape);
            Assert.IsType<TitleScreen>(GaltaVikGame.TopScreen);
        }

        [Fact]
        public void PurchaseFromTheTitleLeavesTheGameInTrial()
        {
            host.Run(g => g.ReturnToTitleScreen());
            TitleScreen title = (TitleScreen)GaltaVikGame.TopScreen;
            // selectedMenuItem is an enum cast to int, and Up is pressed until item 3, the
            // purchase entry this test is named for, is selected.
            while ((int)GameHost.Get<object>(title, "selectedMenuItem") != 3)
                host.Press(Keys.Up);
            host.Press(Keys.Enter);
            Assert.True(GaltaVikGame.TrialMode);
            Assert.IsType<TitleScreen>(GaltaVikGame.TopScreen);
        }
            /// <summary>
            /// Starts from a fresh title screen and opens the settings screen, so each options test
            /// begins from the same place.
            /// </summary>
            void OpenOptions()
        {
            host.Run(g => g.ReturnToTitleScreen());
            host.Run(g => g.ShowSettingsScreen());
            Assert.IsType<SettingsScreen>(GaltaVikGame.TopScreen);
        }

        [Fact]
        public void OptionsSaveKeepsTheChangesAndCancelRestoresThemKeysIncluded()
        {
            OpenOptions();
            float music = GaltaVikGame.Settings.BGMusicVolume;
            // Holding Right for 20 frames raises the music volume. The presses that follow move
            // down, raise the difficulty with one Right, and walk to the entry that opens the key
            // settings.
            host.Hold(20, Keys.Right);
            host.Press(Keys.Down, Keys.Down, Keys.Right, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
            Assert.IsType<KeyboardSettingsScreen>(GaltaVikGame.TopScreen);
            // Enter starts rebinding the first key entry and K becomes its key. Escape returns to
            // the options screen, where Down then Enter confirms and writes settings.xml.
            host.Press(Keys.Enter, Keys.K, Keys.Escape, Keys.Down, Keys.Enter);
            Assert.IsType<TitleScreen>(GaltaVikGame.TopScreen);
            Assert.True(GaltaVikGame.Settings.BGMusicVolume > music);
            music = GaltaVikGame.Settings.BGMusicVolume;
            Assert.Equal(3, GaltaVikGame.Settings.Difficulty);
            Assert.Equal(Keys.K, GaltaVikGame.Settings.AttackKeys[0]);
            Assert.Contains("<Difficulty>3</Difficulty>", System.IO.File.ReadAllText(System.IO.Path.Combine(GaltaVikGame.DataFolder, "settings.xml")));

            OpenOptions();
            host.Hold(20, Keys.Left);
            host.Press(Keys.Down, Keys.Down, Keys.Left, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
            // The same changes go the other way, but Right moves to the other choice before Enter,
            // so volume, difficulty and the rebound key must all stay as saved.
            host.Press(Keys.Enter, Keys.L, Keys.Escape, Keys.Down, Keys.Right, Keys.Enter);
            Assert.Equal(music, GaltaVikGame.Settings.BGMusicVolume);
            Assert.Equal(3, GaltaVikGame.Settings.Difficulty);
            Assert.Equal(Keys.K, GaltaVikGame.Settings.AttackKeys[0]);
            // Puts the attack key and difficulty back, since Settings is shared by every later
            // test in the collection.
            host.Run(g => { GaltaVikGame.Settings.AttackKeys[0] = Keys.Enter; GaltaVikGame.Settings.Difficulty = 2; });
        }

        [Fact]
        public void AKeyAlreadyInUseIsRefused()
        {
            OpenOptions();
            // Six Downs reach the key settings entry, Down selects the jump entry, and Z is
            // refused as a key already in use. The binding stays Space and the screen raises its
            // warning flag.
            host.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter, Keys.Down, Keys.Enter, Keys.Z);
            Assert.Equal(Keys.Space, GaltaVikGame.Settings.JumpKeys[0]);
            Assert.True(GameHost.Get<bool>(GaltaVikGame.TopScreen, "showWarningMessage"));
            // Confirms the warning, leaves the key screen and takes the same non-saving choice as
            // above, so the settings stay unchanged.
            host.Press(Keys.Enter, Keys.Escape, Keys.Down, Keys.Right, Keys.Enter);
        }
    }
}
