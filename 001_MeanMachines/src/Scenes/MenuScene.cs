/*
 * Runs the menu's production line. A looping timer creates MenuCore objects at the left of the
 * conveyor and queues each one to all three RobotHand objects, while Update scrolls the tiled
 * conveyor belt and turns the gears. The productionStop flag is shared with the parts through
 * IsProductionStop. When any of four players presses SelfDestruct while menuBody.CloseValue is -1,
 * production stops, the hand queues are cleared and explosionTimer blows up every core. Production
 * restarts only after that timer has finished and no MenuPart remains, through another
 * SelfDestruct press. Progress is saved when the scene is shown and when it is hidden.
 */
using System.Linq;
using FarseerPhysics.Dynamics;
using MeanMachines.Objects;
using MeanMachines.Objects.Environment;
using MeanMachines.Objects.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Talbetra;
using TALBETRA;

namespace MeanMachines.Scenes {
    /// <summary>
    /// The Menuscene. In the backgroundive there are spaceships which are produced on an production line.
    /// The player can control his work by pausing production etc.
    /// in the foreground there is the actual menu, from which the game is controlled. chose your games, credits and so on
    /// </summary>
    public class MenuScene : PhysicScene<Inputs> {
        #region Variables
        RobotHand[] hands;

        bool productionStop;
        /// <summary>
        /// Is the production stopped or runs ?
        /// </summary>
        public bool IsProductionStop {
            get { return productionStop; }
            private set { productionStop = value; }
        }

        Background<Inputs> conveyorBelt;
        Tile<Inputs> productionText;
        Tile<Inputs>[] gears;
        Timer explosionTimer;

