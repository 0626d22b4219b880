using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using MeanMachines.Scenes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TALBETRA;
using VirtualPads;

namespace MeanMachines.Tests
{
    /// <summary>
    /// The one real GameEngine of the test run, with the gamepad stand-in, stepped frame by frame on a thread of its own
    /// (the graphics context belongs to the thread that made it). Tests run their code on that thread through Do.
    /// </summary>
    public static class TestGame
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        static GameEngine engine;

        static TestGame()
        {
            // One background thread runs the queued actions one at a time, in order; being a
            // background thread, it does not keep the process alive.
            new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
        }

        static void Start()
        {
            // Content paths are relative to the working directory: the game's output folder
            string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            // The parent of the test output folder names the configuration, e.g.
            // bin/Release/net10.0 gives Release, so the game's output of the same configuration is
            // used.
            Directory.SetCurrentDirectory(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../001_MeanMachines/bin", configuration, "net10.0")));
            // A save folder per process, so parallel runs do not share saves.
            SaveFolder = Path.Combine(Path.GetTempPath(), "meanmachines-tests-" + Environment.ProcessId);
            // Set before the engine is created, so it is already in place during construction.
            Environment.SetEnvironmentVariable("EASYSTORAGE_ROOT", SaveFolder);
            engine = new GameEngine();
            // Frames are stepped by hand, without tying updates to the wall clock.
            engine.IsFixedTimeStep = false;
            VirtualGamePads.Attach(engine);
            // Input comes only from the virtual pads.
            VirtualGamePads.KeyboardEnabled = false;
            Step(1);
        }

        public static GameEngine Engine { get { return engine; } }
        public static string SaveFolder { get; private set; }

        /// <summary>Runs the action on the game's thread and waits for it; its exceptions are thrown here.</summary>
        public static void Do(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        // The engine is made on this thread on the first Do, since the graphics
                        // context belongs to the thread that made it.
                        if (engine == null)
                            Start();
                        action();
                    }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    // Set even after a failure, so the caller never waits forever.
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                error.Throw();
        }

        public static Scene<Inputs> Scene
        {
            // CurrentScene is not public, so it is read by reflection; renaming it breaks every
            // test.
            get { return (Scene<Inputs>)typeof(Engine<Inputs>).GetProperty("CurrentScene", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(engine); }
        }

        // What Game.Run does around each frame that RunOneFrame leaves out: the work other threads queued for this one
        static readonly MethodInfo runQueuedWork = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                // Pad state set before Step is seen in this frame's update.
                VirtualGamePads.PumpEvents(engine);
                engine.RunOneFrame();
                runQueuedWork.Invoke(null, null);
            }
        }

        /// <summary>The colour at a point of the window in the last frame drawn.</summary>
        public static Color Pixel(Vector2 point)
        {
            var pixel = new Color[1];
            // Reads the back buffer of the last drawn frame; the point is truncated to whole
            // pixels.
            engine.GraphicsDevice.GetBackBufferData(new Rectangle((int)point.X, (int)point.Y, 1, 1), pixel, 0, 1);
            return pixel[0];
        }

        /// <summary>Steps until the condition holds; fails after the given number of frames.</summary>
        public static void StepUntil(Func<bool> condition, int maxFrames, string what)
        {
            // The condition is checked before each step, maxFrames times; the frame after the last
            // step goes unchecked, and a maxFrames of 0 always throws.
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return;
                Step(1);
            }
            throw new TimeoutException("Not reached in " + maxFrames + " frames: " + what);
        }

        /// <summary>Presses and releases a button of a player's pad, a frame each.</summary>
        public static void Press(PlayerIndex player, Buttons button)
        {
            VirtualGamePads.Set(player, button, true);
            Step(1);
            VirtualGamePads.Set(player, button, false);
            Step(1);
        }

        /// <summary>Loads the game (sprites, sounds, save device) if that has not happened yet.</summary>
        public static void Loaded()
        {
            StepUntil(() => engine.DataLoaded, 3000, "loading and the save device");
        }

        /// <summary>The menu, with every player left and every pad released.</summary>
        public static MenuScene Menu()
        {
            Loaded();
            VirtualGamePads.ReleaseAll();
            // A test may have left the game paused.
            engine.Paused = false;
            for (int i = 0; i < 4; i++)
                engine.DisconnectPlayer((PlayerIndex)i);
            engine.GotoMenu();
            // Two frames for the switch to the menu to take effect before Scene is read.
            Step(2);
            return (MenuScene)Scene;
        }
    }
}
