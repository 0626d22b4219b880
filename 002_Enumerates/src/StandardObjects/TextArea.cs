/*
 * Draws text inside a rectangular area, wrapping it to the area's width and then either cutting
 * trailing lines or shrinking it until it fits. Every layout setter calls Recalculate, which
 * rebuilds the drawn text from the stored original, applies the overflow rule and derives the draw
 * origin for the alignment. Draw and the bounding box both use those results.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;

namespace TALBETRA
{
    public class TextArea<Inputs> : GameObject<Inputs>
    {
        /// <summary>
        /// What is drawn: the original with line breaks added and, under Clip, trailing lines
        /// removed. originalText is what Text returns.
        /// </summary>
        private string text = "N/A";
        private string originalText = "N/A";

        private HorizontalAlignments horizontalAlignment;
        private VerticalAlignments verticalAlignment;
        private OverflowActions overflowAction;

        private SpriteFont font;

        public string Text
        {
            get { return originalText; }
            set
            {
                // Equal text is ignored, so repeated assignments skip the re-layout.
                if (!value.Equals(originalText))
                {
                    text = value;
                    originalText = value;

                    Recalculate();
                }
            }
        }

        public HorizontalAlignments HorizontalAlignment
        {
            get { return horizontalAlignment; }
            set
            {
                horizontalAlignment = value;

                Recalculate();
            }
        }

        public VerticalAlignments VerticalAlignment
        {
            get { return verticalAlignment; }
            set
            {
                verticalAlignment = value;

                Recalculate();
            }
        }

        public OverflowActions OverflowAction
        {
            get { return overflowAction; }
            set
            {
                overflowAction = value;

                Recalculate();
            }
        }

        private Vector2 size = Vector2.Zero;
        public Vector2 Size
        {
            get { return size; }
            set
            {
                size = value;
                Recalculate();
            }
        }

        public Rectangle Area
        {
            get { return new Rectangle((int)Position.X, (int)Position.Y, (int)(Size.X * Scale.X), (int)(Size.Y * Scale.Y)); }

            set
            {
                Position = new Vector2(value.X, value.Y);
                Size = new Vector2(value.Width, value.Height);
            }
        }

        /// <summary>
        /// extraScale is the shrink applied by the Scale overflow action; offset is the draw origin
        /// in unscaled text units.
        /// </summary>
        private Vector2 extraScale = Vector2.One;
        private Vector2 offset = Vector2.Zero;
        private Vector2 measurements = Vector2.Zero;

        public string Font { set { font = Engine.Content.Load<SpriteFont>("Fonts/" + value); Recalculate(); } }

        public TextArea(Scene<Inputs> scene, Vector2 position) : base(scene, position)
        {
            // Loading the font first means later setters, which measure through Recalculate, have
            // a font to use.
            Font = "Standard";
            Blending = Color.Black;
        }

        private void UpdateToDraw()
        {
            // Under Scale the text is not wrapped, and an area width of zero also leaves it
            // unwrapped.
            if (OverflowAction != OverflowActions.Scale)
            {
                text = Area.Width > 0 ? HelpFunctions.AddLineBreaks(text, font, Area.Width, Scale.X * extraScale.X) : text;
            }

            measurements = font.MeasureString(text);
        }

        private void Recalculate()
        {
            text = originalText;
            extraScale = Vector2.One;
            UpdateToDraw();

            switch (OverflowAction)
            {
                case OverflowActions.Clip:
                    // Drops the last line until the text fits the scaled height, re-measuring
                    // after each cut; a single remaining line is kept even if it overflows.
                    while (measurements.Y * Scale.Y > Area.Height)
                    {
                        if (text.Contains(Environment.NewLine))
                        {
                            text = text.Substring(0, text.LastIndexOf(Environment.NewLine));
                            UpdateToDraw();
                        }
                        else
                        {
                            break;
                        }
                    }
                    break;
                case OverflowActions.Scale:
                    // Shrinks by 1% per pass: text 200 wide in a 100-wide Size needs about 69
                    // passes, as 0.99^69 is about 0.5. The height test ignores a quarter line of
                    // spacing, and a zero width or height skips shrinking.
                    while (Size.X > 0 && Size.Y > 0 && (measurements.X * extraScale.X > Size.X || (measurements.Y - font.LineSpacing * 0.25f) * extraScale.Y > Size.Y))
                    {
                        text = originalText;
                        extraScale *= 0.99f;
                        UpdateToDraw();
                    }
                    break;
            }

            switch (HorizontalAlignment)
            {
                case HorizontalAlignments.Left:
                    offset = new Vector2(0, offset.Y);
                    break;
                case HorizontalAlignments.Middle:
                    // Negative offsets move the text right of Position: text 60 wide in an area
                    // 100 wide at scale 1 gives (60 - 100) / 2 = -20, which centers it; Right
                    // gives -40.
                    offset = new Vector2((measurements.X - (Area.Width / Scale.X) / extraScale.X) / 2, offset.Y);
                    break;
                case HorizontalAlignments.Right:
                    offset = new Vector2(measurements.X - (Area.Width / Scale.X) / extraScale.X, offset.Y);
                    break;
            }

            UpdateBoundingBox();

            switch (VerticalAlignment)
            {
                case VerticalAlignments.Top:
                    offset = new Vector2(offset.X, 0);

                    break;
                case VerticalAlignments.Middle:
                    offset = new Vector2(offset.X, (measurements.Y - (Area.Height / Scale.Y) / extraScale.Y) / 2);
                    break;
                case VerticalAlignments.Bottom:
                    offset = new Vector2(offset.X, measurements.Y - (Area.Height / Scale.Y) / extraScale.Y);
                    break;
            }

            UpdateBoundingBox();
        }

        protected override void NewBoundingBox()
        {
            // The box starts where the text is drawn, Position minus the scaled offset, and spans
            // the measured text at the full drawn scale.
            BoundingBox = new Rectangle((int)(Position.X - offset.X * Scale.X), (int)(Position.Y - offset.Y * Scale.Y), (int)(measurements.X * Scale.X * extraScale.X), (int)(measurements.Y * Scale.Y * extraScale.Y));
        }

        protected override void OnScaleChanged()
        {
            // Wrapping and clipping depend on Scale, so the layout is rebuilt before
            // base.OnScaleChanged runs.
            Recalculate();
            base.OnScaleChanged();
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch.DrawString(font, text, Position, Blending, Angle, offset, Scale * extraScale, SpriteEffect, Depth);

            base.Draw(gameTime);
        }
    }
}
