using Microsoft.Xna.Framework;
using TALBETRA;

namespace MeanMachines.Scenes {
    /// <summary>
    /// Scene, where the SELTARIX Logo is shown.
    /// </summary>
    public class VDScene : Scene<Inputs> {
        private Tile<Inputs> logo;
        
        private GameEngine gameEngine;
        /// <summary>
        /// The GameEngine
        /// </summary>
        public GameEngine GameEngine {
            get { return gameEngine; }
            private set { gameEngine = value; }
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="engine">The game engine, where the scene was loaded.</param>
        public VDScene(GameEngine engine)
            : base(engine, 1280, 720) {
            fadeIn = true;
            GameEngine = engine;

            Timer leave = new Timer(this);
            leave.Alarm += s => {
                GameEngine.GotoIntro();
            };
            // GotoIntro runs when the timer reaches 100, unless a player skips first.
            leave.Start(100);

            logo = new Tile<Inputs>(this, new Vector2(View.Width / 2, View.Height / 2));
            logo.Sprite = SpriteLibrary.Get("Logo");

            // The logo starts at zero size and grows in Update.
            logo.Scale = Vector2.Zero;
            
        }
        bool fadeIn;

        /// <summary>
        /// While loading we begin to play music, so that there won't be an delay when the Introscene starts.
        /// </summary>
        public override void OnShowScene() {
            // The logo sound starts as soon as the scene is shown.
            AudioPlayer.PlaySound("Logo");
            base.OnShowScene();
        }

        /// <summary>
        /// Updater
        /// </summary>
        /// <param name="gameTime">The GameTime when this update is called.</param>
        public override void Update(GameTime gameTime) {

            // Advance from any of the four players skips straight to the intro.
            for (int i = 0; i < 4; i++)
                if(GameEngine.Input.Get(Inputs.Advance, InputState.Pressed, (PlayerIndex)i))
                    GameEngine.GotoIntro();
            
            if (fadeIn) {
                // Growing 0.075 per update from zero passes 1.25 after 17 updates, at about 1.275.
                logo.Scale += new Vector2(0.075f);

                if (logo.Scale.X > 1.25f) {
                    fadeIn = false;
                }
            } else
                if(logo.Scale.X>1f)
                logo.Scale -= new Vector2(0.05f);

            base.Update(gameTime);
        }
    }
}
