/*
 * Base for parts belonging to a player's Core. It puts the body in the owner's collision category
 * and makes it collide with everything except that category, or only with weapons when
 * SimpleCollision is on. FadeToPlayerColor starts a per-update blend from the current tint toward
 * the colour of the player's robot.
 */
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Talbetra;
using TALBETRA;

namespace MeanMachines.Objects.Player
{
    public class PlayerPart : HealthPart
    {
        private Core creator;
        public Core Creator
        {
            get { return creator; }
            private set { creator = value; }
        }

        public PlayerPart(Scenes.Battle scene, Vector2 position, Core creator)
            : base(scene, position, creator.Index)
        {
            Creator = creator;

            CastShadow = false;
        }

        protected override void OnNewBody()
        {
            // Each new body gets the owner's category, and setting SimpleCollision here reapplies
            // the collision mask to that body.
            Body.CollisionCategories = MeanObject.GetCollisionCategory(Creator.Index);
            SimpleCollision = false;
            base.OnNewBody();
        }

        private bool simpleCollision;
        public bool SimpleCollision
        {
            get { return simpleCollision; }
            set
            {
                simpleCollision = value;
                if (SimpleCollision)
                {
                    Body.CollidesWith = MeanObject.WEAPONS;
                }
                else
                {
                    // Excluding the owner's category stops a player's parts from colliding with
                    // one another.
                    Body.CollidesWith = Category.All & ~GetCollisionCategory(Creator.Index);
                }
            }
        }

        private bool fade;
        private float fadeAmount;
        private Color startBlending;

        public void FadeToPlayerColor()
        {
            // The blend starts from the current tint and grows by 1/60 per update, so it reaches
            // the player colour after 60 updates.
            fadeAmount = 0f;
            startBlending = Blending;
            fade = true;
        }

        protected override void OnBlendingChanged()
        {
            // A running fade stops once something else sets the tint to exactly white.
            if (fade)
            {
                if (Blending.Equals(Microsoft.Xna.Framework.Color.White))
                {
                    fade = false;
                }
            }
            base.OnBlendingChanged();
        }

        public override void Update(GameTime gameTime)
        {
            if (fade)
            {
                // The fade flag is cleared around the assignment so that OnBlendingChanged cannot
                // end the fade when the blend itself yields white. At amount 0 the blend returns
                // the start tint, which may already be white.
                fade = false;
                Blending = Color.Lerp(startBlending,
                    GameEngine.GetColor((PlayerIndex)GameEngine.GetPlayer(Creator.PlayerIndex).RobotIndex), fadeAmount);
                fadeAmount += 1f / 60f;

                fade = true;
            }

            base.Update(gameTime);
        }
    }
}
