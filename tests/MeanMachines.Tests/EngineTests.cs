using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TALBETRA;
using VirtualPads;
using Xunit;

namespace MeanMachines.Tests
{
    /// <summary>The TALBETRA engine's own rules that the game's jobs rest on.</summary>
    public class EngineTests
    {
        /// <summary>
        /// Inputs of the test's own, so the handler is tested apart from the game's mapping.
        /// </summary>
        enum TestInputs { Fire, Jump }

        [Fact]
        public void TimerStoppedOrRestartedInsideItsAlarmKeepsThat()
        {
            TestGame.Do(() =>
            {
                var scene = NewScene(1000, 1000);
                var tile = new Tile<Inputs>(scene, Vector2.Zero);

                // FadeTo's looping timer stops itself in its Alarm once Alpha is the goal
                tile.FadeTo(0, 0.3f);
                // If Alpha starts at 1, steps of 0.3 take four frames: 0.7, 0.4, 0.1, then 0.
                Tick(scene, 4);
                Assert.Equal(0f, tile.Alpha);
                // Three more frames at 1 show the fade's timer has stopped; one still running
                // would pull Alpha back toward 0.
                tile.Alpha = 1;
                Tick(scene, 3);
                Assert.Equal(1f, tile.Alpha);

                // A one-shot timer started again in its Alarm (MineSpitter, Battle) fires again
                var fired = new List<long>();
                var oneShot = new Timer(tile);
                oneShot.Alarm += t => { fired.Add(scene.FrameNumber); if (fired.Count < 3) t.Start(2); };
                long start = scene.FrameNumber;
                oneShot.Start(2);
                Tick(scene, 10);
                // The first alarm comes one frame after Start(2), and each restart adds two
                // frames. After the third the alarm stops restarting, so ten frames give no
                // fourth.
                Assert.Equal(new[] { start + 1, start + 3, start + 5 }, fired);
            });
        }

        [Fact]
        public void HelpFunctionsReachTheirTargetExactlyAndShareOneAngleConvention()
        {
            // One step of 0.25 from 4 gives 4.25, with no overshoot and no easing.
            Assert.Equal(4.25f, HelpFunctions.MoveTowards(4f, 5f, 0.25f));
            // Equality is exact, so Lerp has to snap onto 100 rather than only come close.
            Assert.Equal(new Vector2(100, 0), HelpFunctions.Lerp(new Vector2(97, 0), new Vector2(100, 0), 0.1f, 5));

            // Turning takes the short way round and lands exactly on the target (TurretGun fires on ==)
            Assert.Equal(0.05f, HelpFunctions.PointAngleTowardsAngle(0.1f, MathHelper.TwoPi - 0.1f, 0.05f), 5);
            // Only 0.04 is left, which is less than the 0.075 step, so the result is the target
            // itself, compared exactly.
            Assert.Equal(MathHelper.TwoPi - 0.02f, HelpFunctions.PointAngleTowardsAngle(0.02f, MathHelper.TwoPi - 0.02f, 0.075f));

            // (cos a, -sin a): up the screen is a quarter turn
            Assert.Equal(MathHelper.PiOver2, HelpFunctions.Angle(Vector2.Zero, new Vector2(0, -10)), 5);
            Near(new Vector2(0, -10), HelpFunctions.GetPosition(Vector2.Zero, MathHelper.PiOver2, 10));
            // 2π - 0.1 is -0.1 wrapped, so it falls inside an interval that crosses zero.
            Assert.True(HelpFunctions.AngleInInterval(MathHelper.TwoPi - 0.1f, -0.5f, 0.5f));

            int[] items = Enumerable.Range(0, 20).ToArray();
            HelpFunctions.Shuffle(items);
            // Twenty items stay in order with a chance of 1 in 20!, so this does not fail by luck
            // in practice.
            Assert.NotEqual(Enumerable.Range(0, 20), items);
            Assert.Equal(Enumerable.Range(0, 20), items.OrderBy(x => x));
        }

