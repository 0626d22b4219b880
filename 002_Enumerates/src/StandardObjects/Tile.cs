using Microsoft.Xna.Framework;

namespace TALBETRA
{
    /// <summary>
    /// A plain sprite object without physics.
    /// </summary>
    public class Tile<Inputs> : SpriteObject<Inputs>
    {
        public Tile(Scene<Inputs> scene, Vector2 position)
            : base(scene, position)
        {
        }
    }
}
