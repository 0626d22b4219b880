/*
 * Game object drawn from a Sprite frame: it advances the frame index from an accumulating speed,
 * rebuilds a transformation matrix and bounding box from origin, frame, scale, angle and position,
 * and draws the current frame with SpriteBatch. Turning IgnoreTransformationUpdates off in the
 * constructor enables the bounding box and attachment updates that the base class suppressed
 * during its own construction.
 */
using Microsoft.Xna.Framework;

namespace TALBETRA
{
    public class SpriteObject<Inputs> : GameObject<Inputs>
    {
        /// <summary>Step a frame for values that ease towards a goal</summary>
        protected const float UPDATE_SPEED = 0.1f;

        #region Sprite

        private Sprite sprite = null;
        /// <summary>Sets or gets Entity's Image</summary>
        public Sprite Sprite
        {
            get { return sprite; }
            set
            {
                // The setter always raises SpriteChanged, and it does so before the bounding box
                // update, so handlers see the previous BoundingBox.
                sprite = value;
                OnSpriteChanged();
            }
        }
        public event GameObjectEventHandler SpriteChanged;
        protected virtual void OnSpriteChanged()
        {
            if (SpriteChanged != null)
                SpriteChanged(this);
            UpdateBoundingBox();
        }
        #endregion

        #region FrameIndex
        private int frameIndex;
        /// <summary>Index of Entity's current frame</summary>
        public int FrameIndex
        {
            get { return frameIndex; }
            set
            {
                // There is no range check here; the bounding box is recalculated before the hook
                // runs.
                frameIndex = value;
                UpdateBoundingBox();
                OnFrameIndexChange();
            }
        }
        protected virtual void OnFrameIndexChange() { }
        #endregion

        #region FrameSpeed
        private float frameSpeed;
        /// <summary>Speed of animation</summary>
        public float FrameSpeed
        {
            get { return frameSpeed; }
            set
            {
                frameSpeed = value;
                OnFrameSpeedChange();
            }
        }
        protected virtual void OnFrameSpeedChange() { }

        /// <summary>
        /// Fractional progress towards the next frame.
        /// </summary>
        private float frameCounter;
        #endregion

        #region Transformation
        private Matrix transformation;
        /// <summary>Entity's Transformation Matrix</summary>
        public Matrix Transformation
        {
            get { return transformation; }
            protected set { transformation = value; }
        }
        #endregion


        #region Constructor
        public SpriteObject(Scene<Inputs> scene, Vector2 position)
            : base(scene, position)
        {
            // Runs after the base constructor has set Position with updates off, so no bounding
            // box exists until the next transformation change.
            IgnoreTransformationUpdates = false;
        }
        #endregion


        private bool checkForCollisions = true;

        public override void UpdateBegin(GameTime gameTime)
        {

            // For example, FrameSpeed 0.25 advances one frame every fourth call and wraps to 0
            // after the last frame; at most one frame advances per call.
            if (Sprite != null && FrameSpeed > 0 && Sprite.Frames > 1)
            {
                frameCounter += FrameSpeed;
                if (frameCounter >= 1)
                {
                    frameCounter--;
                    int newFrameIndex = FrameIndex + 1;
                    if (newFrameIndex < 0)
                        FrameIndex = Sprite.Frames - 1;
                    else if (newFrameIndex >= Sprite.Frames)
                        FrameIndex = 0;
                    else
                        FrameIndex = newFrameIndex;
                }
            }
            base.UpdateBegin(gameTime);
        }

        /// <summary>
        /// Shifts the frame's sprite-sheet coordinates so that the origin lands at (0,0), then
        /// scales, rotates by DrawAngle and moves to Position, the same transform Draw applies. The
        /// frame's own bounding box is transformed with it, and without a Sprite BoundingBox keeps
        /// its previous value.
        /// </summary>
        protected override void NewBoundingBox()
        {
            if (Sprite != null)
            {
                Transformation =
                    Matrix.CreateTranslation(
                    new Vector3(
                        -Sprite.GetOrigin(SpriteEffect).X - Sprite.GetSourceRectangle(FrameIndex).X,
                        -Sprite.GetOrigin(SpriteEffect).Y - Sprite.GetSourceRectangle(FrameIndex).Y,
                        0)) *
                    Matrix.CreateScale(new Vector3(Scale, 1)) *
                    Matrix.CreateRotationZ(DrawAngle) *
                    Matrix.CreateTranslation(new Vector3(Position, 0));

                BoundingBox = HelpFunctions.CalculateBoundingRectangle(Sprite.GetBoundingBox(FrameIndex), Transformation);
            }
        }

        public bool CheckForCollisions
        {
            get { return checkForCollisions; }
            set { checkForCollisions = value; }
        }



        /// <summary>
        /// Uses the same origin, DrawAngle, scale and mirroring as NewBoundingBox, so the drawn
        /// image matches the bounding box; Depth serves as the layer depth and Blending as the
        /// tint.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch.Draw(
                Sprite.Texture,
                Position,
                Sprite.GetSourceRectangle(FrameIndex),
                Blending,
                DrawAngle,
                Sprite.GetOrigin(SpriteEffect),
                Scale,
                SpriteEffect,
                Depth
                );
        }
    }
}
