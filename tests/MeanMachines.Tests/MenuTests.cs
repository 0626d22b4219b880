/*
 * Works the menu by pressing pads and reads its private state to see what changed. Field reads a
 * named instance field by reflection and is used for MenuBody's marker, button grid, player boxes,
 * boards and highscore rows. Home resets the marker to the top row and the first game type, so
 * every test counts its presses from the same place. The presses show the row layout: 0 game type,
 * 1 how to play, 2 start, 3 to 10 game settings, 11 sound and 12 music. Settings, joined players
 * and volumes live on the shared GameEngine, so tests set or check each one they depend on.
 */
using System.Linq;
using System.Reflection;
using MeanMachines.Objects;
using MeanMachines.Objects.Menu;
using MeanMachines.Scenes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TALBETRA;
using Xunit;

namespace MeanMachines.Tests
{
    /// <summary>The menu's jobs, pressed on the pads through the real GameEngine, MenuScene and MenuBody.</summary>
    public class MenuTests
    {
        static GameEngine Engine { get { return TestGame.Engine; } }

        /// <summary>
        /// Only fields declared on the object's runtime type are found with these flags; a private
        /// field of a base class is not. A wrong name makes GetField return null and the call
        /// throws, and a wrong T throws InvalidCastException.
        /// </summary>
        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>The menu with nobody joined, Race chosen and the marker on it.</summary>
        static MenuBody Home()
        {
            // TestGame.Menu returns the MenuScene, and the MenuBody is read out of it.
            MenuBody body = Field<MenuBody>(TestGame.Menu(), "menuBody");
            // Twelve is the lowest row, so 13 presses up reach row 0 from anywhere.
            Press(Buttons.DPadUp, 13);
            // The top row has four choices (Race, Battle, practice, singleplayer), so three
            // presses left reach the first from any of them.
            Press(Buttons.DPadLeft, 3);
            return body;
        }

        static void Press(Buttons button, int times)
        {
            // Each pass is one full press by player one; a count of 0 presses nothing.
            for (int i = 0; i < times; i++)
                TestGame.Press(PlayerIndex.One, button);
        }

        static Point Marker(MenuBody body)
        {
            // X is the column and Y is the row of the selected button.
            return Field<Point>(body, "buttonPointer");
        }

        static Slider Shown(MenuBody body, int y)
        {
            // Column 0 of the button grid at row y, cast to Slider; this throws if that row holds
            // some other kind of tile.
            return (Slider)Field<Tile<Inputs>[,]>(body, "buttons")[0, y];
        }

        [Fact]
        public void StartJoinsTwoPadsWithDifferentRobotsAndStartOrBackLeaves()
        {
            TestGame.Do(() =>
            {
                MenuBody body = Home();
                TestGame.Press(PlayerIndex.One, Buttons.Start);
                TestGame.Press(PlayerIndex.Two, Buttons.Start);
                GamerInformation one = Engine.GetPlayer(PlayerIndex.One), two = Engine.GetPlayer(PlayerIndex.Two);
                // Names come from the pad number, not from the order in which players joined.
                Assert.Equal("Player 1 Player 2", one.Name + " " + two.Name);
                Assert.NotEqual(one.RobotIndex, two.RobotIndex);

                // Player 2's box opens with its name and its robot's colour
                PlayerBox box = Field<PlayerBox[]>(body, "playerBoxes")[1];
                Tile<Inputs> robot = Field<Tile<Inputs>>(box, "leftBoard");
                TestGame.Step(60);
                Assert.Equal("Player 2", Field<TextArea<Inputs>>(box, "text").Text);
                Assert.Same(Engine.SpriteLibrary.Get("Menu/ChangeRobotBox" + (int)two.RobotIndex), robot.Sprite);
                // The robot board must have slid more than 50 pixels to the left of the box within
                // the 60 frames.
                Assert.True(robot.Position.X < box.Position.X - 50, "robot board slid out");

                // Start leaves for a player who has joined, and so does Back.
                TestGame.Press(PlayerIndex.One, Buttons.Start);
                TestGame.Press(PlayerIndex.Two, Buttons.Back);
                Assert.Equal(0, Engine.PlayersCount);
            });
        }

