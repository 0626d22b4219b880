/*
 * Cuts a sprite-sheet texture into a grid of equal frames and precomputes, for each frame, its
 * source rectangle, a bounding box and a list of physics polygons. It also builds an opacity mask
 * of the whole sheet in normal, horizontally mirrored and vertically mirrored form. The
 * constructor does all of this up front, and the getters then index the stored arrays by frame
 * number, counted row by row. The static helpers read a texture's pixels, find the tight box
 * around its opaque pixels and build a recolored copy of a texture.
 */
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Common.PolygonManipulation;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;
using System.Collections.Generic;

namespace TALBETRA
{
    public class Sprite
    {
        #region Helper Outputs
        /// <summary>
        /// Marker values: passing one of these as the constructor's bounding box selects full-frame
        /// boxes or tight per-frame boxes instead of a search area. They are compared by value, so
        /// an ordinary rectangle with the same fields is taken as the marker.
        /// </summary>
        public static readonly Rectangle MINIMAL_BOUNDING_BOX = new Rectangle(1337, 1337, 1337, 1337);
        public static readonly Rectangle MAXIMUM_BOUNDING_BOX = new Rectangle(9999, 9999, 9999, 9999);
        #endregion

        #region Helper Functions
        public static Rectangle GetMinimalBoundingBox(Texture2D tex) { return GetMinimalBoundingBox(tex, new Rectangle(0, 0, tex.Width, tex.Height)); } //Get's the bounding box for the given texture
        /// <summary>
        /// Searches only the first frame of a sheet laid out as a single row of frames.
        /// </summary>
        public static Rectangle GetMinimalBoundingBox(Texture2D tex, int frames) { return GetMinimalBoundingBox(tex, new Rectangle(0, 0, tex.Width / frames, tex.Height)); } //Get's the bounding box for the given texture
        public static Rectangle GetMinimalBoundingBox(Texture2D tex, Rectangle searchArea) //A help function for getting the bounding box
        {
            // The whole texture is read on each call, even when the search area is small.
            Color[] data = GetColorData(tex); //All the pixels

            // The limits start inverted, each at the opposite edge, so the first opaque pixel sets
            // all four; bottom ends as the smallest y and top as the largest. If no pixel is
            // opaque they stay inverted: a clear 32 by 32 area at the origin yields X 32, Y 32,
            // width and height -31.
            int left = searchArea.Right; //Furthest left that has a pixel
            int right = searchArea.Left; //Furthest right that has a pixel
            int bottom = searchArea.Bottom; //Smallest y that has a pixel
            int top = searchArea.Top; //Largest y that has a pixel

            for (int j = searchArea.Top; j < searchArea.Bottom; j++) //Going through the pixels
            {
                for (int i = searchArea.Left; i < searchArea.Right; i++)
                {
                    // Indexes with the full texture width as the row stride, so the result is in
                    // whole-texture coordinates, not relative to the search area.
                    if (data[i + (j * tex.Width)].A > 16) //If there is a pixel
                    {
                        if (i < left) left = i; //If the x is furtheer left than the last one, use this one
                        if (i > right) right = i;
                        if (j < bottom) bottom = j;
                        if (j > top) top = j;
                    }
                }
            }

            Rectangle boundingBox = new Rectangle(left, bottom, right - left + 1, top - bottom + 1); //Making the rectangle
            return boundingBox;
        }
        public static Color[] GetColorData(Texture2D tex)
        {
            Color[] data = new Color[tex.Width * tex.Height];
            tex.GetData<Color>(data);
            return data;
        }
        public static Texture2D CreateColorizedTexture(Texture2D texture, Color color)
        {
            Color[] data = Sprite.GetColorData(texture);

            for (int i = 0; i < data.Length; i++)
            {
                Color pixel = data[i];

                // Only pixels whose red equals blue and whose green does not exceed them are
                // recolored; the others are copied unchanged.
                if (pixel.R == pixel.B && pixel.G <= pixel.B)
                {
                    // Green over red mixes the color toward white, then the darker the pixel the
                    // more it is mixed toward black: (255, 0, 255) becomes the color itself, while
                    // (128, 128, 128) becomes white mixed about halfway to black. The source alpha
                    // is carried over as a fraction.
                    data[i] = HelpFunctions.ChangeAlpha(Color.Lerp(Color.Lerp(color, Color.White, (float)pixel.G / (float)pixel.R), Color.Black, 1 - (pixel.R / 255f)), pixel.A / 255f);
                }
            }

            Texture2D newTexture = new Texture2D(texture.GraphicsDevice, texture.Width, texture.Height);
            newTexture.SetData(data);
            return newTexture;
        }
        #endregion