        [Fact]
        public void InputHandlerGivesPressedDownReleasedOnTheirFramesForAnyMappedButtonUnlessConsumed()
        {
            TestGame.Do(() =>
            {
                var input = new InputHandler<TestInputs>(TestGame.Engine);
                input.Map(TestInputs.Fire, GamePadInputs.A);
                try
                {
                    // Pressed on the first frame the pad shows it, Down from the next one, Released on the first frame it is up
                    Assert.Equal("...", Frame(input, false));
                    Assert.Equal("P..", Frame(input, true));
                    // States are kept per player; player two's pad never pressed A.
                    Assert.Equal("...", State(input, TestInputs.Fire, PlayerIndex.Two));
                    Assert.Equal(".D.", Frame(input, true));
                    Assert.Equal(".DR", Frame(input, false));
                    Assert.Equal("...", Frame(input, false));

                    // Map adds a button to Fire and keeps A, as the "PD." below shows.
                    input.Map(TestInputs.Fire, GamePadInputs.TriggerRight);
                    input.Map(TestInputs.Jump, GamePadInputs.A);
                    VirtualGamePads.SetTrigger(PlayerIndex.One, true, 0.8f);
                    // The trigger at 0.8 alone counts as a fresh press of Fire.
                    Assert.Equal("P..", Frame(input, false));

                    // A pressed while the trigger is held: a new press of Fire, and of Jump
                    Assert.Equal("PD.", Frame(input, true));
                    // Passing true consumes the press, so the next read of Fire shows only Down.
                    // Jump keeps its own press until ConsumeAll.
                    Assert.True(input.Get(TestInputs.Fire, InputState.Pressed, PlayerIndex.One, true));
                    Assert.Equal(".D.", State(input, TestInputs.Fire));
                    Assert.Equal("P..", State(input, TestInputs.Jump));
                    input.ConsumeAll();
                    Assert.Equal("...", State(input, TestInputs.Jump));
                    // Consumption lasts one frame; A still held reads as Down again.
                    Assert.Equal(".D.", Frame(input, true));
                }
                finally
                {
                    // Pads are shared by every test, so held buttons must not outlive this one.
                    VirtualGamePads.ReleaseAll();
                }
            });
        }

        [Fact]
        public void SpriteLibraryCutsStripsIntoFramesWithBoundingBoxesAndOrigins()
        {
            TestGame.Do(() =>
            {
                TestGame.Loaded();
                var library = TestGame.Engine.SpriteLibrary;
                // Menu/MainButtons: 450x200 in 2 columns x 4 rows, origin in the middle of a frame
                Sprite buttons = library.Get("Menu/MainButtons");
                // Frames are 450/2 by 200/4 = 225x50, counted row by row from 0. Frame 3 is row 1,
                // column 1, at (225, 50). Frame 6 is row 3, column 0, at (0, 150).
                Assert.Equal(new Rectangle(225, 50, 225, 50), buttons.GetSourceRectangle(3));
                Assert.Equal(new Rectangle(0, 150, 225, 50), buttons.GetBoundingBox(6));
                // 225/2 gives 112 in whole pixels; a vertical flip keeps a centred origin.
                Assert.Equal(new Vector2(112, 25), buttons.GetOrigin(SpriteEffects.None));
                Assert.Equal(new Vector2(112, 25), buttons.GetOrigin(SpriteEffects.FlipVertically));

                // Player/Core 40x50, opaque in x 12-28, y 15-35: middle, end of that box; Turret 60x40 in colour 2: middle
                // moved 10 left, mirrored when flipped
                Sprite core = library.Get("Player/Core");
                Assert.Equal(new Vector2(20, 35), core.GetOrigin(SpriteEffects.None));
                Assert.True(core.ContainsPixel(20, 25, SpriteEffects.None) && !core.ContainsPixel(5, 25, SpriteEffects.None));
                Sprite turret = library.Get("Environment/Turret2");
                // Middle (30, 20), moved 10 left, gives (20, 20). Flipped, it mirrors to 60 - 20 =
                // 40.
                Assert.Equal(new Vector2(20, 20), turret.GetOrigin(SpriteEffects.None));
                Assert.Equal(new Vector2(40, 20), turret.GetOrigin(SpriteEffects.FlipHorizontally));

                // A path queued twice, in any case, is refused where it is queued, not on a loading thread
                var queue = new SpriteLibrary(TestGame.Engine);
                queue.LoadSprite("Menu/Body");
                // Paths are compared without case, so "menu/body" is the same path as "Menu/Body".
                Assert.Throws<System.InvalidOperationException>(() => queue.LoadSprite("menu/body"));
            });
        }

