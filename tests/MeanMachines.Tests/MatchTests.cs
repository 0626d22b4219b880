/*
 * Plays whole matches the way the menu starts them and checks what happens in them. Start writes
 * the engine's settings while the menu scene is showing, connects pads in order from
 * PlayerIndex.One, calls GotoBattle and steps one frame before casting the scene to Battle. Each
 * test then drives input through VirtualGamePads or TestGame.Press, advances time with
 * TestGame.Step and StepUntil, and reads entities and PlayerInformation from the battle. Robot and
 * Eject both read the battle's Core entities: a player counts as deployed once Robot finds a Core
 * for them. After each test, Dispose clears every virtual button and returns to the menu if a
 * Battle is still showing.
 */
using System.Linq;
using MeanMachines.Objects;
using MeanMachines.Objects.Environment;
using MeanMachines.Objects.Player;
using MeanMachines.Scenes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TALBETRA;
using VirtualPads;
using Xunit;

namespace MeanMachines.Tests
{
    /// <summary>Matches started as the menu starts them (settings, joined players, GotoBattle) and played on the pads.</summary>
    public class MatchTests : System.IDisposable
    {
        /// <summary>Leaves the match as the game does, its players still joined (Battle's clean-up reads them).</summary>
        public void Dispose()
        {
            // xUnit calls Dispose after every test on a fresh instance, so this clean-up runs
            // whether the test passed or failed, and it goes through TestGame.Do like the tests
            // themselves.
            TestGame.Do(() =>
            {
                // Released before anything else, so no button or stick a test left down (Eject's
                // last press, SetStick) carries into the menu or into the next test.
                VirtualGamePads.ReleaseAll();
                // Only a running Battle is left this way; tests that already ended on the menu are
                // left where they are.
                if (TestGame.Scene is Battle)
                    TestGame.Engine.GotoMenu();
            });
        }

        /// <summary>
        /// The defaults are an empty tower, the Floor map, no items, normal fuel and the shield on,
        /// so each test names only what it depends on.
        /// </summary>
        static Battle Start(GameTypes type, EndConditions end, int timeOrStock, int players, MapTypes mapType = MapTypes.Empty,
            Maps map = Maps.Floor, ItemRates itemRate = ItemRates.None, FuelLevels fuel = FuelLevels.Normal, bool shield = true)
        {
            GameEngine engine = TestGame.Engine;
            // Settings are written only after the menu scene is showing; GotoBattle reads them
            // from the engine.
            TestGame.Menu();
            engine.Settings.GameType = type;
            engine.Settings.EndCondition = end;
            engine.Settings.TimeOrStock = timeOrStock;
            engine.Settings.MapType = mapType;
            engine.Settings.Map = map;
            engine.Settings.ItemRate = itemRate;
            engine.Settings.FuelLevel = fuel;
            engine.Settings.ShieldOn = shield;
            // Pads join in order from zero: players = 2 connects PlayerIndex.One and
            // PlayerIndex.Two.
            for (int i = 0; i < players; i++)
                engine.ConnectPlayer((PlayerIndex)i);
            engine.GotoBattle();
            // One frame lets the scene change take effect before the cast, which throws
            // InvalidCastException if the scene is anything but a Battle.
            TestGame.Step(1);
            return (Battle)TestGame.Scene;
        }

        static Core Robot(Battle battle, PlayerIndex player)
        {
            // Casts the pad index straight to OwnerIndex, so this depends on the two enums sharing
            // numeric values. It returns null while that player's robot is still inside its
            // rocket.
            return battle.Entities<Core>().FirstOrDefault(c => c.Index == (OwnerIndex)player);
        }

