/*
 * Provides the shared base for battle objects: it stores the owning Battle and engine, names the
 * physics collision categories, and draws a ground shadow before the object itself. MakeThrash
 * turns a live object into falling debris once: it changes its body and collision settings, then
 * calls the OnMadeThrash hook so subclasses can react. FadeAndDestroy chains two Timers, so an
 * object keeps its look for a while, fades out, and is then destroyed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Talbetra;
using TALBETRA;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;
using MeanMachines.Scenes;

namespace MeanMachines
{
    /// <summary>
    /// Every instance needs a Battle scene, because the constructor casts the scene's Engine to
    /// GameEngine and Draw reads Battle.Lava.
    /// </summary>
    public class MeanObject : PhysicObject<Inputs>
    {
        #region Variables
        public GameEngine GameEngine
        {
            get { return gameEngine; }
            private set { gameEngine = value; }
        }
        private GameEngine gameEngine;

        public Battle Battle
        {
            get { return battle; }
            private set { battle = value; }
        }
        private Battle battle;
        #endregion Variables


        #region Collision
        /// <summary>
        /// Shared collision categories. Cat1 to Cat4 are left free for the four owners through
        /// GetCollisionCategory, so these start at Cat5.
        /// </summary>
        public static Category SOLIDS = Category.Cat5;
        public static Category WALLS = Category.Cat6;
        public static Category THRASH = Category.Cat7;
        public static Category BULLETS = Category.Cat8;
        public static Category WEAPONS = Category.Cat11;
        public static Category MISC = Category.Cat9;
        public static Category NO_OWNER = Category.Cat10;
        #endregion Collision


        #region Properties
        public Boolean CollideOnThrashed
        {
            get { return collideOnThrashed; }
            set { collideOnThrashed = value; }
        }
        private Boolean collideOnThrashed;

        public Boolean CastShadow
        {
            get { return castShadow; }
            set { castShadow = value; }
        }
        private Boolean castShadow;

        public Boolean IsThrash
        {
            get { return isThrash; }
            private set { isThrash = value; }
        }
        private Boolean isThrash;

        public float ShadowSizeMultiplier
        {
            get { return shadowSizeMultiplier; }
            set { shadowSizeMultiplier = value; }
        }
        private Sprite shadow;
        private float shadowSizeMultiplier;
        #endregion Properties


        #region Constructor
        /// <summary>
        /// New objects collide for a while after being thrashed, cast a shadow at normal width and
        /// load the "Shadow" sprite once for Draw.
        /// </summary>
        public MeanObject(Battle scene, Vector2 position)
            : base(scene, position)
        {
            CollideOnThrashed = true;
            CastShadow = true;
            ShadowSizeMultiplier = 1;

            GameEngine = (GameEngine)scene.Engine;
            Battle = scene;

            shadow = SpriteLibrary.Get("Shadow");
        }
        #endregion Constructor


        #region Methods
        /// <summary>
        /// The IsThrash check makes repeat calls do nothing, so the hook and any timer run only
        /// once per object.
        /// </summary>
        public void MakeThrash()
        {
            if (!IsThrash)
            {
                Body.BodyType = BodyType.Dynamic;
                Body.IgnoreGravity = false;

                Blending = Color.White;
                Body.CollisionCategories = THRASH;
                if (Joint != null)
                    Joint.Enabled = false;

                // While the timer runs, debris still hits SOLIDS and WALLS. When it fires, only
                // WALLS stay, and the body is woken so the narrowed filter is used at once.
                if (CollideOnThrashed)
                {
                    Body.CollidesWith = SOLIDS | WALLS;

                    Timer t = new Timer(this);
                    t.Alarm += delegate(Timer s)
                    {
                        Body.CollidesWith = WALLS;
                        Body.Awake = true;
                    };
                    // The delay is 60 plus Random.Next(60), so 60 to 119 Timer units, which
                    // spreads out when debris pieces stop hitting solids.
                    t.Start(60 + Engine.Random.Next(60));
                }
                else
                    Body.CollidesWith = WALLS;

                CastShadow = true;

                IsThrash = true;

                // IsThrash is already true here, so an override sees the object as debris.
                OnMadeThrash();
            }
        }

        protected virtual void OnMadeThrash()
        {
        }

        /// <summary>
        /// Owners One to Four get Cat1 to Cat4. None, or any other value, gets NO_OWNER.
        /// </summary>
        public static Category GetCollisionCategory(OwnerIndex index)
        {
            switch (index)
            {
                case OwnerIndex.One: return Category.Cat1;
                case OwnerIndex.Two: return Category.Cat2;
                case OwnerIndex.Three: return Category.Cat3;
                case OwnerIndex.Four: return Category.Cat4;
                default: return NO_OWNER;
            }
        }

        /// <summary>
        /// The first timer fires after existTime - fadeTime. The fade then runs at 1/fadeTime per
        /// step, and a second timer destroys the object after fadeTime more. For existTime 120 and
        /// fadeTime 30, fading starts at 90 and destruction comes at 120.
        /// </summary>
        public void FadeAndDestroy(int existTime, int fadeTime)
        {
            Timer t = new Timer(this);
            t.Alarm += delegate(Timer s)
            {
                FadeTo(0.0f, 1f / fadeTime);

                Timer t2 = new Timer(this);
                t2.Alarm += delegate(Timer s2)
                {
                    Destroy();
                };
                t2.Start(fadeTime);
            };
            t.Start(existTime - fadeTime);
        }

        public override void Draw(GameTime gameTime)
        {
            //draw shadow
            if (CastShadow)
            {
                // dist is how far the box's bottom sits above the lava ground. The shadow is
                // skipped within 5 units of it.
                float dist = Battle.Lava.GroundHeight - BoundingBox.Bottom;
                // The shadow is drawn at GroundHeight - 10. Its alpha is 1 - dist/350, so it is
                // half faded at dist 175 and gone from 350. Its width follows the box width times
                // ShadowSizeMultiplier, it is flattened to 0.15 high, and its depth sits just
                // under the lava's.
                if (dist > 5)
                    SpriteBatch.Draw(shadow.Texture, new Vector2(BoundingBox.Center.X, BoundingBox.Bottom + dist - 10), shadow.GetSourceRectangle(0), new Color(1, 1, 1, 1 - dist / 350f), 0, shadow.GetOrigin(SpriteEffects.None), new Vector2(BoundingBox.Width / (float)shadow.FrameWidth * ShadowSizeMultiplier, 0.15f), SpriteEffects.None, Battle.Lava.Depth - 0.000001f);
            }

            //draw object
            base.Draw(gameTime);
        }
        #endregion Methods
    }
}
