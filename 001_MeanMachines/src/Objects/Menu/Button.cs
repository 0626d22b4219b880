/*
 * Makes a menu tile behave as a button: Click and Hover raise events for whoever subscribed, and
 * the sprite frame shows whether the button is selected. Switching to ActiveImage draws it at full
 * size, and switching to InactiveImage draws it at three-quarter scale. Multi-frame sprites also
 * get an outline sprite, chosen by frame width and drawn just behind the button.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TALBETRA;

namespace MeanMachines.Objects.Menu
{
    public class Button : MenuTile
    {
        public event GameObjectEventHandler Clicked;

        public event GameObjectEventHandler Hovered;

        private int index;
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        /// <summary>
        /// By default frame 0 is the active look and frame 1 the inactive look.
        /// </summary>
        private int activeImage;
        public int ActiveImage
        {
            get { return activeImage; }
            set { activeImage = value; }
        }

        private int inactiveImage = 1;
        public int InactiveImage
        {
            get { return inactiveImage; }
            set
            {
                inactiveImage = value;
                // Setting InactiveImage also shows that frame, so the button starts in its
                // unselected look and scale.
                FrameIndex = InactiveImage;
            }
        }

        private Sprite frame;

        public Button(MenuBody body, Vector2 position)
            : base(body, position)
        {
        }

        protected override void OnSpriteChanged()
        {
            // Only multi-frame sprites get an outline, and their frame width must be 150 or 225.
            // Any other width throws when the sprite is assigned.
            if (Sprite.Frames > 1)
            {
                if (Sprite.FrameWidth == 150)
                {
                    frame = SpriteLibrary.Get("Menu/ButtonFrameSmall");
                }
                else if (Sprite.FrameWidth == 225)
                {
                    frame = SpriteLibrary.Get("Menu/ButtonFrame");
                }
                else
                {
                    throw new System.InvalidOperationException("No frame found.");
                }
            }
            base.OnSpriteChanged();
        }

        protected override void OnFrameIndexChange()
        {
            // Frames that are neither the active nor the inactive image keep the current scale.
            if (FrameIndex == ActiveImage)
            {
                Scale = Vector2.One;
            }
            else if (FrameIndex == InactiveImage)
            {
                Scale = new Vector2(0.75f);
            }
            base.OnFrameIndexChange();
        }

        public void Click()
        {
            if (Clicked != null)
            {
                Clicked(this);
            }
        }

        public void Hover()
        {
            if (Hovered != null)
            {
                Hovered(this);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (Sprite.Frames > 1)
            {
                // The outline is skipped entirely once its bottom reaches the menu's MaxDrawY,
                // unlike the row cropping in MenuTile. It uses outline frame 1 while active and 0
                // otherwise, at a depth just below the button's.
                if (BoundingBox.Bottom < Menu.MaxDrawY)
                {
                    SpriteBatch.Draw(frame.Texture, Position, frame.GetSourceRectangle(FrameIndex == ActiveImage ? 1 : 0),
                        Blending, DrawAngle, frame.GetOrigin(SpriteEffect), Scale, SpriteEffect, Depth - 0.0000001f);
                }
            }
            base.Draw(gameTime);
        }
    }
}