        [Fact]
        public void AttachedObjectsFollowTheirParent()
        {
            TestGame.Do(() =>
            {
                var scene = NewScene(1000, 1000);
                var parent = new Tile<Inputs>(scene, new Vector2(100, 100));
                var child = new Tile<Inputs>(scene, new Vector2(150, 100));
                parent.Attach(child);

                parent.Position = new Vector2(200, 100);
                // The child keeps its offset of (50, 0).
                Near(new Vector2(250, 100), child.Position);
                parent.Angle = MathHelper.PiOver2;
                // Under the (cos a, -sin a) convention a quarter turn takes (50, 0) to (0, -50),
                // giving (200, 50).
                Near(new Vector2(200, 50), child.Position);
                Assert.Equal(MathHelper.PiOver2, child.Angle, 5);
                parent.Scale = new Vector2(2, 2);
                // Scale 2 doubles the offset to (0, -100), giving (200, 0).
                Near(new Vector2(200, 0), child.Position);
                Assert.Equal(new Vector2(2, 2), child.Scale);

                // Moving the child itself gives it a new place on its parent
                parent.Angle = 0;
                parent.Scale = Vector2.One;
                // The new offset is (0, 30), so the parent at (300, 300) puts the child at (300,
                // 330).
                child.Position = new Vector2(200, 130);
                parent.Position = new Vector2(300, 300);
                Near(new Vector2(300, 330), child.Position);

                // A parent flipped horizontally mirrors its attachments
                child.Position = new Vector2(350, 300);
                parent.SpriteEffect = SpriteEffects.FlipHorizontally;
                // The offset (50, 0) mirrors to (-50, 0), giving x = 250.
                Near(new Vector2(250, 300), child.Position);
                Assert.Equal(SpriteEffects.FlipHorizontally, child.SpriteEffect);
                parent.Destroy();
                Assert.True(child.IsDestroyed);
            });
        }

        [Fact]
        public void SceneFindsEntitiesByTypeAndTheNearestOne()
        {
            TestGame.Do(() =>
            {
                var scene = NewScene(1000, 1000);
                var a = new Tile<Inputs>(scene, new Vector2(100, 100));
                var b = new Tile<Inputs>(scene, new Vector2(500, 500));
                var c = new Tile<Inputs>(scene, new Vector2(900, 900));
                var text = new TextArea<Inputs>(scene, new Vector2(110, 110));
                // Objects join the scene's lists only on an update.
                Tick(scene, 1);

                Assert.Equal(new GameObject<Inputs>[] { a, b, c, text }, scene.GetEntities(typeof(GameObject<Inputs>)));
                Assert.Equal(new[] { text }, scene.Entities<TextArea<Inputs>>());

                var here = new Vector2(120, 120);
                // The text at (110, 110) is about 14 away from here, and a at (100, 100) is about
                // 28, so the text wins among all objects.
                Assert.Same(text, scene.Nearest(here, typeof(GameObject<Inputs>)));
                Assert.Same(a, scene.Nearest(here, typeof(Tile<Inputs>)));
                // The third argument excludes a from the search.
                Assert.Same(b, scene.Nearest(here, typeof(Tile<Inputs>), a));
                Assert.Same(c, scene.Nearest(here, typeof(Tile<Inputs>), x => x.Position.X > 600));
                // Invisible objects are skipped by Nearest.
                a.Visible = false;
                Assert.Same(b, scene.Nearest(here, typeof(Tile<Inputs>)));

                // Destroyed objects leave the scene's lists on its next update
                b.Destroy();
                // Nearest already skips b, though it stays in the lists until the update.
                Assert.Same(c, scene.Nearest(here, typeof(Tile<Inputs>)));
                Tick(scene, 1);
                Assert.Equal(new[] { a, c }, scene.Entities<Tile<Inputs>>());

                // Objects removed, or cleaned up, before their first update are gone as well
                scene.Remove(new Tile<Inputs>(scene, here));
                var pending = new Tile<Inputs>(scene, here);
                scene.CleanUp();
                Assert.True(pending.IsDestroyed);
                Assert.Empty(scene.Components);
                Assert.Empty(scene.GetEntities(typeof(GameObject<Inputs>)));
            });
        }

        [Fact]
        public void ViewStaysInsideTheSceneAndZoomsOnlyBetweenFittingAndOne()
        {
            TestGame.Do(() =>
            {
                var scene = NewScene(1600, 8000);
                View<Inputs> view = scene.View;

                // As Battle starts: centred at the bottom, then zoomed out about the centre, the bottom kept in
                view.CenterLocation = new Vector2(800, 8000 - 360);
                // The screen is 1280x720 at zoom 1: (800 - 640, 7640 - 360).
                Assert.Equal(new Vector2(160, 7280), view.Location);
                view.Zoom = 0.85f;
                Assert.Equal(800f, view.CenterLocation.X, 3);
                // At zoom 0.85 the view is 720 / 0.85 ≈ 847 high, and its bottom stays on 8000.
                Assert.Equal(8000f, view.Location.Y + 720 / 0.85f, 2);

                view.Location = new Vector2(5000, -100);
                // x is clamped to 1600 - 1280 / 0.85 ≈ 94, and y to 0.
                Assert.Equal(new Vector2(1600 - 1280 / 0.85f, 0), view.Location);
                view.Location = new Vector2(-5, 9000);
                Assert.Equal(new Vector2(0, 8000 - 720 / 0.85f), view.Location);

                // Never further out than the scene fills the screen, never closer than 1
                view.Zoom = 0.1f;
                // The fitting zoom is 1280 / 1600 = 0.8, which makes the view 1600 by 720 / 0.8 =
                // 900.
                Assert.Equal(0.8f, view.Zoom);
                Assert.Equal(new Rectangle(0, (int)view.Location.Y, 1600, 900), view.Area);
                view.Zoom = 3;
                Assert.Equal(1f, view.Zoom);
            });
        }