        [Fact]
        public void YTakesTheNextFreeRobotAndXTogglesAutofire()
        {
            TestGame.Do(() =>
            {
                MenuBody body = Home();
                // Robots are set by name before either player joins, so when they press Start,
                // each player keeps these choices.
                Engine.GetPlayer("Player 1").RobotIndex = Robots.Rose;
                Engine.GetPlayer("Player 2").RobotIndex = Robots.Peecook;
                TestGame.Press(PlayerIndex.One, Buttons.Start);
                TestGame.Press(PlayerIndex.Two, Buttons.Start);
                // Y looks for the next robot no other joined player holds, passing over player
                // two's.
                TestGame.Press(PlayerIndex.One, Buttons.Y);
                Assert.Equal(Robots.MacDonk, Engine.GetPlayer(PlayerIndex.One).RobotIndex); // Peecook is Player 2's

                GamerInformation two = Engine.GetPlayer(PlayerIndex.Two);
                bool autoFire = two.AutoFire;
                TestGame.Press(PlayerIndex.Two, Buttons.X);
                Assert.Equal(!autoFire, two.AutoFire);
                // The right board's frame follows autofire: frame 1 when it has just been turned
                // off, frame 0 when it has just been turned on.
                Assert.Equal(autoFire ? 1 : 0, Field<Tile<Inputs>>(Field<PlayerBox[]>(body, "playerBoxes")[1], "rightBoard").FrameIndex);
            });
        }

        [Fact]
        public void DPadAndLeftStickMoveTheMarkerAndTheBoardsSlide()
        {
            TestGame.Do(() =>
            {
                MenuBody body = Home();
                Tile<Inputs> robotBoard = Field<Tile<Inputs>>(body, "robotBoard");
                Press(Buttons.DPadDown, 3);
                // The column stops at 0: three presses left and then one right leave column 1.
                Press(Buttons.LeftThumbstickLeft, 3);
                Press(Buttons.DPadRight, 1);
                Assert.Equal(new Point(1, 3), Marker(body));
                TestGame.Step(40);
                // With the marker on row 3, the robot board opens more than 150 pixels below its
                // start within 40 frames.
                Assert.True(robotBoard.Position.Y > robotBoard.StartPosition.Y + 150, "the game board opened");

                Press(Buttons.LeftThumbstickDown, 10);
                // Ten presses down from row 3 stop at the last row, 12, not 13.
                Assert.Equal(12, Marker(body).Y);
                TestGame.Step(40);
                Assert.True(robotBoard.Position.Y < robotBoard.StartPosition.Y + 50, "the game board closed");
                Press(Buttons.LeftThumbstickUp, 12);
                // Coming back to row 0, the column is 0 even though it was 1 on the rows below.
                Assert.Equal(new Point(0, 0), Marker(body));
            });
        }