        private Texture2D texture;
        public Texture2D Texture
        {
            get { return texture; }
            private set { texture = value; }
        }

        private bool[,,] textureData;
        public bool[,,] TextureData
        {
            get { return textureData; }
            private set { textureData = value; }
        }
        /// <summary>
        /// The SpriteEffects value selects the mask layer, None being 0, FlipHorizontally 1 and
        /// FlipVertically 2; x and y are whole-sheet pixel coordinates.
        /// </summary>
        public bool ContainsPixel(int x, int y, SpriteEffects spriteEffect) { return textureData[(int)spriteEffect, x, y]; }

        private Vector2 origin;
        private Vector2 originHorizontal;
        private Vector2 originVertical;
        /// <summary>
        /// Values other than the two single flips, including None, return the unflipped origin.
        /// </summary>
        public Vector2 GetOrigin(SpriteEffects effect)
        {
            switch (effect)
            {
                case SpriteEffects.FlipHorizontally:
                    return originHorizontal;
                case SpriteEffects.FlipVertically:
                    return originVertical;
                default:
                    return origin;
            }
        }

        private Rectangle[] boundingBoxes;
        private Rectangle[] sourceRectangles;
        public Rectangle GetBoundingBox(int frameIndex) { return boundingBoxes[frameIndex]; }
        public Rectangle GetSourceRectangle(int frameIndex) { return sourceRectangles[frameIndex]; }

        private int frames;
        private int columns;
        private int rows;
        private int frameWidth;
        private int frameHeight;
        public int Frames
        {
            get { return frames; }
            private set { frames = value; }
        }
        public int Columns
        {
            get { return columns; }
            private set { columns = value; }
        }
        public int Rows
        {
            get { return rows; }
            private set { rows = value; }
        }
        public int FrameWidth
        {
            get { return frameWidth; }
            private set { frameWidth = value; }
        }
        public int FrameHeight
        {
            get { return frameHeight; }
            private set { frameHeight = value; }
        }

        private readonly List<Vertices>[] vertices;
        public List<Vertices> GetVertices(int frameIndex) { return vertices[frameIndex]; }

