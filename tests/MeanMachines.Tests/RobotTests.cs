/*
 * Drives the real Battle scene through virtual gamepads and checks the robot: hovering, thrust and
 * fuel, aiming and firing, the charged beam and autofire, weapon pick-ups and switching, missiles,
 * mines, self-destruct, respawn, game over and power-ups. Each test runs on the game thread
 * through TestGame.Do and begins with StartBattle. StartBattle goes through TestGame.Menu, so
 * players and pads left by an earlier test on the shared engine are cleared first. Frames then
 * advance through Run, Until or Press, which all skip drawing. Tests that read pixels call
 * TestGame.Step directly so that frame is drawn.
 */
using System;
using System.Linq;
using MeanMachines.Objects;
using MeanMachines.Objects.Environment;
using MeanMachines.Objects.Player;
using MeanMachines.Objects.PowerUps;
using MeanMachines.Scenes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using VirtualPads;
using Xunit;

namespace MeanMachines.Tests
{
    /// <summary>The robot's controls, weapons, death and pick-ups in the real Battle scene.</summary>
    public class RobotTests
    {
        // Frames without their Draw (drawing under Xvfb takes nearly all the time); each test draws its last frame.
        static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                // SuppressDraw is called again before every frame because it covers only the frame
                // that follows it.
                TestGame.Engine.SuppressDraw();
                TestGame.Step(1);
            }
        }

        static void Until(Func<bool> condition, int maxFrames, string what)
        {
            // The condition is checked before each step, so no frame runs if it already holds. The
            // draw of every frame StepUntil runs is suppressed from inside the check.
            TestGame.StepUntil(() => { TestGame.Engine.SuppressDraw(); return condition(); }, maxFrames, what);
        }

        static void Press(PlayerIndex player, Buttons button)
        {
            // The button is held for one frame and released for one, so the game sees exactly one
            // new press.
            VirtualGamePads.Set(player, button, true);
            Run(1);
            VirtualGamePads.Set(player, button, false);
            Run(1);
        }

        /// <summary>A battle on the Floor map as the menu starts one, the rockets ejected early (A) and the robots settled.</summary>
        static Battle StartBattle(int players, int stock = 3, ItemRates items = ItemRates.None)
        {
            // Menu disconnects all four players and releases every pad, so each battle starts from
            // the same state.
            TestGame.Menu();
            // Settings is replaced whole, so changes a previous test made to fuel, charge or item
            // rate do not carry over. RespawnTime 2 is what the 2 * 60 frame check in the
            // self-destruct test measures.
            TestGame.Engine.Settings = new Settings { GameType = GameTypes.Battle, Map = Maps.Floor, EndCondition = EndConditions.Stock,
                TimeOrStock = stock, RespawnTime = 2, FuelLevel = FuelLevels.Normal, ItemRate = items };
            for (int i = 0; i < players; i++)
            {
                TestGame.Engine.ConnectPlayer((PlayerIndex)i);
                // With AutoFire off, only the explicit trigger presses and releases in the tests
                // fire shots.
                TestGame.Engine.GetPlayer((PlayerIndex)i).AutoFire = false;
            }
            TestGame.Engine.GotoBattle();
            Battle battle = (Battle)TestGame.Scene;
            // A is pulsed until exactly as many live cores exist as players, failing after 600
            // frames.
            Until(() => Eject(battle, players), 600, "the robots deployed");
            // Eject leaves A down on even frames, so it is released before the settling run.
            VirtualGamePads.ReleaseAll();
            // These 150 frames let the ejected robots fall and come to rest before the tests
            // measure their hover height.
            Run(150);
            return battle;
        }

        static bool Eject(Battle battle, int robots)
        {
            // A goes down on even frames and up on odd ones. Because the condition runs once per
            // frame, every pad sees a fresh press every two frames.
            for (int i = 0; i < 4; i++)
                VirtualGamePads.Set((PlayerIndex)i, Buttons.A, battle.FrameNumber % 2 == 0);
            return battle.Entities<Core>().Count(x => !x.IsDestroyed) == robots;
        }

        static Core Robot(Battle battle, PlayerIndex player)
        {
            // Destroyed cores are skipped, so after a respawn this returns the new robot. Single
            // throws if the player has no live core or more than one.
            return battle.Entities<Core>().Single(x => x.PlayerIndex == player && !x.IsDestroyed);
        }

        static PlayerPart[] Parts(Battle battle, Core robot)
        {
            // Parts are matched by Creator, so detached wreckage still counts. The self-destruct
            // test relies on this.
            return battle.Entities<PlayerPart>().Where(x => x.Creator == robot).ToArray();
        }

        [Fact]
        public void ThrustLiftsAndDrainsFuelHoverRefuelsStrafeTiltsWallsStop()
        {
            TestGame.Do(() =>
            {
                Battle battle = StartBattle(1);
                Core robot = Robot(battle, PlayerIndex.One);
                PlayerInformation info = battle.GetPlayerInformation(PlayerIndex.One);
                // Hovers just above the floor (which the lava must not sink)
                float floor = battle.Entities<HorizontalGround>().Min(x => x.BoundingBox.Top);
                // The settled height is the reference for the hover and fall-back checks below.
                float rest = robot.Position.Y;
                // The gap between the floor's top and the lowest part must be 0 to 48 pixels.
                Assert.InRange(floor - Parts(battle, robot).Max(x => x.BoundingBox.Bottom), 0, 48);
                Run(30);
                Assert.InRange(robot.Position.Y, rest - 3, rest + 3);

                VirtualGamePads.Set(PlayerIndex.One, Buttons.LeftThumbstickUp, true);
                Run(60);
                Assert.True(robot.Position.Y < rest - 40, "thrust lifts");
                // Settings.FuelLevel is changed while thrusting, so each 20-frame window checks
                // the drain rate at that level.
                foreach (FuelLevels level in new[] { FuelLevels.Normal, FuelLevels.Double, FuelLevels.Infinite })
                {
                    TestGame.Engine.Settings.FuelLevel = level;
                    float before = info.Fuel;
                    Run(20);
                    // The expected drain is 20 * FUEL_DRAIN divided by the level's integer value,
                    // and zero at Infinite. Equality holds to 4 decimal places.
                    Assert.Equal(level == FuelLevels.Infinite ? 0 : 20 * Balance.FUEL_DRAIN / (int)level, before - info.Fuel, 4);
                }

                // Falls back, hovers and refuels
                VirtualGamePads.Set(PlayerIndex.One, Buttons.LeftThumbstickUp, false);
                // After 150 frames without thrust, the robot must be back within 5 pixels of rest
                // and have at least 1 fuel.
                Run(150);
                Assert.InRange(robot.Position.Y, rest - 5, rest + 5);
                Assert.True(info.Fuel >= 1, "hovering refuels");

                // The fuel meter on its back: below a full tank its overflow bar stays as empty as at a full tank
                FuelMeter meter = battle.Entities<FuelMeter>().Single();
                var shown = new Color[2];
                // The fuel is set to 0.2, then 1.0. Step(1) draws that frame, so Pixel reads it
                // from the back buffer.
                for (int i = 0; i < 2; i++)
                {
                    info.Fuel = 0.2f + 0.8f * i;
                    TestGame.Step(1);
                    // The point 5 units below the meter is mapped through the view's world matrix
                    // into window coordinates.
                    shown[i] = TestGame.Pixel(Vector2.Transform(meter.Position + new Vector2(0, 5), battle.View.WorldMatrix));
                }
                Assert.Equal(shown[1], shown[0]);

                VirtualGamePads.Set(PlayerIndex.One, Buttons.LeftThumbstickRight, true);
                // Fifteen frames of strafing must tilt the robot by more than 0.05.
                Run(15);
                Assert.True(Math.Abs(robot.Angle) > 0.05f, "strafing tilts the robot");
                // After 200 more frames the robot must rest within 60 pixels of the right wall,
                // with its horizontal velocity near zero.
                Run(200);
                Assert.InRange(robot.BoundingBox.Right, battle.RightWallX - 60, battle.RightWallX);
                Assert.InRange(robot.Body.LinearVelocity.X, -0.05f, 0.05f);
                VirtualGamePads.ReleaseAll();
                // This single drawn step is the test's last frame.
                TestGame.Step(1);
            });
        }

        [Fact]
        public void StickAimsTriggerFiresTheMagazineIntoTheOtherRobot()
        {
            TestGame.Do(() =>
            {
                Battle battle = StartBattle(2);
                Core shooter = Robot(battle, PlayerIndex.One), target = Robot(battle, PlayerIndex.Two);
                PlayerInformation info = battle.GetPlayerInformation(PlayerIndex.One);
                // The result is +1 if the target is to the right and -1 if it is to the left.
                float side = Math.Sign(target.Position.X - shooter.Position.X);
                VirtualGamePads.SetStick(PlayerIndex.One, true, new Vector2(side, 0));
                Run(2);
                // The expected angle is 0 when aiming right and pi when aiming left. Both the
                // weapon and the Eye part must match.
                float aimed = side > 0 ? 0 : MathHelper.Pi;
                Assert.Equal(aimed, shooter.Weapon.Angle, 3);
                Assert.Equal(aimed, Parts(battle, shooter).OfType<Eye>().Single().Angle, 3);

                // Seven presses against a six-round magazine: six shots go out and the gun's
                // charge reaches 0.
                for (int i = 0; i < 7; i++)
                    Press(PlayerIndex.One, Buttons.RightTrigger);
                Assert.Equal(6, info.ProjectilesFired); // the seventh found the magazine empty
                Assert.Equal(0, info.WeaponCharges[0]);

                // Waits up to 120 frames for every bullet to hit or leave before the hit counters
                // are read.
                Until(() => battle.Entities<Bullet>().Count == 0, 120, "the bullets gone");
                // Index 1 of the per-opponent arrays is player Two.
                Assert.True(info.ProjectilesHit > 0 && info.DamageDealt[1] > 0 && info.PartsWrecked[1] > 0);
                Assert.Contains(Parts(battle, target), x => x.IsThrash);
                // The score must be exactly the sum of weighted hits, wrecked parts of player Two
                // and kills of player Two.
                Assert.Equal(Balance.BULLET_HIT_SCORE_GAIN * info.ProjectilesHit + Balance.REMOVE_PART_SCORE_GAIN * info.PartsWrecked[1]
                    + Balance.KILL_CORE_SCORE_GAIN * info.Kills[1], info.Score);

                // One bullet returns per BULLET_RELOAD_TIME, so six of them plus 2 frames of
                // margin refill the magazine to BULLETS_MAX.
                Run(6 * Balance.BULLET_RELOAD_TIME + 2);
                Assert.Equal(Balance.BULLETS_MAX, info.WeaponCharges[0]);
                VirtualGamePads.ReleaseAll();
                TestGame.Step(1);
            });
        }

        [Fact]
        public void ChargedBeamFiresOnReleaseAutofireWhileAiming()
        {
            TestGame.Do(() =>
            {
                Battle battle = StartBattle(1);
                PlayerInformation info = battle.GetPlayerInformation(PlayerIndex.One);
                TestGame.Engine.Settings.ChargeOn = true;
                VirtualGamePads.SetStick(PlayerIndex.One, true, new Vector2(0, 1));
                // With ChargeOn set, holding the trigger creates one bullet that grows from
                // START_SCALE instead of firing at once.
                VirtualGamePads.SetTrigger(PlayerIndex.One, true, 1);
                Run(1);
                Assert.Equal(Bullet.START_SCALE, battle.Entities<Bullet>().Single().Scale.X, 3);
                Run(200);
                // After 200 held frames the charge is full. Releasing the trigger fires a beam of
                // scale 1 and damage 15.
                VirtualGamePads.SetTrigger(PlayerIndex.One, true, 0);
                Run(1);
                Bullet beam = battle.Entities<Bullet>().Single();
                Assert.Equal(1f, beam.Scale.X, 3);
                Assert.Equal(15f, beam.Damage, 3);

                TestGame.Engine.Settings.ChargeOn = false;
                TestGame.Engine.GetPlayer(PlayerIndex.One).AutoFire = true;
                int fired = info.ProjectilesFired;
                // The trigger is released and only the stick is held. Autofire with a 15-frame
                // cooldown gives 3 or 4 shots in 60 frames, depending on where the cooldown stood.
                Run(60);
                Assert.InRange(info.ProjectilesFired - fired, 3, 4); // cooldown 15
                TestGame.Engine.GetPlayer(PlayerIndex.One).AutoFire = false;
                VirtualGamePads.ReleaseAll();
                TestGame.Step(1);
            });
        }

        [Fact]
        public void AmmoPickUpsBumpersSwitchMissilesAndMinesExplodeOnContact()
        {
            TestGame.Do(() =>
            {
                Battle battle = StartBattle(2);
                Core shooter = Robot(battle, PlayerIndex.One), target = Robot(battle, PlayerIndex.Two);
                PlayerInformation info = battle.GetPlayerInformation(PlayerIndex.One);
                // The ammo is spawned at the robot's center, so it is touched in the next frames
                // and the launcher is selected.
                new MissileAmmo(battle, shooter.BoundingBox.Center.ToVector2());
                Run(2);
                Assert.Equal(WeaponTypes.MissileLauncher, shooter.Weapon.WeaponType);
                Press(PlayerIndex.One, Buttons.RightShoulder); // no mines: skipped to the gun
                Assert.Equal(WeaponTypes.Normal, shooter.Weapon.WeaponType);
                new MineAmmo(battle, shooter.BoundingBox.Center.ToVector2());
                Run(2);
                // Charges are indexed gun, missiles, mines: 6 bullets, 3 missiles, 4 mines.
                Assert.Equal(new[] { 6, 3, 4 }, info.WeaponCharges);
                Assert.Equal(WeaponTypes.Mine, shooter.Weapon.WeaponType);
                // LeftShoulder while the mine is selected makes the missile launcher the secondary
                // weapon.
                Press(PlayerIndex.One, Buttons.LeftShoulder);
                Assert.Equal(WeaponTypes.MissileLauncher, info.SecondaryWeapon);

                VirtualGamePads.SetStick(PlayerIndex.One, true, new Vector2(Math.Sign(target.Position.X - shooter.Position.X), 0));
                Run(2);
                // LeftTrigger fires the secondary weapon: one missile leaves and its charges drop
                // from 3 to 2.
                Press(PlayerIndex.One, Buttons.LeftTrigger);
                Assert.Equal(2, info.WeaponCharges[1]);
                Assert.Single(battle.Entities<Missile>());
                // The missile must destroy the target within 30 frames, be destroyed itself, and
                // count as a kill of player Two.
                Until(() => target.IsDestroyed, 30, "the missile hit");
                Assert.All(battle.Entities<Missile>(), x => Assert.True(x.IsDestroyed));
                Assert.Equal(1, info.Kills[1]);

                // A mine laid against the floor goes off at once, taking its own robot along: no kill
                Press(PlayerIndex.One, Buttons.RightShoulder);
                // The stick is pointed down, so the mine is laid against the floor.
                VirtualGamePads.SetStick(PlayerIndex.One, true, new Vector2(0, -1));
                Run(2);
                Press(PlayerIndex.One, Buttons.LeftTrigger);
                Assert.Equal(3, info.WeaponCharges[2]);
                Until(() => shooter.IsDestroyed, 10, "the mine going off");
                Assert.All(battle.Entities<Mine>(), x => Assert.True(x.IsDestroyed));
                // The shooter's own death counts as destroyed but adds no kill, so the kill total
                // stays 1.
                Assert.Equal(1, info.Destroyed);
                Assert.Equal(1, info.Kills.Sum());
                VirtualGamePads.ReleaseAll();
                TestGame.Step(1);
            });
        }

        [Fact]
        public void TheLastSecondaryChargeGivesTheGunBack()
        {
            TestGame.Do(() =>
            {
                Battle battle = StartBattle(1);
                Core robot = Robot(battle, PlayerIndex.One);
                PlayerInformation info = battle.GetPlayerInformation(PlayerIndex.One);
                new MissileAmmo(battle, robot.BoundingBox.Center.ToVector2());
                // MissileAmmo gives three charges, so the three presses below use all of them.
                VirtualGamePads.SetStick(PlayerIndex.One, true, new Vector2(0, 1));
                Run(2);
                for (int i = 0; i < 3; i++)
                    Press(PlayerIndex.One, Buttons.LeftTrigger);
                Assert.Equal(0, info.WeaponCharges[1]);
                // Once the charges are gone, both the secondary weapon and the held weapon fall
                // back to Normal.
                Assert.Equal(WeaponTypes.Normal, info.SecondaryWeapon);
                Assert.Equal(WeaponTypes.Normal, robot.Weapon.WeaponType);
                VirtualGamePads.ReleaseAll();
                TestGame.Step(1);
            });
        }

        [Fact]
        public void SelfDestructWrecksTheRobotCostsStockAndScoreThenARocketComes()
        {
            TestGame.Do(() =>
            {
                Battle battle = StartBattle(2);
                Core robot = Robot(battle, PlayerIndex.One);
                PlayerInformation info = battle.GetPlayerInformation(PlayerIndex.One);
                Press(PlayerIndex.One, Buttons.B);
                // The robot must be destroyed within 70 frames of pressing B. Every part must be
                // wrecked and unjointed.
                Until(() => robot.IsDestroyed, 70, "the self-destruct");
                Assert.All(Parts(battle, robot), x => Assert.True(x.IsThrash && !x.IsJointed));
                // The score starts at 0, so the only change is the death penalty. Stock goes from
                // 3 to 2, and player Two gains nothing.
                Assert.Equal(-Balance.DEATH_SCORE_LOSS, info.Score);
                Assert.Equal(2, info.Stock);
                Assert.Equal(1, info.Selfdestructs);
                Assert.Equal(0, battle.GetPlayerInformation(PlayerIndex.Two).Score);
                TestGame.Step(1);

                long died = battle.FrameNumber;
                Until(() => battle.Entities<Rocket>().Count > 0, 200, "the new rocket");
                // RespawnTime 2 means about 120 frames at 60 per second, with 3 frames of
                // tolerance either way.
                Assert.InRange(battle.FrameNumber - died, 2 * 60 - 3, 2 * 60 + 3);
                // A is pulsed again until both players have a live robot.
                Until(() => Eject(battle, 2), 600, "the new robot");
                VirtualGamePads.ReleaseAll();
                TestGame.Step(1); // joins the scene before TestGame.Menu leaves it
            });
        }

        [Fact]
        public void TheLastStockLostEndsTheBattleWithoutARocket()
        {
            TestGame.Do(() =>
            {
                // With a stock of 1, a single self-destruct leaves player One with none.
                Battle battle = StartBattle(2, 1);
                Press(PlayerIndex.One, Buttons.B);
                Until(() => battle.IsGameOver, 70, "the game over");
                Assert.Equal(0, battle.GetPlayerInformation(PlayerIndex.One).Stock);
                // The surviving robot ascends, and over the next 200 frames no respawn rocket
                // appears.
                Assert.True(Robot(battle, PlayerIndex.Two).IsAscended);
                Run(200);
                Assert.Empty(battle.Entities<Rocket>());
                VirtualGamePads.ReleaseAll();
            });
        }

        [Fact]
        public void FuelCellAndArmorWorkOnTouchAShotSheepDropsAPowerUp()
        {
            TestGame.Do(() =>
            {
                Battle battle = StartBattle(1, 3, ItemRates.High);
                Core robot = Robot(battle, PlayerIndex.One);
                PlayerInformation info = battle.GetPlayerInformation(PlayerIndex.One);
                int parts = Parts(battle, robot).Length;
                // Fuel is lowered first, so the check below shows the fuel cell sets fuel to
                // FUEL_CELL_MAX_FUEL_MULTIPLIER.
                info.Fuel = 0.5f;
                new FuelCell(battle, robot.BoundingBox.Center.ToVector2());
                new Armor(battle, robot.BoundingBox.Center.ToVector2());
                Run(2);
                Assert.Equal(Balance.FUEL_CELL_MAX_FUEL_MULTIPLIER, info.Fuel);
                // Armor raises health to 6 and adds four parts. Both pick-ups are counted, and
                // none remain in the scene.
                Assert.Equal(6, robot.Health);
                Assert.Equal(parts + 4, Parts(battle, robot).Length);
                Assert.Equal(2, info.ItemsCollected);
                Assert.Empty(battle.Entities<PowerUp>());

                // The sheep is placed 200 units left of and 40 above the robot, and the robot aims
                // left.
                Sheep sheep = new Sheep(battle, robot.Position + new Vector2(-200, -40));
                VirtualGamePads.SetStick(PlayerIndex.One, true, new Vector2(-1, 0));
                Run(2);
                Press(PlayerIndex.One, Buttons.RightTrigger);
                Until(() => sheep.IsDestroyed, 60, "the sheep shot");
                // The battle was started with ItemRates.High. The shot sheep must leave a power-up
                // within one unit of where it died.
                Assert.Contains(battle.Entities<PowerUp>(), x => Vector2.Distance(x.Position, sheep.Position) < 1);
                VirtualGamePads.ReleaseAll();
                TestGame.Step(1);
            });
        }
    }
}
