using System;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using TALBETRA;

namespace MeanMachines.Objects.Player {
    /// <summary>
    /// A regenerating Shield around the player, which absorbs bullets
    /// </summary>
    public class Shield : PlayerPart {
        /// <summary>
        /// Alpha at full health; lower health scales it down.
        /// </summary>
        private const float VISIBILITY = 0.50f;

        /// <summary>
        /// Set by OnMadeThrash so the Destroy runs in the next Update.
        /// </summary>
        private bool destroyNextStep;

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="scene">Scene where to Shield should be located at first</param>
        public Shield(MeanMachines.Scenes.Battle scene, Vector2 position, Core creator)
            : base(scene, position, creator) {
            FadeToRedOnDamage = false;
            Alpha = VISIBILITY;
            Health = 7f;

            Sprite = SpriteLibrary.Get("Player/Shield" + Creator.RobotIndex);
        }

        protected override FarseerPhysics.Dynamics.Body CreateBody() {
            Body body = BodyFactory.CreateBody(PhysicScene.World, Position.ToSimUnits());
            // Circle of radius 75 px.
            FixtureFactory.AttachCircle(75.ToSimUnits(), 1f, body);
            return body;
        }
        protected override void OnNewBody() {
            base.OnNewBody();
            Body.CollisionCategories = GetCollisionCategory(Creator.Index);
            // A bullet-only sensor with tiny mass, so it never pushes its owner.
            Body.CollidesWith = BULLETS;
            Body.IsSensor = true;
            Body.Mass = 0.00001f;
            Body.IgnoreGravity = true;

        }
        #endregion

        #region methods
        /// <summary>
        /// updates this part and his visibility.
        /// </summary>
        /// <param name="gameTime">GameTime</param>
        public override void Update(GameTime gameTime) {
            // If the update has been told to destroy this shield, it is destroyed
            if (destroyNextStep) {
                Destroy();
            } else {
                // Regains 0.015 per update; from 0 it needs about 134 updates to reach 2.
                if (Health < HealthMax)
                    Health += 0.015f;

                // Reactivates at health 2 and fades in from zero.
                if (!Visible && Health >= 2f) {
                    Body.CollidesWith = BULLETS;
                    Alpha = 0f;
                    Visible = true;
                }

                // Target alpha is 0.5 × Health/HealthMax, so 3.5 of 7 gives 0.25. It moves 1/40
                // per step and never exceeds the creator's alpha.
                Alpha = Math.Min(Creator.Alpha, HelpFunctions.MoveTowards(Alpha, VISIBILITY * Health / HealthMax, 1f / 40));
            }
            
            base.Update(gameTime);
        }
        /// <summary>
        /// Disables the shield when its health is depleted.
        /// </summary>
        protected override void OnZeroHealth() {
            // Switched off rather than destroyed, so regeneration can bring it back.
            Body.CollidesWith = Category.None;
            Visible = false;
        }
        /// <summary>
        /// Marks the shield to be destroyed in the next update.
        /// </summary>
        protected override void OnMadeThrash() {
            destroyNextStep = true;
            base.OnMadeThrash();
        }

        public override void Draw(GameTime gameTime) {
            base.Draw(gameTime);
        }
        #endregion
    }
}
