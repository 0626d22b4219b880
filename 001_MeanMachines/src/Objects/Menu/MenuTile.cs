/*
 * Gives menu images a link to their MenuBody and draws them cropped at the menu's MaxDrawY, so
 * anything below that line is hidden.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TALBETRA;

namespace MeanMachines.Objects.Menu
{
    public class MenuTile : Tile<Inputs>
    {
        private MenuBody menu;
        public MenuBody Menu
        {
            get { return menu; }
            private set { menu = value; }
        }

        public MenuTile(MenuBody menu, Vector2 position)
            : base(menu.Scene, position)
        {
            this.Menu = menu;
        }

        public override void Draw(GameTime gameTime)
        {
            Rectangle sourceRect = Sprite.GetSourceRectangle(FrameIndex);
            // The drawn height is cut to the rows above MaxDrawY. With a top at 500, MaxDrawY 540
            // and a frame height of 100, only the top 40 rows are drawn. A top at or below
            // MaxDrawY gives a height of 0 or less, and nothing is drawn.
            sourceRect.Height = System.Math.Min(sourceRect.Height, Menu.MaxDrawY - BoundingBox.Top);
            if (sourceRect.Height > 0)
            {
                // This replaces the base drawing entirely, since base.Draw is never called.
                SpriteBatch.Draw(Sprite.Texture, Position, sourceRect, Blending, DrawAngle, Sprite.GetOrigin(SpriteEffect),
                    Scale, SpriteEffect, Depth);
            }
        }
    }
}
