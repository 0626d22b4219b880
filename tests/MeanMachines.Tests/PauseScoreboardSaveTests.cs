/*
 * Covers pausing, a pad unplugged during a match, the end-of-match scoreboard, singleplayer
 * highscores and saving. StartMatch replaces the engine's Settings with a new object, so every
 * field it does not set keeps Settings' own default rather than what an earlier test chose.
 * Private state is reached by reflection: a scoreboard part's achievement flags, the engine's
 * player dictionary and its LoadAction method. The save test restores the robot, autofire and
 * volumes at its end, because these stay in the engine across tests.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using EasyStorage;
using MeanMachines.Objects;
using MeanMachines.Objects.Player;
using MeanMachines.Scenes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TALBETRA;
using VirtualPads;
using Xunit;

namespace MeanMachines.Tests
{
    public class PauseScoreboardSaveTests
    {
        static Battle StartMatch(GameTypes type, EndConditions end, params PlayerIndex[] players)
        {
            TestGame.Menu();
            // Five minutes or five stocks, an empty tower on the Floor map, normal fuel and a
            // respawn time of 3; the item rate and shield are left at Settings' defaults.
            TestGame.Engine.Settings = new Settings { GameType = type, EndCondition = end, TimeOrStock = 5, MapType = MapTypes.Empty, Map = Maps.Floor, FuelLevel = FuelLevels.Normal, RespawnTime = 3 };
            foreach (PlayerIndex player in players)
                TestGame.Engine.ConnectPlayer(player);
            TestGame.Engine.GotoBattle();
            // Two frames after GotoBattle before the scene is cast to Battle.
            TestGame.Step(2);
            return (Battle)TestGame.Scene;
        }

        [Fact]
        public void StartOrBackPausesTheMatchAndHoldingBackLeavesForTheMenu()
        {
            TestGame.Do(() =>
            {
                Battle battle = StartMatch(GameTypes.Battle, EndConditions.Time, PlayerIndex.One, PlayerIndex.Two);
                Rocket rocket = battle.Entities<Rocket>().First();
                // A joined pad other than the first can pause the match.
                TestGame.Press(PlayerIndex.Two, Buttons.Start);
                Assert.True(TestGame.Engine.Paused);
                Assert.True(battle.Entities<PauseScreen>().Single().Visible);
                long frame = battle.FrameNumber;
                Vector2 position = rocket.Position;
                TestGame.Step(5);
                // While the match is paused, neither the frame counter nor the rocket's position
                // changes over five steps.
                Assert.Equal(frame, battle.FrameNumber);
                Assert.Equal(position, rocket.Position);

                TestGame.Press(PlayerIndex.One, Buttons.Start);
                TestGame.Step(3);
                Assert.False(TestGame.Engine.Paused);
                Assert.False(battle.Entities<PauseScreen>().Single().Visible);
                // After three steps unpaused, the rocket has moved again.
                Assert.NotEqual(position, rocket.Position);

                TestGame.Press(PlayerIndex.One, Buttons.Back);
                Assert.True(TestGame.Engine.Paused);
                // A single press of Back only pauses; Back must stay held for the match to end and
                // the menu to come back.
                VirtualGamePads.Set(PlayerIndex.One, Buttons.Back, true);
                TestGame.StepUntil(() => TestGame.Scene is MenuScene, 200, "the menu after holding Back");
                VirtualGamePads.ReleaseAll();
                Assert.False(TestGame.Engine.Paused);
            });
        }

        [Fact]
        public void APadThatDisconnectsPausesTheMatchUntilItIsBack()
        {
            TestGame.Do(() =>
            {
                Battle battle = StartMatch(GameTypes.Battle, EndConditions.Time, PlayerIndex.One, PlayerIndex.Three);
                // The stand-in offers no single pad's unplugging: all four virtual pads leave SDL, as pulled cables do
                VirtualGamePads pads = VirtualGamePads.Current;
                try
                {
                    // Disposing the VirtualGamePads component takes away every virtual pad at
                    // once; two steps later the engine sees pad three gone and pauses.
                    pads.Dispose();
                    TestGame.Step(2);
                    Assert.False(GamePad.GetState(PlayerIndex.Three).IsConnected);
                    Assert.True(TestGame.Engine.Paused);
                    Assert.True(battle.Entities<PauseScreen>().Single().Visible);
                }
                finally
                {
                    // The disposed component is removed and new pads are attached in finally, so
                    // later tests have pads even when an assertion above fails.
                    TestGame.Engine.Components.Remove(pads);
                    VirtualGamePads.Attach(TestGame.Engine);
                    TestGame.Step(3);
                }
                // Once pad three is back, its own Start resumes the match.
                TestGame.Press(PlayerIndex.Three, Buttons.Start);
                Assert.False(TestGame.Engine.Paused);
            });
        }

        static bool[] Achievements(ScoreboardPart part)
        {
            // Reads a private array of three flags, one per achievement, from a single scoreboard
            // part.
            return (bool[])typeof(ScoreboardPart).GetField("achievementAwarded", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(part);
        }

        [Fact]
        public void TheScoreboardCountsEveryRowAwardsUniqueBestsRanksAndLeadsBackToTheMenu()
        {
            TestGame.Do(() =>
            {
                Battle battle = StartMatch(GameTypes.Race, EndConditions.Time, PlayerIndex.One, PlayerIndex.Two);
                PlayerInformation a = battle.GetPlayerInformation(PlayerIndex.One);
                PlayerInformation b = battle.GetPlayerInformation(PlayerIndex.Two);
                a.ProjectilesFired = b.ProjectilesFired = 10;
                a.ProjectilesHit = b.ProjectilesHit = 3; // equal accuracy: nobody is Sniper
                a.PartsWrecked[1] = 3;
                a.Kills[1] = 1;
                a.DamageDealt[1] = 20;
                b.ItemsCollected = 2;
                b.Destroyed = 1;
                a.TravelDistance = 8000;
                b.TravelDistance = 4000;
                a.FinishPosition = FinishPositions.First;
                b.FinishPosition = FinishPositions.Second;
                // GameOver is called directly, so the scoreboard counts the values written above
                // rather than anything from play.
                battle.GameOver();
                Scoreboard board = battle.Entities<Scoreboard>().Single();
                // The scoreboard has one part per player, in pad order.
                Assert.Equal(new[] { PlayerIndex.One, PlayerIndex.Two }, board.Parts.Select(p => p.Index));
                TestGame.StepUntil(() => board.Alpha >= 1, 200, "the scoreboard");

                int row = board.Parts[0].CountIndex;
                // An X from either player moves every part's count on by one row together.
                TestGame.Press(PlayerIndex.Two, Buttons.X);
                Assert.All(board.Parts, p => Assert.Equal(row + 1, p.CountIndex));
                TestGame.Press(PlayerIndex.One, Buttons.Start);
                // Start skips the counting to its end: row 12 for every part.
                Assert.All(board.Parts, p => Assert.Equal(12, p.CountIndex));

                // hits 12, parts 30, kill 100, distance 400, goal 300, Rambo 300; hits 12, distance 200, goal 200, death -50, Hoarder 100
                Assert.Equal(new[] { 1142, 462 }, board.Parts.Select(p => p.Score));
                // Accuracy is the percentage of hits: 3 of 10 is 30 for both players.
                Assert.All(board.Parts, p => Assert.Equal(30, p.Accuracy));
                Assert.Equal(new[] { false, false, true }, Achievements(board.Parts[0]));
                Assert.Equal(new[] { false, true, false }, Achievements(board.Parts[1]));
                Assert.Equal(new[] { 0, 1 }, board.Parts.Select(p => p.Rank));

                // One player's Start is not enough to leave; the menu comes back only once the
                // second player also presses it.
                TestGame.Press(PlayerIndex.One, Buttons.Start);
                TestGame.Step(5);
                Assert.IsType<Battle>(TestGame.Scene);
                TestGame.Press(PlayerIndex.Two, Buttons.Start);
                TestGame.StepUntil(() => TestGame.Scene is MenuScene, 100, "the menu once everyone pressed Start");
            });
        }

        [Fact]
        public void ASingleplayerResultTakesItsPlaceInTheHighscoresAndOnTheMenuBoard()
        {
            TestGame.Do(() =>
            {
                GameEngine engine = TestGame.Engine;
                Battle battle = StartMatch(GameTypes.Race, EndConditions.Stock, PlayerIndex.One);
                battle.GameOver();
                Scoreboard board = battle.Entities<Scoreboard>().Single();
                TestGame.StepUntil(() => board.Alpha >= 1, 200, "the scoreboard");

                // The expected place is the first entry scoring below 1234; First throws if the
                // table has none.
                int place = Enumerable.Range(0, GameEngine.HIGHSCORE_POSITIONS).First(i => 1234 > engine.GetHighscore(i).Score);
                HighscoreEntry below = engine.GetHighscore(place);
                PlayerInformation info = battle.GetPlayerInformation(PlayerIndex.One);
                // The stored entry keeps distance over 80: 80 × 321 gives 321.
                info.TravelDistance = 80 * 321;
                info.Score = 1234;
                TestGame.Press(PlayerIndex.One, Buttons.Start);
                // The result is put in at that place, and the entry that was there moves down one
                // place as the same object.
                Assert.Equal(place, board.Parts[0].Rank);
                HighscoreEntry entry = engine.GetHighscore(place);
                Assert.Equal(("Player 1", 321, 1234), (entry.Name, entry.TravelDistance, entry.Score));
                Assert.Same(below, engine.GetHighscore(place + 1));

                TestGame.Press(PlayerIndex.One, Buttons.Start);
                TestGame.StepUntil(() => TestGame.Scene is MenuScene, 100, "the menu");
                // The menu board then shows the new score as text.
                Assert.Contains(TestGame.Scene.Entities<TextArea<Inputs>>(), t => t.Text == "1234");

                // A result that beats no entry gets no place
                Assert.Equal(GameEngine.HIGHSCORE_POSITIONS, engine.OfferHighscore(new HighscoreEntry("Nobody", 0, 0)));
            });
        }

        [Fact]
        public void PlayersHighscoresAndVolumesAreSavedOnMenuAndPauseAndLoadedBack()
        {
            TestGame.Do(() =>
            {
                TestGame.Menu();
                GameEngine engine = TestGame.Engine;
                engine.ConnectPlayer(PlayerIndex.Four);
                GamerInformation player = engine.GetPlayer(PlayerIndex.Four);
                // The original robot and volumes are kept so they can be put back at the end of
                // the test.
                Robots robot = player.RobotIndex;
                float sound = engine.AudioPlayer.SoundVolumeSetting, music = engine.AudioPlayer.MusicVolumeSetting;
                player.RobotIndex = Robots.MacDonk;
                player.AutoFire = true;
                engine.AudioPlayer.SoundVolumeSetting = 0.13f;
                engine.AudioPlayer.MusicVolumeSetting = 0.09f;
                HighscoreEntry best = engine.GetHighscore(0);

                string folder = Path.Combine(TestGame.SaveFolder, "IWEI");
                // The folder is deleted so that counting its files shows a fresh write;
                // Directory.Delete throws if the folder does not exist.
                Directory.Delete(folder, true);
                engine.GotoMenu(); // the menu closes and opens
                // Returning to the menu writes three files.
                Assert.Equal(3, Directory.GetFiles(folder).Length);
                Directory.Delete(folder, true);
                engine.Paused = true;
                engine.Paused = false;
                // Pausing and unpausing alone also writes the same three files again.
                Assert.Equal(3, Directory.GetFiles(folder).Length);

                // What a second start does: LoadAction on a fresh save device, with no player known yet
                player.AutoFire = false;
                engine.AudioPlayer.SoundVolumeSetting = engine.AudioPlayer.MusicVolumeSetting = 0.5f;
                ((IDictionary)typeof(GameEngine).GetField("allPlayers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(engine)).Clear();
                // Calls the private LoadAction with a new SharedSaveDevice; any exception it
                // throws arrives wrapped in a TargetInvocationException.
                typeof(GameEngine).GetMethod("LoadAction", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(engine, new object[] { new SharedSaveDevice() });

                GamerInformation loaded = engine.GetPlayer("Player 4");
                Assert.NotSame(player, loaded);
                Assert.Equal((Robots.MacDonk, true), (loaded.RobotIndex, loaded.AutoFire));
                Assert.Equal((0.13f, 0.09f), (engine.AudioPlayer.SoundVolumeSetting, engine.AudioPlayer.MusicVolumeSetting));
                // The best highscore's name and score survive the save and load.
                Assert.Equal((best.Name, best.Score), (engine.GetHighscore(0).Name, engine.GetHighscore(0).Score));

                // Puts the robot, autofire and volumes back before returning to the menu, since
                // they stay in the engine for later tests.
                loaded.AutoFire = false;
                loaded.RobotIndex = robot;
                engine.AudioPlayer.SoundVolumeSetting = sound;
                engine.AudioPlayer.MusicVolumeSetting = music;
                TestGame.Menu();
            });
        }
    }
}