        /// <summary>The players press the button (A, LT or RT: eject) until their rockets have deployed their robots.</summary>
        static void Eject(Battle battle, Buttons button, params PlayerIndex[] players)
        {
            // Fails after 400 steps with the given description if some listed player still has no
            // Core.
            TestGame.StepUntil(() =>
            {
                foreach (PlayerIndex player in players)
                    VirtualGamePads.Set(player, button, battle.FrameNumber % 2 == 0);
                return players.All(p => Robot(battle, p) != null);
            }, 400, "the robots out of their rockets");
            // The loop can stop on an even frame with the button still down, so every button is
            // released here.
            VirtualGamePads.ReleaseAll();
        }

        [Fact]
        public void RaceWithATimeLimitEndsWhenEveryRobotHasReachedTheGoal()
        {
            TestGame.Do(() =>
            {
                // Time is up at once: the goal and its pointer come instead of the tower
                Battle battle = Start(GameTypes.Race, EndConditions.Time, 0, 2);
                // A time limit of 0 destroys the countdown at once.
                Assert.True(battle.TimeLeft.IsDestroyed);
                Assert.NotNull(battle.Goal);
                Assert.Single(battle.GetEntities<GoalPointer>());

                // The rockets climb and deploy on their own, right under the goal
                TestGame.StepUntil(() => battle.IsGameOver, 500, "both robots at the goal");
                // Sorting the finish positions lets either player arrive first, as long as between
                // them they take First and Second.
                Assert.Equal(new[] { FinishPositions.First, FinishPositions.Second },
                    new[] { PlayerIndex.One, PlayerIndex.Two }.Select(p => battle.GetPlayerInformation(p).FinishPosition).OrderBy(f => f));
                Assert.Single(battle.GetEntities<Scoreboard>());
            });
        }

        [Fact]
        public void RaceWithStockClimbsWithTheLeaderUntilTheLavaTakesTheOthersLastRobot()
        {
            TestGame.Do(() =>
            {
                // Infinite fuel lets player one hold thrust for all of the 900 frames without
                // running dry.
                Battle battle = Start(GameTypes.Race, EndConditions.Stock, 1, 2, fuel: FuelLevels.Infinite);
                Eject(battle, Buttons.A, PlayerIndex.One, PlayerIndex.Two);
                // Y grows downward, so a smaller Top or lava Y further on means the view or the
                // lava has moved up.
                int viewTop = battle.View.Area.Top;
                float lava = battle.Lava.Position.Y;

                // Player one flies up: the view and the lava follow, the floor sinks and player two falls in
                VirtualGamePads.SetStick(PlayerIndex.One, false, Vector2.UnitY);
                TestGame.StepUntil(() => battle.IsGameOver, 900, "player two in the lava");
                VirtualGamePads.ReleaseAll();
                // Both the view and the lava must have risen more than 50 pixels from where they
                // started.
                Assert.True(battle.View.Area.Top < viewTop - 50);
                Assert.True(battle.Lava.Position.Y < lava - 50);
                PlayerInformation two = battle.GetPlayerInformation(PlayerIndex.Two);
                // With a stock of 1, one fall into the lava counts one Scorched and leaves a stock
                // of 0, which ends the match.
                Assert.Equal(new[] { 1, 0 }, new[] { two.Scorched, two.Stock });
                Assert.Equal(0, battle.GetPlayerInformation(PlayerIndex.One).Deaths);
            });
        }

        [Theory]
        [InlineData(MapTypes.Empty)]
        [InlineData(MapTypes.Simple)]
        public void RaceTowerHasNoHazardsBelowStandard(MapTypes mapType)
        {
            TestGame.Do(() =>
            {
                Battle battle = Start(GameTypes.Race, EndConditions.Stock, 1, 2, mapType);
                // Ten frames give the tower time to be built before its solids are counted.
                TestGame.Step(10);
                int floor = battle.Height - 100;
                // With Empty, every HorizontalGround is at Height − 100. With Simple, the
                // comparison with false needs at least one ground somewhere else.
                Assert.Equal(mapType == MapTypes.Empty, battle.GetEntities<HorizontalGround>().All(g => g.Position.Y == floor));
                // Neither map type may place turrets or mine spitters.
                Assert.Empty(battle.GetEntities<TurretBase>());
                Assert.Empty(battle.GetEntities<MineSpitter>());
            });
        }