        MenuBody menuBody;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="engine">The GameEngine, where the scene was started.</param>
        /// <param name="width">The width of the View</param>
        /// <param name="height">The height of the View</param>
        public MenuScene(Engine<Inputs> engine, int width, int height) :
            base(engine, width, height) {
            hands = new RobotHand[3];
            gears = new Tile<Inputs>[2];

            // Both matrices use the same 0.9 scale and 100-unit right shift, so the interface and
            // the world line up.
            InterfaceTransformMatrix = Matrix.CreateScale(0.9f) * Matrix.CreateTranslation(100f, 0f, 0f);
            WorldTransformMatrix = Matrix.CreateScale(0.9f) * Matrix.CreateTranslation(100f, 0f, 0f);

            menuBody = new MenuBody(this);
            for (int i = 0; i < 3; i++) {
                hands[i] = new RobotHand(this, new Vector2(300 + 300 * i, 450));
                // Each hand gets a different offset: 0, 4 and 8.
                hands[i].WorkPartOffset = i * 4;
            }

            // The first core is created at once; the looping timer adds the later ones.
            CreateCore();

            Timer create = new Timer(this);
            create.Loop = true;
            // CreateCore checks productionStop itself, so the timer can keep looping while
            // production is stopped.
            create.Alarm += s => {
                CreateCore();
            };
            create.Start(300);

            conveyorBelt = new Background<Inputs>(this, "Menu/ConveyorBelt", Background<Inputs>.BackgroundOptions.TileHorizontal);
            // The start X of -(FrameWidth + 115) is the reference point Update uses to wrap the
            // scroll. The Area is widened by a frame width plus 300, so the tiling still covers
            // the view after the belt shifts.
            conveyorBelt.Position = new Vector2(-(conveyorBelt.Sprite.FrameWidth + 115), 725);
            conveyorBelt.Area = new Rectangle(0, 0, Width + conveyorBelt.Sprite.FrameWidth + 300, conveyorBelt.Sprite.FrameHeight);
            conveyorBelt.DepthValue -= 1;

            // Frame 0 means running, 1 means stopped and 2 means ready to restart, as Update sets
            // them.
            productionText = new Tile<Inputs>(this, menuBody.Position + new Vector2(793, 313));
            productionText.Sprite = SpriteLibrary.Get("Menu/ProductionTexts");
            productionText.DepthValue = menuBody.DepthValue - 2;

            for (int i = 0; i < 2; i++) {
                gears[i] = new Tile<Inputs>(this, menuBody.Position + new Vector2(200 + i * 70, 160 - i * 55));
                gears[i].Sprite = SpriteLibrary.Get("Menu/Gear");
                gears[i].DepthValue = i;
                gears[i].Angle = i * MathHelper.ToRadians(5);
            }

            // This timer does not loop; it is started only by a self-destruct press.
            explosionTimer = new Timer(this);
            explosionTimer.Alarm += s => {
                AudioPlayer.PlaySound("ProductionExplosion");

                foreach (MenuCore core in GetEntities<MenuCore>()) {
                    foreach (PhysicObject<Inputs> attachment in core.Attachments) {
                        // Attachments are made to fall and collide with everything before
                        // DetachAll, so they drop as loose debris.
                        attachment.Body.IgnoreGravity = false;
                        attachment.Body.CollidesWith = Category.All;
                    }

                    core.DetachAll();
                    // OwnerIndex.None means the explosion credits no player with damage dealt.
                    new Explosion(this, core.BoundingBox.Center.ToVector2(), OwnerIndex.None, 1.75f);
                    core.Destroy();
                }
            };

        }
        /// <summary>
        /// The same core is queued to every hand. Nothing is created while production is stopped.
        /// </summary>
        private void CreateCore() {
            if (!productionStop) {
                MenuCore core = new MenuCore(this, new Vector2(-165f, 765f));
                foreach (RobotHand hand in hands) {
                    hand.Enqueue(core);
                }
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// updates everything and changes the production state
        /// </summary>
        /// <param name="gameTime">GameTime</param>
        public override void Update(GameTime gameTime) {
            base.Update(gameTime);

            if (!productionStop) {
                if (menuBody.CloseValue == -1) {

                    // Players 0 to 3 are checked, and the loop breaks on the first press so the
                    // stop happens only once.
                    for (int i = 0; i < 4; i++) {
                        if (Input.Get(Inputs.SelfDestruct, InputState.Pressed, (PlayerIndex)i)) {
                            productionStop = true;
                            productionText.FrameIndex = 1;

                            foreach (RobotHand hand in hands) {
                                hand.ClearWorkQueue();
                            }

                            AudioPlayer.PlaySound("Warning");
                            AudioPlayer.PlaySound("Error");

                            explosionTimer.Start(200);

                            break;
                        }
                    }
                }
                conveyorBelt.Position += new Vector2(1f, 0f);
                // Wraps the scroll. With a FrameWidth of 200, the belt starts at -315, reaches
                // -115 after 200 updates, then jumps back to -315. Because the background tiles
                // horizontally, the jump does not show.
                if (conveyorBelt.Position.X - -(conveyorBelt.Sprite.FrameWidth + 115) >= conveyorBelt.Sprite.FrameWidth) {
                    conveyorBelt.Position -= new Vector2(conveyorBelt.Sprite.FrameWidth, 0f);
                }


                for (int i = 0; i < 2; i++) {
                    // Gear 0 turns +0.01 rad per update and gear 1 turns -0.01, so they turn in
                    // opposite directions.
                    gears[i].Angle += (1 - i * 2) / 100f;
                }

            } else {
                // Restart is allowed only after the explosion alarm has run and all MenuPart
                // debris is gone.
                if (!explosionTimer.IsRunning && GetEntities<MenuPart>().Count == 0) {
                    productionText.FrameIndex = 2;
                    for (int i = 0; i < 4; i++) {
                        if (Input.Get(Inputs.SelfDestruct, InputState.Pressed, (PlayerIndex)i)) {
                            productionStop = false;
                            productionText.FrameIndex = 0;
                            break;
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Saves progress when the scene is shown.
        /// </summary>
        public override void OnShowScene() {
            // Saving on both show and hide stores progress whenever the menu is entered or left.
            Engine.Save();
            base.OnShowScene();
        }

        /// <summary>
        /// Saves progress when the scene is hidden.
        /// </summary>
        public override void OnHideScene() {
            Engine.Save();
            base.OnHideScene();
        }
        #endregion
    }
}