        [Fact]
        public void GameSettingRowsSetTheEngineSettings()
        {
            TestGame.Do(() =>
            {
                MenuBody body = Home();
                Press(Buttons.DPadDown, 3);
                // Three presses left reach the first map type whatever was chosen before, and
                // three presses right then reach the fourth.
                Press(Buttons.DPadLeft, 3);
                Assert.Equal(MapTypes.Empty, Engine.Settings.MapType);
                Press(Buttons.DPadRight, 3);
                Assert.Equal(MapTypes.Hazardous, Engine.Settings.MapType);
                Press(Buttons.DPadDown, 1);
                Press(Buttons.DPadRight, 1);
                Assert.Equal(EndConditions.Stock, Engine.Settings.EndCondition);

                // The amount slider: held, it runs down to 1 and stops
                Press(Buttons.DPadDown, 1);
                VirtualPads.VirtualGamePads.Set(PlayerIndex.One, Buttons.DPadLeft, true);
                TestGame.Step(60);
                VirtualPads.VirtualGamePads.Set(PlayerIndex.One, Buttons.DPadLeft, false);
                Press(Buttons.DPadRight, 4);
                Assert.Equal(5, Shown(body, 5).Value);
                Assert.Equal(5, Engine.Settings.TimeOrStock);

                Press(Buttons.DPadDown, 1);
                // Three presses left reach the lowest item rate; one press right from there is
                // Low.
                Press(Buttons.DPadLeft, 3);
                Press(Buttons.DPadRight, 1);
                Assert.Equal(ItemRates.Low, Engine.Settings.ItemRate);
                Press(Buttons.DPadDown, 1);
                Press(Buttons.DPadRight, 1);
                // The respawn row writes its slider's shown value straight into the settings.
                Assert.Equal(Shown(body, 7).Value, Engine.Settings.RespawnTime);
                Press(Buttons.DPadDown, 1);
                // One press right on row 8 and one on row 9 must leave both shield and charge off.
                Press(Buttons.DPadRight, 1);
                Press(Buttons.DPadDown, 1);
                Press(Buttons.DPadRight, 1);
                Assert.False(Engine.Settings.ShieldOn || Engine.Settings.ChargeOn);
                Press(Buttons.DPadDown, 1);
                // Two presses left and two right end on Infinite, so the result does not depend on
                // the fuel level chosen before.
                Press(Buttons.DPadLeft, 2);
                Press(Buttons.DPadRight, 2);
                Assert.Equal(FuelLevels.Infinite, Engine.Settings.FuelLevel);

                // Battle shows maps in the map type row
                Press(Buttons.DPadUp, 10);
                Press(Buttons.DPadRight, 1);
                Assert.Equal(GameTypes.Battle, Engine.Settings.GameType);
                Press(Buttons.DPadDown, 3);
                Press(Buttons.DPadLeft, 3);
                // In Battle, row 3 offers maps: three presses left and two right give Bunkers.
                Press(Buttons.DPadRight, 2);
                Assert.Equal(Maps.Bunkers, Engine.Settings.Map);
            });
        }

        [Fact]
        public void PracticeAndSingleplayerPresetsGiveWayToTheShownSettingsOnTheWayBack()
        {
            TestGame.Do(() =>
            {
                Home();
                Press(Buttons.DPadRight, 1);
                // The settings showing for Battle are kept, so they can be checked again after
                // both presets are left.
                Settings shown = Engine.Settings;
                Press(Buttons.DPadRight, 1);
                // The practice preset: a Battle with no time limit (int.MaxValue), the Floor map
                // and a high item rate.
                Assert.Equal(new object[] { GameTypes.Battle, EndConditions.Time, int.MaxValue, Maps.Floor, ItemRates.High },
                    new object[] { Engine.Settings.GameType, Engine.Settings.EndCondition, Engine.Settings.TimeOrStock, Engine.Settings.Map, Engine.Settings.ItemRate });
                Settings practice = Engine.Settings;
                Press(Buttons.DPadRight, 1);
                // The singleplayer preset adds a respawn time of 3 and marks the engine as
                // singleplayer.
                Assert.Equal(new object[] { GameTypes.Race, EndConditions.Stock, 1, MapTypes.Hazardous, ItemRates.None, 3 },
                    new object[] { Engine.Settings.GameType, Engine.Settings.EndCondition, Engine.Settings.TimeOrStock, Engine.Settings.MapType, Engine.Settings.ItemRate, Engine.Settings.RespawnTime });
                Assert.True(Engine.IsSingleplayer);
                // Going back one step restores exactly the practice settings, and the singleplayer
                // preset leaves no player joined.
                Press(Buttons.DPadLeft, 1);
                Assert.Equal(practice, Engine.Settings);
                Assert.Equal(0, Engine.PlayersCount);
                Press(Buttons.DPadLeft, 1);
                // Going back once more gives settings equal to those kept before any preset,
                // compared by Assert.Equal through Settings' own equality.
                Assert.Equal(shown, Engine.Settings);
            });
        }