        [Fact]
        public void BattleDropsSheepByItemRateAndEndsWithTheLastRobotStanding()
        {
            TestGame.Do(() =>
            {
                Battle battle = Start(GameTypes.Battle, EndConditions.Stock, 1, 2, map: Maps.Bunkers, itemRate: ItemRates.High);

                // A high item rate drops a sheep every ten seconds; the rockets deploy on their own meanwhile
                TestGame.StepUntil(() => battle.GetEntities<Sheep>().Count > 0, 700, "a sheep");
                // The first sheep must appear within two frames of frame 600, ten seconds at 60
                // frames per second.
                Assert.InRange(battle.FrameNumber, 10 * 60, 10 * 60 + 2);
                Assert.NotNull(Robot(battle, PlayerIndex.One));

                // B self-destructs player two; with a stock of 1 that alone ends the match.
                TestGame.Press(PlayerIndex.Two, Buttons.B);
                TestGame.StepUntil(() => battle.IsGameOver, 120, "player two self-destructed");
                Assert.Equal(1, battle.GetPlayerInformation(PlayerIndex.Two).Selfdestructs);
                Assert.Equal(0, battle.GetPlayerInformation(PlayerIndex.One).Deaths);
            });
        }

        /// <summary>
        /// Each row gives a map and its expected counts of floors and walls, e.g. Bunkers gives 12
        /// HorizontalGround and 4 VerticalGround, and Void gives none of either.
        /// </summary>
        [Theory]
        [InlineData(Maps.Platforms, 10, 0)]
        [InlineData(Maps.Floor, 12, 0)]
        [InlineData(Maps.Bunkers, 12, 4)]
        [InlineData(Maps.Void, 0, 0)]
        public void BattleArenaIsLaidOutForTheMap(Maps map, int grounds, int walls)
        {
            TestGame.Do(() =>
            {
                Battle battle = Start(GameTypes.Battle, EndConditions.Time, 1, 2, map: map);
                TestGame.Step(10);
                Assert.Equal(grounds, battle.GetEntities<HorizontalGround>().Count);
                Assert.Equal(walls, battle.GetEntities<VerticalGround>().Count);
            });
        }

        [Fact]
        public void PracticeHasNoTimeLimitADummyRobotAndAlwaysASheep()
        {
            TestGame.Do(() =>
            {
                // int.MaxValue on a time match with one player is the practice preset (MenuTests
                // checks that the menu sets these values). The shield is off here so the dummy can
                // be checked for having none.
                Battle battle = Start(GameTypes.Battle, EndConditions.Time, int.MaxValue, 1, map: Maps.Floor, itemRate: ItemRates.High, shield: false);
                TestGame.Step(1);
                // Under practice the countdown is never created at all (null), unlike the race
                // above, where it exists and is destroyed.
                Assert.Null(battle.TimeLeft);
                // The dummy is the only Core with no owner; Single throws if there is none or more
                // than one.
                Core dummy = battle.Entities<Core>().Single(c => c.Index == OwnerIndex.None);
                Assert.DoesNotContain(battle.Entities<Shield>(), s => s.Creator == dummy);

                Sheep sheep = (Sheep)battle.GetEntities<Sheep>().Single();
                // Two frames after the sheep is destroyed, exactly one sheep must exist again, and
                // it must be a different object.
                sheep.Destroy();
                TestGame.Step(2);
                Assert.Single(battle.GetEntities<Sheep>());
                Assert.DoesNotContain(sheep, battle.GetEntities<Sheep>());
            });
        }
        [Fact]
        public void SingleplayerTowerIsSeededAndTheOneLifeEndsTheMatch()
        {
            TestGame.Do(() =>
            {
                // The menu's singleplayer settings; the tower is the same every time
                Battle battle = Start(GameTypes.Race, EndConditions.Stock, 1, 1, MapTypes.Hazardous);
                // Tower snapshots every solid; it is compared with a second battle at the end of
                // the test.
                string tower = Tower(battle);

                // Out of the rocket too early, above the rising lava
                Eject(battle, Buttons.A, PlayerIndex.One);
                TestGame.StepUntil(() => battle.IsGameOver, 200, "the robot in the lava");
                Assert.Equal(1, battle.GetPlayerInformation(PlayerIndex.One).Scorched);
                // Start goes through the menu again and builds a new battle; equal strings mean
                // the same solids, in the same order, at the same positions.
                Assert.Equal(tower, Tower(Start(GameTypes.Race, EndConditions.Stock, 1, 1, MapTypes.Hazardous)));
            });
        }