        public Sprite(Texture2D texture, Vector2 origin, Rectangle boundingBox, int columns, int rows, bool complicatedShape)
        {
            Texture = texture;

            Columns = columns;
            Rows = rows;
            Frames = columns * rows;

            // The frame size is the sheet size divided by the grid, and the check below throws
            // when it does not divide evenly: a sheet 100 wide with 3 columns gives frames 33 wide
            // and is rejected.
            FrameWidth = Texture.Width / columns;
            FrameHeight = Texture.Height / rows;

            if (Texture.Width % columns != 0 || Texture.Height % rows != 0)
            {
                throw new InvalidOperationException("Incorrect dimensions of the texture for the amount of columns and rows.");
            }
            
            #region Origins
            this.origin = origin;
            // Mirrors the origin inside one frame: with frames 32 wide, an origin at (10, 20)
            // becomes (22, 20) when flipped horizontally.
            originHorizontal = new Vector2(FrameWidth - origin.X, origin.Y);
            originVertical = new Vector2(origin.X, FrameHeight - origin.Y);
            #endregion

            #region Texture Data
            Color[] colorData = GetColorData(Texture);
            TextureData = new bool[3, Texture.Width, Texture.Height];

            for (int y = 0; y < Texture.Height; y++)
            {
                for (int x = 0; x < Texture.Width; x++)
                {
                    bool pixel = colorData[x + (y * Texture.Width)].A > SpriteLibrary.ALPHA_THRESHOLD;
                    // frameX and frameY are the top-left of the frame holding the pixel, so
                    // mirroring stays inside each frame: with frames 32 wide, x = 35 lies in the
                    // frame at 32 and lands at 2 * 32 + 32 - 1 - 35 = 60, offset 3 becoming offset
                    // 28.
                    int frameX = x - x % FrameWidth, frameY = y - y % FrameHeight;
                    textureData[(int)SpriteEffects.None, x, y] = pixel;
                    textureData[(int)SpriteEffects.FlipHorizontally, 2 * frameX + FrameWidth - 1 - x, y] = pixel;
                    textureData[(int)SpriteEffects.FlipVertically, x, 2 * frameY + FrameHeight - 1 - y] = pixel;
                }
            }
            #endregion

            #region Source Rectangles
            sourceRectangles = new Rectangle[Columns * Rows];

            for (int j = 0; j < Rows; j++)
            {
                for (int i = 0; i < Columns; i++)
                {
                    // Frames are numbered row by row, index = column + row * Columns; with 4
                    // columns the frame in column 1, row 2 is frame 9.
                    sourceRectangles[i + (j * Columns)] = new Rectangle(i * FrameWidth, j * FrameHeight, FrameWidth, FrameHeight);
                }
            }
            #endregion

            #region BoundingBoxes
            boundingBoxes = new Rectangle[Columns * Rows];

            if (boundingBox == MAXIMUM_BOUNDING_BOX)
            {
                for (int j = 0; j < Rows; j++)
                {
                    for (int i = 0; i < Columns; i++)
                    {
                        boundingBoxes[i + (j * Columns)] = GetSourceRectangle(i + (j * Columns));
                    }
                }
            }
            else if (boundingBox == MINIMAL_BOUNDING_BOX)
            {
                for (int j = 0; j < Rows; j++)
                {
                    for (int i = 0; i < Columns; i++)
                    {
                        boundingBoxes[i + (j * Columns)] = GetMinimalBoundingBox(Texture, GetSourceRectangle(i + (j * Columns)));
                    }
                }
            }
            else
            {
                // Any other rectangle is a search area in frame 0's coordinates. It moves one
                // frame right per column, then back to the start X and one frame down per row, so
                // each frame gets a tight box inside its matching area.
                int startX = boundingBox.X;

                for (int j = 0; j < rows; j++)
                {
                    for (int i = 0; i < columns; i++)
                    {
                        boundingBoxes[i + (j * Columns)] = GetMinimalBoundingBox(Texture, boundingBox);
                        boundingBox.X += FrameWidth;
                    }

                    boundingBox.X = startX;
                    boundingBox.Y += FrameHeight;
                }
            }
            #endregion

            #region Complicated Shape (Fixtures)
            vertices = new List<Vertices>[Frames];

            for (int j = 0; j < Rows; j++)
            {
                for (int i = 0; i < Columns; i++)
                {
                    int index = i + j * Columns;

                    if (complicatedShape)
                    {
                        // Reads just this frame's pixels as 32-bit values, which Farseer traces
                        // into an outline polygon.
                        uint[] data = new uint[GetSourceRectangle(index).Width * GetSourceRectangle(index).Height];
                        Texture.GetData(0, GetSourceRectangle(index), data, 0, GetSourceRectangle(index).Width * GetSourceRectangle(index).Height);

                        Vertices outline = PolygonTools.CreatePolygon(data, GetSourceRectangle(index).Width, false);
                        // The outline is made relative to the unflipped origin, points closer than
                        // 4 pixels are dropped, and the result is split into convex pieces before
                        // being converted from pixels to simulation units.
                        outline.Translate(-GetOrigin(SpriteEffects.None));
                        outline = SimplifyTools.ReduceByDistance(outline, 4);

                        List<Vertices> convexPartsOfComplex = BayazitDecomposer.ConvexPartition(outline);

                        Vector2 scale = new Vector2(ConvertUnits.ToSimUnits(1));

                        foreach (Vertices part in convexPartsOfComplex)
                        {
                            part.Scale(ref scale);
                        }

                        vertices[index] = convexPartsOfComplex;
                    }
                    else
                    {
                        Rectangle bounds = GetBoundingBox(index);
                        // Without a traced shape, one box is built from the frame's bounding box:
                        // half-extents in simulation units, centered on the box middle taken
                        // relative to the frame's top-left, with the origin then subtracted. For a
                        // box at X 40 and width 20 in a frame starting at 32, the center X before
                        // that is 40 + 10 - 32 = 18.
                        Vertices rect = PolygonTools.CreateRectangle(ConvertUnits.ToSimUnits(bounds.Width / 2f), ConvertUnits.ToSimUnits(bounds.Height / 2f), ConvertUnits.ToSimUnits(new Vector2(bounds.X + bounds.Width / 2 - GetSourceRectangle(index).X, bounds.Y + bounds.Height / 2 - GetSourceRectangle(index).Y) - GetOrigin(SpriteEffects.None)), 0f);
                        vertices[index] = new List<Vertices>() { rect };
                    }
                }
            }
            #endregion
        }
    }
}