        [Fact]
        public void TextAreaAlignsItsTextInsideItsAreaAndClipsOrScalesWhatOverflows()
        {
            TestGame.Do(() =>
            {
                var scene = NewScene(1000, 1000);
                SpriteFont font = TestGame.Engine.Content.Load<SpriteFont>("Fonts/Standard");
                var text = new TextArea<Inputs>(scene, new Vector2(100, 100)) { Size = new Vector2(300, 50), Text = "Mean" };

                // Drawn at Position with the (private) offset as origin
                text.HorizontalAlignment = HorizontalAlignments.Middle;
                text.VerticalAlignment = VerticalAlignments.Middle;
                // Centred in 300x50: the offset is half the text minus (150, 25).
                Assert.Equal(new Vector2(150, 25), font.MeasureString("Mean") / 2 - Field<Vector2>(text, "offset"));

                // Clip (HUD names): wrapped at the width, only the lines that fit in the height
                var name = new TextArea<Inputs>(scene, Vector2.Zero) { Size = new Vector2(115, 25), OverflowAction = OverflowActions.Clip, Text = "Mean Machines Robot Number One" };
                string shown = Field<string>(name, "text");
                // The clipped text must be a word-boundary prefix on one line, within 115 pixels.
                Assert.True(name.Text.StartsWith(shown + " ") && !shown.Contains('\n') && font.MeasureString(shown).X <= 115, shown);

                // Scale (highscore entries): shrunk to fit, still centred
                var entry = new TextArea<Inputs>(scene, Vector2.Zero) { Size = new Vector2(103, 25),
                    HorizontalAlignment = HorizontalAlignments.Middle, OverflowAction = OverflowActions.Scale, Text = "A very long player name" };
                var scale = Field<Vector2>(entry, "extraScale");
                Vector2 drawn = font.MeasureString(entry.Text) * scale;
                Assert.InRange(drawn.X, 100, 103);
                Assert.Equal(103 / 2f, (drawn / 2 - Field<Vector2>(entry, "offset") * scale).X, 3);

                // No room (no width to clip in, the default zero Size to scale into): the first line, unscaled
                var narrow = new TextArea<Inputs>(scene, Vector2.Zero) { Size = new Vector2(0, 10), OverflowAction = OverflowActions.Clip };
                // The timed task fails the test instead of hanging if clipping never ends with no
                // width.
                Assert.True(Task.Run(() => narrow.Text = "One" + System.Environment.NewLine + "Two").Wait(5000), "clipping ends");
                Assert.Equal("One", Field<string>(narrow, "text"));
                var unsized = new TextArea<Inputs>(scene, Vector2.Zero);
                // Scaling into the zero default Size must end as well.
                Assert.True(Task.Run(() => unsized.OverflowAction = OverflowActions.Scale).Wait(5000), "scaling ends");
            });
        }

        // A scene of its own, never shown; the audio player keeps its view
        static Scene<Inputs> NewScene(int width, int height)
        {
            TestGame.Loaded();
            View<Inputs> audioView = TestGame.Engine.AudioPlayer.View;
            var scene = new Scene<Inputs>(TestGame.Engine, width, height);
            TestGame.Engine.AudioPlayer.View = audioView;
            TestGame.Engine.Components.Remove(scene);
            return scene;
        }

        static void Tick(Scene<Inputs> scene, int frames)
        {
            for (int i = 0; i < frames; i++)
                scene.Update(new GameTime());
        }

        // Sets player one's A, updates the handler and gives Fire's state
        static string Frame(InputHandler<TestInputs> input, bool down)
        {
            VirtualGamePads.Set(PlayerIndex.One, Buttons.A, down);
            input.UpdateState();
            return State(input, TestInputs.Fire);
        }

        // "P", "D", "R" for Pressed, Down, Released, "." where not
        static string State(InputHandler<TestInputs> input, TestInputs which, PlayerIndex player = PlayerIndex.One)
        {
            // Relies on InputState ordering Pressed, Down, Released as 0, 1, 2.
            return string.Concat("PDR".Select((c, i) => input.Get(which, (InputState)i, player) ? c : '.'));
        }

        static void Near(Vector2 expected, Vector2 actual)
        {
            Assert.True(Vector2.Distance(expected, actual) < 0.01f, actual.ToString());
        }

        static T Field<T>(object owner, string name)
        {
            // Reads private fields by name, so renaming offset, text or extraScale breaks these
            // tests.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }
}
