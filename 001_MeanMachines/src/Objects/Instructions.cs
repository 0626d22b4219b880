/*
 * Shows a centred full-screen image sequence that serves both as the intro comic and as the menu's
 * instruction pages. Setting Stage drives everything: each stage fades the current image out,
 * swaps the sprite once it is invisible, and fades the new one in. In the Intro scene a frame
 * timer advances the stage on its own. Elsewhere, any of four players pressing Advance moves it on
 * once the image is at least a quarter visible. Stage 5 ends the sequence, going to the menu from
 * the intro or fading out together with the white backdrop otherwise.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TALBETRA;

namespace MeanMachines.Objects
{
    public class Instructions : Tile<Inputs>
    {
        /// <summary>
        /// This is the per-update change to alpha and to the white backdrop, so a full fade takes
        /// 40 updates.
        /// </summary>
        private const float FADE_SPEED = 0.025f;

        private int stage;
        public int Stage
        {
            get { return stage; }
            set
            {
                stage = value;
                // Values above 5 match no case and only store the number.
                switch (Stage)
                {
                    case 0:
                        FadeTo(1f, FADE_SPEED);
                        increaseWhite = true;
                        if (Scene is Scenes.Intro)
                        {
                            ChangeSprite("Comic1");
                            // Durations are counted in frames, as FrameRate times seconds, cast to
                            // int where the seconds are fractional.
                            nextStageTimer.Start((int)(GameEngine.FrameRate * 10.5f));
                        }
                        else
                        {
                            ChangeSprite("Menu/Instructions1");
                        }
                        break;
                    case 1:
                        if (Scene is Scenes.Intro)
                        {
                            ChangeSprite("Comic2");
                            nextStageTimer.Start(GameEngine.FrameRate * 13);
                        }
                        else
                        {
                            ChangeSprite("Menu/Instructions2");
                        }
                        break;
                    case 2:
                        if (Scene is Scenes.Intro)
                        {
                            ChangeSprite("Comic3");
                            nextStageTimer.Start(GameEngine.FrameRate * 7);
                        }
                        else
                        {
                            ChangeSprite("Menu/Instructions3");
                        }
                        break;
                    case 3:
                        if (Scene is Scenes.Intro)
                        {
                            ChangeSprite("Comic4");
                            nextStageTimer.Start((int)(GameEngine.FrameRate * 5.5f));
                        }
                        else
                        {
                            ChangeSprite("Menu/Instructions4");
                        }
                        break;
                    case 4:
                        if (Scene is Scenes.Intro)
                        {
                            ChangeSprite("Title");
                            nextStageTimer.Start(GameEngine.FrameRate * 7);
                        }
                        else
                        {
                            ChangeSprite("Menu/Instructions5");
                        }
                        break;
                    case 5:
                        if (Scene is Scenes.Intro)
                        {
                            this.GameEngine.GotoMenu();
                        }
                        else
                        {
                            FadeTo(0f, FADE_SPEED);
                            increaseWhite = false;
                        }
                        break;
                }
            }
        }

        private GameEngine gameEngine;
        public GameEngine GameEngine
        {
            get { return gameEngine; }
            private set { gameEngine = value; }
        }

        /// <summary>
        /// This is false while the old image fades out, which blocks Advance presses during a swap
        /// so one press cannot skip an unseen page.
        /// </summary>
        private bool fadingIn = true;

        private bool increaseWhite;
        /// <summary>
        /// This is the backdrop strength from 0 to 1, stepped by FADE_SPEED each update toward the
        /// direction set by increaseWhite.
        /// </summary>
        private float white;

        private Timer nextStageTimer;

        public Instructions(Scene<Inputs> scene)
            : base(scene, Vector2.Zero)
        {
            GameEngine = (GameEngine)Scene.Engine;

            nextStageTimer = new Timer(this);
            // Each alarm advances one stage. In the intro, that restarts this timer with the next
            // page's duration, chaining the comic until stage 5.
            nextStageTimer.Alarm += (Timer s) =>
            {
                Stage++;
            };

            InterfaceItem = true;

            // The image starts invisible and stays hidden until Stage is set to 0.
            Alpha = 0f;

            DepthValue = -950;
            Sprite = SpriteLibrary.Get("Menu/Instructions1");
        }

        protected override void OnSpriteChanged()
        {
            // The image is re-centred on every sprite change using its scaled frame size, so pages
            // of different sizes all sit in the middle.
            Position = new Vector2(
                Scene.Width / 2 - Sprite.FrameWidth * Scale.X / 2,
                Scene.Height / 2 - Sprite.FrameHeight * Scale.Y / 2
                );

            base.OnSpriteChanged();
        }

        private void ChangeSprite(string spritePath)
        {
            FadeTo(0f, FADE_SPEED);
            fadingIn = false;

            Timer timer = new Timer(this);
            timer.Alarm += (Timer s) =>
            {
                Sprite = SpriteLibrary.Get(spritePath);
                FadeTo(1f, FADE_SPEED);
                fadingIn = true;
            };
            // The delay is the number of updates the current alpha needs to reach zero at
            // FADE_SPEED: alpha 1 waits 40 updates, alpha 0.5 waits 20. Stage 0 swaps after a
            // single update because the image starts hidden.
            timer.Start(Stage == 0 ? 1 : (int)(Alpha / FADE_SPEED));
        }

        public override void UpdateBegin(GameTime gameTime)
        {
            if (Alpha >= 0.25f && fadingIn)
            {
                // Player indices 0 to 3 are checked in order, and the break keeps several
                // simultaneous presses from advancing more than one stage.
                for (int i = 0; i < 4; i++)
                {
                    if (Input.Get(Inputs.Advance, InputState.Pressed, (PlayerIndex)i))
                    {
                        Stage++;
                        break;
                    }
                }
            }
            // While the image is visible at all, every input is consumed so objects behind it do
            // not react.
            if (Alpha > 0f)
            {
                Input.ConsumeAll();
            }

            if (increaseWhite && white < 1f)
            {
                white += FADE_SPEED;
            }
            else if (!increaseWhite && white > 0f)
            {
                white -= FADE_SPEED;
            }

            base.UpdateBegin(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // The backdrop is drawn only outside the intro. It reaches 150 pixels past each side
            // of the scene, is at most 90% opaque, and sits a tiny depth offset from the image so
            // the two do not share a layer.
            if (!(Scene is Scenes.Intro))
            {
                Rectangle whiteFadeBox = new Rectangle(-150, 0, Scene.Width + 300, Scene.Height);
                SpriteBatch.DrawRectangleFilled(whiteFadeBox, new Color(1f, 1f, 1f, 0.9f * white), Depth + 0.000001f);
            }

            base.Draw(gameTime);
        }
    }
}
