/*
 * Walks the startup path: waits until data and the save device are loaded, goes to VDScene, where
 * A leads to the Intro, then keeps pressing Start on pad Two until the MenuScene appears. Each
 * loop round runs three frames, two from Press and one from StepUntil.
 */
using MeanMachines.Scenes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MeanMachines.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoadingLogoAndIntroLeadToTheMenu()
        {
            TestGame.Do(() =>
            {
                TestGame.Loaded();
                Assert.True(TestGame.Engine.SaveDevice.IsReady);
                Assert.IsNotType<Loader>(TestGame.Scene);

                TestGame.Engine.GotoVDScene();
                // Five frames give the scene switch time to take effect before A is pressed.
                TestGame.Step(5);
                Assert.IsType<VDScene>(TestGame.Scene);
                TestGame.Press(PlayerIndex.One, Buttons.A);
                Assert.IsType<Intro>(TestGame.Scene);

                // Each comic page waits for its timer or for Advance; the title page leads to the menu
                TestGame.StepUntil(() =>
                {
                    TestGame.Press(PlayerIndex.Two, Buttons.Start);
                    return TestGame.Scene is MenuScene;
                }, 60, "the menu after the intro pages");
            });
        }
    }
}