        [Fact]
        public void AudioSlidersSetTheSoundAndMusicVolume()
        {
            TestGame.Do(() =>
            {
                MenuBody body = Home();
                Press(Buttons.DPadDown, 11);
                // Both slider values are read before any press, so the expected volumes come from
                // whatever the sliders showed.
                int sound = Shown(body, 11).Value, music = Shown(body, 12).Value;
                Press(Buttons.DPadLeft, 1);
                Press(Buttons.DPadDown, 1);
                Press(Buttons.LeftThumbstickLeft, 2);
                // Each volume is its slider value over 100, e.g. a sound slider at 80 pressed left
                // once gives 0.79.
                Assert.Equal((sound - 1) / 100f, Engine.AudioPlayer.SoundVolumeSetting);
                Assert.Equal((music - 2) / 100f, Engine.AudioPlayer.MusicVolumeSetting);
                Engine.AudioPlayer.PlaySound("MenuOpen");
                Assert.True(Engine.AudioPlayer.IsPlaying("MenuOpen"));
            });
        }

        [Fact]
        public void HowToPlayPagesForwardAndFadesOutWhileThePadsLeaveTheMenuAlone()
        {
            TestGame.Do(() =>
            {
                MenuBody body = Home();
                MenuScene menu = (MenuScene)TestGame.Scene;
                Instructions instructions = Field<Instructions>(body, "instructions");
                Press(Buttons.DPadDown, 1);
                TestGame.Press(PlayerIndex.One, Buttons.A);
                for (int page = 1; page <= 5; page++)
                {
                    // Waits until page n's sprite is showing and has faded in past a quarter, then
                    // presses.
                    TestGame.StepUntil(() => instructions.Sprite == Engine.SpriteLibrary.Get("Menu/Instructions" + page) && instructions.Alpha >= 0.25f, 100, "page " + page);
                    // Advance is A, B or Start; the menu takes none of them while the page shows
                    TestGame.Press(PlayerIndex.One, new[] { Buttons.A, Buttons.B, Buttons.Start }[page % 3]);
                }
                TestGame.StepUntil(() => instructions.Alpha == 0f, 100, "the pages fading out");
                // After five presses the pages have faded out at stage 5; no one joined, the
                // production line did not stop, and the marker is still on row 1.
                Assert.Equal(5, instructions.Stage);
                Assert.Equal(0, Engine.PlayersCount);
                Assert.False(menu.IsProductionStop);
                Assert.Equal(new Point(0, 1), Marker(body));
            });
        }

        [Fact]
        public void HighscoreBoardShowsTheTenBestEachTimeTheMenuOpens()
        {
            TestGame.Do(() =>
            {
                TestGame.Loaded();
                // One point above the tenth entry (index 9) is enough to take a place among the
                // ten; the return value is that index.
                int place = Engine.OfferHighscore(new HighscoreEntry("Newcomer", 7, Engine.GetHighscore(9).Score + 1));
                Assert.InRange(place, 0, 9);
                // The menu is opened after the offer, so the board must show a table read when the
                // menu opens.
                MenuBody body = Home();
                TextArea<Inputs>[,] entries = Field<TextArea<Inputs>[,]>(body, "highscoreEntries");
                for (int i = 0; i < 10; i++)
                    Assert.Equal(Engine.GetHighscore(i).Name, entries[i, 0].Text);
                // Columns 0, 1 and 2 of a row hold the name, the middle number (7 here) and the
                // score.
                Assert.Equal("Newcomer 7 " + Engine.GetHighscore(place).Score, entries[place, 0].Text + " " + entries[place, 1].Text + " " + entries[place, 2].Text);

                // The board slides into view in singleplayer
                Press(Buttons.DPadRight, 3);
                TestGame.Step(100);
                Assert.All(entries.Cast<TextArea<Inputs>>(), e => Assert.True(e.Visible));
            });
        }

