/*
 * Draws a background sprite at depth 1000, either stretched over the scene or drawn through a
 * source rectangle sized from the scene. UpdateArea recomputes scale or area when the sprite
 * changes, and on position changes unless Area was set by hand. Draw shifts non-stretched output
 * vertically by the view's top edge times Distance.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TALBETRA
{
    public class Background<Inputs> : Tile<Inputs>
    {
        public enum BackgroundOptions { Scale, Tile, TileVertical, TileHorizontal }

        private BackgroundOptions option;
        /// <summary>
        /// Set when Area is assigned directly, so position changes keep that area until the sprite
        /// changes.
        /// </summary>
        private bool alteredArea;

        private Rectangle area;
        public Rectangle Area
        {
            get { return area; }
            set
            {
                area = value;
                alteredArea = true;
            }
        }

        /// <summary>
        /// Vertical offset factor in thousandths: with Distance 500 and view top 200, Draw adds 500
        /// * 200 / 1000 = 100 to Y.
        /// </summary>
        private float distance;
        public float Distance
        {
            get { return distance; }
            set { distance = value; }
        }

        public Background(Scene<Inputs> scene, string spritePath, BackgroundOptions option) : base(scene, Vector2.Zero)
        {
            this.option = option;
            Sprite = SpriteLibrary.Get(spritePath);
            DepthValue = 1000;
        }

        protected override void OnSpriteChanged()
        {
            UpdateArea();
            base.OnSpriteChanged();
        }

        protected override void OnPositionChanged()
        {
            if (!alteredArea)
            {
                UpdateArea();
            }

            base.OnPositionChanged();
        }

        private void UpdateArea()
        {
            if (Sprite != null)
            {
                // Clearing the flag lets the recomputed area follow later position changes again.
                alteredArea = false;

                switch (option)
                {
                    case BackgroundOptions.Scale:
                        // The horizontal factor uses one frame's width, but the vertical one uses
                        // the whole texture height.
                        Scale = new Vector2(Scene.Width / (float)Sprite.FrameWidth, Scene.Height / (float)Sprite.Texture.Height);
                        break;
                    case BackgroundOptions.Tile:
                        area = new Rectangle(0, 0, Scene.Width, Scene.Height);
                        break;
                    case BackgroundOptions.TileHorizontal:
                        // One frame wider than the scene and one frame high.
                        area = new Rectangle(0, 0, Scene.Width + Sprite.FrameWidth, Sprite.FrameHeight);
                        break;
                    case BackgroundOptions.TileVertical:
                        area = new Rectangle(0, 0, Sprite.FrameWidth, Scene.Height + Sprite.FrameHeight);
                        break;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (option != BackgroundOptions.Scale)
            {
                // Draws the texture at unit scale with area as the source rectangle, so Scale is
                // not applied here.
                SpriteBatch.Draw(Sprite.Texture, Position + new Vector2(0, Distance * Scene.View.Area.Top / 1000f), area, Blending, 0, Vector2.Zero, 1, SpriteEffect, Depth);
            }
            else
            {
                base.Draw(gameTime);
            }
        }
    }
}
