/*
 * Stretches and tints one white pixel texture, created with the batch and disposed with it, to
 * draw filled and outlined rectangles, and anchors text by moving its draw origin.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TALBETRA
{
    /// <summary>
    /// A SpriteBatch that also draws rectangles and aligned text, inside the caller's Begin and End.
    /// </summary>
    public class SpriteBatchExtended : SpriteBatch
    {
        Texture2D pixel;

        public SpriteBatchExtended(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
            pixel = new Texture2D(graphicsDevice, 1, 1);
            pixel.SetData(new Color[] { Color.White });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                pixel.Dispose();
            base.Dispose(disposing);
        }

        public void DrawRectangleFilled(Rectangle rectangle, Color color, float depth)
        {
            // The null source rectangle takes the whole 1x1 texture; white times color gives
            // exactly color.
            Draw(pixel, rectangle, null, color, 0, Vector2.Zero, SpriteEffects.None, depth);
        }
        public void DrawRectangle(float x, float y, float width, float height, Color color, int thickness, float depth)
        {
            // The four bands lie inside the bounds: a 10x10 box with thickness 2 covers rows 0-1
            // and 8-9 and columns 0-1 and 8-9, drawing the corners twice.
            DrawRectangleFilled(new Rectangle((int)x, (int)y, (int)width, thickness), color, depth);
            DrawRectangleFilled(new Rectangle((int)x, (int)(y + height) - thickness, (int)width, thickness), color, depth);
            DrawRectangleFilled(new Rectangle((int)x, (int)y, thickness, (int)height), color, depth);
            DrawRectangleFilled(new Rectangle((int)(x + width) - thickness, (int)y, thickness, (int)height), color, depth);
        }
        public void DrawText(SpriteFont font, Vector2 position, string text, HorizontalAlignments horizontalAlignment, VerticalAlignments verticalAlignment, Color color, float depth)
        {
            Vector2 size = font.MeasureString(text);
            // The origin is the point of the text placed at position: Middle, Middle with 40x20
            // text gives origin (20,10), centring it there.
            Vector2 origin = new Vector2(
                horizontalAlignment == HorizontalAlignments.Left ? 0 : horizontalAlignment == HorizontalAlignments.Middle ? size.X / 2 : size.X,
                verticalAlignment == VerticalAlignments.Top ? 0 : verticalAlignment == VerticalAlignments.Middle ? size.Y / 2 : size.Y);
            // Rounding the origin avoids half-pixel offsets from halving an odd size.
            DrawString(font, text, position, color, 0, new Vector2((float)Math.Round(origin.X), (float)Math.Round(origin.Y)), 1, SpriteEffects.None, depth);
        }
    }
}
