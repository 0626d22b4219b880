/*
 * Intro scene on a 1200 by 800 area. It starts the intro music when shown, then waits to create
 * the instructions at stage 0 until the music is playing or the game does not control the media
 * player.
 */
using Microsoft.Xna.Framework;
using TALBETRA;

namespace MeanMachines.Scenes
{
    public class Intro : Scene<Inputs>
    {
        public GameEngine GameEngine { get; private set; }
        public Intro(GameEngine engine)
            : base(engine, 1200, 800)
        {
            // XNA uses row vectors, so the interface is scaled to 0.9 first and then shifted 100
            // units right.
            InterfaceTransformMatrix = Matrix.CreateScale(0.9f) * Matrix.CreateTranslation(100, 0, 0);
            GameEngine = engine;
        }

        public override void OnShowScene()
        {
            AudioPlayer.PlayMusic("Intro");
            base.OnShowScene();
        }

        /// <summary>
        /// This flag ensures the instructions object is created only once.
        /// </summary>
        bool startedShowing = false;
        public override void Update(GameTime gameTime)
        {
            if (!startedShowing)
            {
                // When another application owns the media player, the intro music cannot start, so
                // the scene does not wait for it.
                if (!Microsoft.Xna.Framework.Media.MediaPlayer.GameHasControl || Microsoft.Xna.Framework.Media.MediaPlayer.State == Microsoft.Xna.Framework.Media.MediaState.Playing)
                {
                    var instructions = new Objects.Instructions(this);
                    instructions.Stage = 0;
                    startedShowing = true;
                }
            }

            base.Update(gameTime);
        }
    }
}
