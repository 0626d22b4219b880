/*
 * Creates the game engine, attaches virtual gamepads when the command-line arguments ask for them,
 * runs the game and disposes the engine afterwards.
 */
using VirtualPads;

namespace MeanMachines {
    /// <summary>
    /// Entry point of the game.
    /// </summary>
    internal static class Program {
        private static void Main(string[] args) {
            using (GameEngine engine = new GameEngine()) {
                if (VirtualGamePads.Requested(args))
                    VirtualGamePads.Attach(engine);
                engine.Run();
            }
        }
    }
}