        [Fact]
        public void BStopsTheProductionLineItsCoresExplodeAndBRestartsIt()
        {
            TestGame.Do(() =>
            {
                MenuScene menu = TestGame.Menu();
                // Up to 2000 frames may pass before the arms finish a core, which is then a
                // MenuCore with at least one attachment.
                TestGame.StepUntil(() => menu.Entities<MenuCore>().Any(c => c.Attachments.Count > 0), 2000, "a core built by the arms");
                // Player three has never joined, but its B still stops the line.
                TestGame.Press(PlayerIndex.Three, Buttons.B);
                Assert.True(menu.IsProductionStop);
                // The cores must still be there after 195 frames and gone by frame 200 after the
                // stop.
                TestGame.Step(195);
                Assert.NotEmpty(menu.Entities<MenuCore>());
                TestGame.Step(5);
                Assert.Empty(menu.Entities<MenuCore>());

                // B restarts the line only after every MenuPart has fallen off.
                TestGame.StepUntil(() => menu.Entities<MenuPart>().Count == 0, 600, "the parts falling off");
                TestGame.Press(PlayerIndex.Three, Buttons.B);
                Assert.False(menu.IsProductionStop);
            });
        }

        [Fact]
        public void StartNeedsTwoPlayersForARaceThenClosesTheMenuIntoTheBattle()
        {
            TestGame.Do(() =>
            {
                MenuBody body = Home();
                TestGame.Press(PlayerIndex.One, Buttons.Start);
                Press(Buttons.DPadDown, 2);
                TestGame.Press(PlayerIndex.One, Buttons.A);
                TestGame.Step(10);
                // A CloseValue of −1 means the menu has not started closing: a race with one
                // player does not start.
                Assert.Equal(-1f, body.CloseValue);

                TestGame.Press(PlayerIndex.Two, Buttons.Start);
                TestGame.Press(PlayerIndex.One, Buttons.A);
                Tile<Inputs> getReady = Field<Tile<Inputs>>(body, "getReady");
                // With two players, A raises CloseValue to 1 within 150 frames, and every closer
                // is visible by then.
                TestGame.StepUntil(() => body.CloseValue >= 1f, 150, "the closers");
                Assert.All(Field<Tile<Inputs>[]>(body, "closers"), c => Assert.True(c.Visible));
                TestGame.StepUntil(() => TestGame.Scene is Battle, 200, "the battle");
                Assert.True(getReady.Alpha >= 1f);
                Settings s = Engine.Settings;
                // The tower's height is 15000 per minute of a time match or 10000 per stock, plus
                // 3000, e.g. Time with 1 gives 18000 and Stock with 3 gives 33000.
                Assert.Equal((s.EndCondition == EndConditions.Time ? 15000 : 10000) * s.TimeOrStock + 3000, TestGame.Scene.Height);
            });
        }

        [Fact]
        public void PracticeStartsWithOnePlayerButNotWithNone()
        {
            TestGame.Do(() =>
            {
                MenuBody body = Home();
                // Two presses right from Race choose practice, and two down reach the start row.
                Press(Buttons.DPadRight, 2);
                Press(Buttons.DPadDown, 2);
                TestGame.Press(PlayerIndex.One, Buttons.A);
                TestGame.Step(10);
                Assert.Equal(-1f, body.CloseValue);
                TestGame.Press(PlayerIndex.One, Buttons.Start);
                TestGame.Press(PlayerIndex.One, Buttons.A);
                // Once a single player has joined, practice starts closing.
                Assert.NotEqual(-1f, body.CloseValue);
            });
        }
    }
}
