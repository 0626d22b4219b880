namespace MeanMachines {
    /// <summary>
    /// Entry point of the game.
    /// </summary>
    internal static class Program {
        private static void Main(string[] args) {
            using (GameEngine engine = new GameEngine()) {
                engine.Run();
            }
        }
    }
}
