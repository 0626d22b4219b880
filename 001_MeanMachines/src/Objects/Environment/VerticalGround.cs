using Microsoft.Xna.Framework;
using TALBETRA;

namespace MeanMachines.Objects.Environment {
    /// <summary>
    /// A vertical piece of ground.
    /// </summary>
    public class VerticalGround : Solid {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="scene">Battlescene</param>
        /// <param name="position">Position</param>
        public VerticalGround(MeanMachines.Scenes.Battle scene, Vector2 position)
            :base(scene, position) {
            Sprite = SpriteLibrary.Get("Environment/VerticalGround");
            // Depth drops by one for every 200 pixels above the scene bottom; for example, 400
            // above gives 300 - 2 = 298.
            DepthValue = 300 - (int)((Scene.Height - Position.Y) / 200f);
        }
    }
}