        [Fact]
        public void SingleplayerRobotHoldingThrustOutclimbsTheLavaOnAFullTank()
        {
            TestGame.Do(() =>
            {
                Battle battle = Start(GameTypes.Race, EndConditions.Stock, 1, 1, MapTypes.Hazardous);
                // No eject button is pressed here; the rocket deploys the robot on its own.
                TestGame.StepUntil(() => Robot(battle, PlayerIndex.One) != null, 600, "the robot out of its rocket");
                Core robot = Robot(battle, PlayerIndex.One);
                // Lava GroundHeight minus the robot's Y is how far the robot is above the lava; a
                // larger value is a bigger lead.
                float gap = battle.Lava.GroundHeight - robot.Position.Y;
                VirtualGamePads.Set(PlayerIndex.One, Buttons.LeftThumbstickUp, true);
                // Steps 1 / Balance.FUEL_DRAIN frames, truncated to a whole number, e.g. a drain
                // of 0.004 would give 250 frames; this is the span the test name ties to a full
                // tank.
                TestGame.Step((int)(1 / Balance.FUEL_DRAIN));
                Assert.True(battle.Lava.GroundHeight - robot.Position.Y > gap + 100, "the robot gains height on the lava");
            });
        }

        static string Tower(Battle battle)
        {
            // Joins each Solid's type name with its Vector2 text in entity order, so both the
            // order and the exact float positions must match for two towers to compare equal.
            return string.Join(" ", battle.GetEntities<Solid>().Select(s => s.GetType().Name + s.Position));
        }

        [Fact]
        public void RocketsFlyInAreSteeredAndDeployTheWholeRobot()
        {
            TestGame.Do(() =>
            {
                Battle battle = Start(GameTypes.Battle, EndConditions.Time, 1, 2);
                // Player one's rocket is found by its OwnerIndex before any robot exists.
                Rocket rocket = battle.Entities<Rocket>().Single(r => r.Index == OwnerIndex.One);
                Vector2 start = rocket.Position;
                // Stick to the left; the rocket must still climb more than 20 pixels and also
                // drift more than 5 pixels sideways in 60 frames.
                VirtualGamePads.SetStick(PlayerIndex.One, false, -Vector2.UnitX);
                TestGame.Step(60);
                VirtualGamePads.ReleaseAll();
                Assert.True(rocket.Position.Y < start.Y - 20);
                Assert.True(System.Math.Abs(rocket.Position.X - start.X) > 5);

                // Each player ejects with a different trigger, so RightTrigger and LeftTrigger are
                // both checked as eject buttons.
                Eject(battle, Buttons.RightTrigger, PlayerIndex.One);
                Eject(battle, Buttons.LeftTrigger, PlayerIndex.Two);
                foreach (PlayerIndex player in new[] { PlayerIndex.One, PlayerIndex.Two })
                {
                    Core core = Robot(battle, player);
                    // Takes every PlayerPart whose Creator is this player's core, groups them by
                    // type name in sorted order and adds "*count" to any group with more than one,
                    // so each robot needs nine plain PlayerParts plus one Eye, Shield, Thruster
                    // and Weapon.
                    Assert.Equal("Eye PlayerPart*9 Shield Thruster Weapon", string.Join(" ", battle.Entities<PlayerPart>()
                        .Where(p => p.Creator == core).GroupBy(p => p.GetType().Name).OrderBy(g => g.Key)
                        .Select(g => g.Key + (g.Count() > 1 ? "*" + g.Count() : ""))));
                }
            });
        }

