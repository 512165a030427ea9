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

        static T Field<T>(GaltaVikGame game, string name)
        {
            return (T)typeof(GaltaVikGame).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game);
        }

        [Fact]
        public void SplashLegendAndIntroLeadToTheTitle()
        {
            host.Run(g => g.PushScreen(Field<GameScreen>(g, "splashScreen")));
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
            FieldInfo selected = typeof(TitleScreen).GetField("selectedMenuItem", BindingFlags.Instance | BindingFlags.NonPublic);
            while ((int)selected.GetValue(title) != 3)
                host.Press(Keys.Up);
            host.Press(Keys.Enter);
            Assert.True(GaltaVikGame.TrialMode);
            Assert.IsType<TitleScreen>(GaltaVikGame.TopScreen);
        }
    }
}
