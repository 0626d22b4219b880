using MeanMachines.Scenes;
using Microsoft.Xna.Framework;
using TALBETRA;

namespace MeanMachines.Objects.Menu {
    /// <summary>
    /// A Core witch it's produced by the ProductionShips in the Menu Scene.
    /// </summary>
    public class MenuCore : Tile<Inputs>{
        private int index;
        /// <summary>
        /// The Namesindex.
        /// </summary>
        public int Index {
            get {
                return index;
            }
            private set {
                index = value;
            }
        }

        /// <summary>
        /// The Constructor
        /// </summary>
        /// <param name="scene">The scene where the core is located in.</param>
        /// <param name="position">Its position in the scene.</param>
        public MenuCore(Scene<Inputs> scene, Vector2 position)
            : base(scene, position) {
            Sprite = SpriteLibrary.Get("Player/Core");

            // The value is 0 to 3.
            Index = Engine.Random.Next(4);
        }

        /// <summary>
        /// Here the Core gets deleted, after it's leaving the visible area..
        /// </summary>
        /// <param name="gameTime">The gametime where the update is called.</param>
        public override void Update(GameTime gameTime) {
            // The check runs before the move, and base.Update still runs after Destroy in the same
            // update.
            if (Position.X > 1530)
                Destroy();
            
            // The core moves one pixel per update, so from X 0 it needs 1530 updates to reach the
            // removal check.
            if (!((MenuScene)Scene).IsProductionStop)
                Position += new Vector2(1f, 0f);
            
            base.Update(gameTime);
        }
    }
}
