/*
 * Keeps a camera onto a scene inside one rectangle of the screen. Location is the world-space
 * top-left corner and Zoom the scale, and every change to either rebuilds WorldMatrix, which Draw
 * hands to the sprite batch. Location is clamped to the scene bounds, and Zoom is never above 1
 * and, where possible, never so low that the scene fails to cover the viewport. Update eases the
 * shown area toward the target set through GotoArea, then picks a centre and zoom so that area
 * fits. The conversion helpers map between world and view coordinates.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System.Linq;
namespace TALBETRA
{
    public class View<Inputs>
    {
        public const float ZOOM_SPEED = 0.001f;
        Scene<Inputs> scene;
        Viewport viewport;
        #region Zoom
        float pZoom = 1;
        public float Zoom
        {
            get { return pZoom; }
            set
            {
                float prevZoom = pZoom;
                // If the scene at the requested zoom would not cover the viewport, the zoom is
                // raised to the smallest value that does: a 2000x1000 scene in a 1280x720 view
                // asked for 0.5 gets max(0.64, 0.72) = 0.72.
                if (scene.Width*value < Width || scene.Height*value < Height)
                {
                    
                   pZoom = Math.Max((float)Width/(float)scene.Width, (float)Height/(float)scene.Height);

                }
                else
                {
                    pZoom = value;
                }
                
                // The cap of 1 means the view never magnifies the scene, and it also overrides the
                // value above when the scene is smaller than the viewport.
                if (pZoom > 1)
                {
                    pZoom = 1;
                }
                // Shifts Location so the world point at the screen centre stays put. That point is
                // Location + ScreenCenter / zoom, so the corner moves by ScreenCenter times the
                // change in 1 / zoom; the Location setter then clamps and rebuilds the matrix.
                Location -= ScreenCenter * (1 / pZoom - 1 / prevZoom);
                UpdateWorldMatrix();
                
            }
        }
        #endregion
        #region Location stuff
        Vector2 location;
        /// <summary>
        /// Upper left corner
        /// </summary>
        public Vector2 Location
        {

            get { return location; }
            set
            {
                // Unless Update has lifted the limit, each axis is clamped to the range from 0 to
                // scene size minus visible size. With a 2000-wide scene, a 1280-wide view and zoom
                // 1, X stays within 0 to 720; a scene narrower than the view pins X at 0.
                if(!letLocationBeOutside){
                    if (value.X < 0)
                    {
                        value.X = 0;
                    }
                
                    else if(value.X > scene.Width - Width / Zoom){
                        value.X = Math.Max(0, scene.Width - Width / Zoom);
                    }
                    if(value.Y < 0)
                    {
                        value.Y = 0;
                    }

                    else if(value.Y > scene.Height - Height / Zoom){
                        value.Y = Math.Max(0, scene.Height - Height / Zoom);
                    }
                }
                location = value;
                UpdateWorldMatrix();
                
            }
        }
        public Rectangle Area
        {
            get
            {
                // The world rectangle currently visible, with position and size truncated to whole
                // units.
                return new Rectangle((int)Location.X, (int)Location.Y, (int)(Width / Zoom), (int)(Height / Zoom));
            }
        }
        public Rectangle Bounds
        {
            get
            {
                return viewport.Bounds;
            }
        }
        Rectangle gotoArea = Rectangle.Empty;
        Rectangle gotoAreaGoto = Rectangle.Empty;
        /// <summary>
        /// Reading returns the area currently shown; writing only sets the target that Update moves
        /// toward.
        /// </summary>
        public Rectangle GotoArea
        {
            get { return gotoArea; }
            set
            {
                gotoAreaGoto = value;
            }
        }
        #endregion
        #region CenterLocation
        public Vector2 CenterLocation
        {
            get
            {
                // The world point at the middle of the view.
                return Location + ScreenCenter / Zoom;
            }
            set
            {
                Location = value - ScreenCenter / Zoom;
            }
        }
        #endregion
        #region ScreenCenter
        public Vector2 ScreenCenter
        {
            get
            {
                return new Vector2(Width / 2, Height/2);
            }
        }
        #endregion

        #region Bredd och Längd
        public int Width
        {
            get
            {
                return viewport.Width;
            }
        }
        public int Height
        {
            get
            {
                return viewport.Height;
            }
        }
        #endregion
        #region X & Y
        public int X
        {
            get
            {
                return viewport.X;
            }
        }
        public int Y
        {
            get
            {
                return viewport.Y;
            }
        }
        #endregion
        #region SafeArea
        public Rectangle SafeArea
        {
            get
            {
                return viewport.TitleSafeArea;
            }
        }
        #endregion

        #region Drawing
        SpriteBatchExtended spriteBatch;
        public SpriteBatchExtended SpriteBatch
        {
            get { return spriteBatch; }
            private set { spriteBatch = value; }
        }
        Matrix worldMatrix;
        public Matrix WorldMatrix 
        {
            get { return worldMatrix; } 
            private set { worldMatrix = value; } 
        }
        public void UpdateWorldMatrix()
        {
            // Scales world coordinates by Zoom, shifts them so Location lands at the view's
            // top-left, then applies the scene's own transform.
            WorldMatrix = Matrix.CreateScale(Zoom) * Matrix.CreateTranslation(-Location.X * Zoom, -Location.Y * Zoom, 0) * scene.WorldTransformMatrix;
        }
        #region Hidden
        bool visible = true;
        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
            }
        }
        #endregion
        #endregion

        #region InstantJump
        bool instantJump;
        public bool InstantJump
        {
            get { return instantJump; }
            set { instantJump = value; }
        }
        #endregion

        #region PanSpeed
        float panSpeed;
        public float PanSpeed
        {
            get { return panSpeed; }
            set { panSpeed = value; }
        }
        #endregion

        #region Constructors and related
        bool letLocationBeOutside;

        public View(Scene<Inputs> scene, Rectangle area)
        {
            this.scene = scene;
            SpriteBatch = (SpriteBatchExtended)scene.Game.Services.GetService(typeof(SpriteBatchExtended));
            // This runs before the viewport is filled in, which works because the matrix uses only
            // zoom, location and the scene. The sprite batch must already be registered as a
            // service.
            UpdateWorldMatrix();
            viewport.X = area.X;
            viewport.Y = area.Y;
            viewport.Width = area.Width;
            viewport.Height = area.Height;
        }
        #endregion

        public Vector2 WorldToScreen(Vector2 position)
        {
            // Converts to view-local coordinates, ignoring the viewport offset and the scene
            // transform: with Location (100, 50) and Zoom 0.5, the world point (300, 150) maps to
            // (100, 50), and ScreenToWorld maps it back.
            return Vector2.Subtract(position, Location) * Zoom;
        }
        public Rectangle WorldToScreen(Rectangle rectangle)
        {
            return new Rectangle((int)((rectangle.X - Location.X) * Zoom),
                                      (int)((rectangle.Y - Location.Y) * Zoom),
                                      (int)(rectangle.Width * Zoom),
                                      (int)(rectangle.Height * Zoom));
        }
        public Vector2 ScreenToWorld(Vector2 position)
        {
            return Vector2.Add(position / Zoom, Location);
        }
        public Vector2 ScreenToWorld(int x, int y)
        {
            return ScreenToWorld(new Vector2(x, y));
        }
        public Rectangle ScreenToWorld(Rectangle rectangle)
        {
            return new Rectangle((int)(rectangle.X / Zoom + Location.X),
                                  (int)(rectangle.Y / Zoom + Location.Y),
                                  (int)(rectangle.Width / Zoom),
                                  (int)(rectangle.Height / Zoom));
        }
        public void Update(GameTime gameTime)
        {
            // With InstantJump the target is taken at once; otherwise MorphTo moves the current
            // area toward it, with PanSpeed truncated to an int.
            if (InstantJump) //Om hoppa direkt
            {
                gotoArea = gotoAreaGoto;
            }
            else
            {
                gotoArea = HelpFunctions.MorphTo(gotoArea, gotoAreaGoto, (int)PanSpeed);
            }
            // Clamping is lifted so the centre can land exactly on the area's centre, even near
            // the scene edges.
            letLocationBeOutside = true;
            CenterLocation = HelpFunctions.ToVector2( gotoArea.Center);
            
            // Each term is the view size over twice the distance from the centre to one edge of
            // the area, so the smallest is the largest zoom that fits the whole area. For a
            // 640x360 area in a 1280x720 view all four are 2, which the Zoom setter then caps at
            // 1.
            Zoom = new float[]{Width / (CenterLocation.X - GotoArea.Left) / 2,
                           Width / (GotoArea.Right - CenterLocation.X) / 2,
                           Height / (CenterLocation.Y - GotoArea.Top) / 2,
                           Height / (GotoArea.Bottom - CenterLocation.Y) / 2}.Min();
            letLocationBeOutside = false;
            // Assigning the same centre again, with clamping back on, pulls the view inside the
            // scene after the zoom change.
            CenterLocation = CenterLocation;
        }

        public void Draw(GameTime gameTime)
        {
            // Setting the device viewport first limits drawing to this view's rectangle.
            scene.Game.GraphicsDevice.Viewport = viewport;
            SpriteBatch.Begin(SpriteSortMode.BackToFront,
                          BlendState.NonPremultiplied, SamplerState.LinearWrap, null, null, null, WorldMatrix);
            // Sprites are sorted back to front and drawn through WorldMatrix; hidden components
            // and interface items are skipped.
            foreach (GameObject<Inputs> gameObject in scene.Components.Where(x => x.Visible && !x.InterfaceItem))
            {

                gameObject.Draw(gameTime);
            }
            SpriteBatch.End();
        }
    }
}
