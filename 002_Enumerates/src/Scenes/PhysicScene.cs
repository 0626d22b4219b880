/*
 * Scene that owns a Farseer World with a gravity vector of (0, 2) and advances it once per scene
 * update, before the base scene logic runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
namespace TALBETRA {
    public class PhysicScene<Inputs> : Scene<Inputs> {
        private World world;
        public World World { get { return world; } private set { world = value; } }
        /// <summary>
        /// Orthographic projection spanning the viewport in simulation units, with y growing
        /// downward because top is 0 and bottom is the viewport height.
        /// </summary>
        private Matrix SimProjection;
        private Matrix SimView;

        public PhysicScene(Engine<Inputs> engine, int width, int height)
            : base(engine, width, height) {
                FarseerPhysics.Settings.EnableDiagnostics = true;
                World = new World(new Vector2(0, 2));
                SimProjection = Matrix.CreateOrthographicOffCenter(0, ConvertUnits.ToSimUnits(Engine.GraphicsDevice.Viewport.Width), ConvertUnits.ToSimUnits(Engine.GraphicsDevice.Viewport.Height), 0, 0, 1);
                SimView = Matrix.Identity;
        }
        public override void Update(GameTime gameTime) {
            // Each step is two frames long: at a FrameRate of 60, every call advances the world by
            // 2/60, about 0.033 seconds.
            World.Step(1.0f / Engine.FrameRate * 2);
            base.Update(gameTime);
        }
    }
}