        [Fact]
        public void TurretsShootAtTheNearestRobotAndMineSpittersThrowMines()
        {
            TestGame.Do(() =>
            {
                // Practice's dummy robot; a turret above it and a mine spitter, placed as the tower's parts place them
                Battle battle = Start(GameTypes.Battle, EndConditions.Time, int.MaxValue, 1);
                Core dummy = battle.Entities<Core>().Single(c => c.Index == OwnerIndex.None);
                // The constructor's result is not kept; the turret is found later through the
                // battle's entities. It is placed 300 pixels above the dummy, with Y decreasing
                // upward.
                new TurretBase(battle, dummy.Position - new Vector2(0, 300)) { Angle = -MathHelper.PiOver2 };
                new MineSpitter(battle, new Vector2(400, 400));
                // Waits for the first bullet; by then the gun must be aimed and the spitter must
                // have thrown at least one mine.
                TestGame.StepUntil(() => battle.GetEntities<Bullet>().Count > 0, 200, "a turret's bullet");

                TurretGun gun = battle.Entities<TurretGun>().Single();
                // The precision of 1 compares the two angles rounded to one decimal place,
                // measured from the gun to the centre of the dummy's bounding box.
                Assert.Equal(HelpFunctions.Angle(gun.Position, dummy.BoundingBox.Center.ToVector2()), gun.Angle, 1);
                Assert.NotEmpty(battle.GetEntities<Mine>());
            });
        }

        [Fact]
        public void HudShowsTheCountdownAndEachPlayersNameScoreAndAmmo()
        {
            TestGame.Do(() =>
            {
                Battle battle = Start(GameTypes.Race, EndConditions.Time, 1, 2);
                // About 1.5 seconds in at 60 frames per second, 58.5 seconds remain, shown as
                // 00:58.
                TestGame.Step(90);
                Assert.Equal("00:58", battle.TimeLeft.Text);

                PlayerInformation one = battle.GetPlayerInformation(PlayerIndex.One);
                // Score and mine charges are written straight into PlayerInformation; the 60
                // frames that follow let the HUD show the new values.
                one.Score = 42;
                one.WeaponCharges[(int)WeaponTypes.Mine] = 3;
                TestGame.Step(60);
                HUD hud = battle.Entities<HUD>().Single(h => h.Info == one);
                Assert.Equal(new[] { "Player 1", "42" }, hud.Attachments.OfType<TextArea<Inputs>>().Select(t => t.Text));
                // Each visible item box gives its text and each hidden box gives null: the first
                // box shows 6, which the test never set, the second is hidden, and the mine box
                // shows the 3 written above.
                Assert.Equal(new[] { "6", null, "3" }, hud.Attachments.OfType<HUDItemBox>()
                    .Select(b => b.Visible ? b.Attachments.OfType<TextArea<Inputs>>().Single().Text : null));

                // The fuel gauge's overflow bar keeps its empty left end below a full tank
                var end = new Color[2];
                for (int i = 0; i < 2; i++)
                {
                    // Fuel is half a tank on the first pass and exactly full on the second.
                    one.Fuel = 0.5f + 0.5f * i;
                    TestGame.Step(1);
                    // Offset (12, 26) from the sprite's top-left corner, scaled like the HUD, then
                    // mapped through the interface matrix to the screen pixel that is sampled.
                    end[i] = TestGame.Pixel(Vector2.Transform(hud.Position + (new Vector2(12, 26) - hud.Sprite.GetOrigin(SpriteEffects.None)) * hud.Scale,
                        battle.InterfaceTransformMatrix));
                }
                // The same colour at a half and at a full tank means that end of the bar does not
                // change below full.
                Assert.Equal(end[1], end[0]);
            });
        }
    }
}
