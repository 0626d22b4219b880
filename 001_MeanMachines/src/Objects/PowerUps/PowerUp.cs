/*
 * Base for pickups, with AffectedByForces off and a sensor body in the MISC category that touches
 * categories 1 to 4. When a player's body touches it, the subclass's Affect runs, the player's
 * collected-item count goes up and the pickup destroys itself.
 */
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Talbetra;
using TALBETRA;

namespace MeanMachines.Objects.PowerUps
{
    public abstract class PowerUp : MeanObject
    {
        public PowerUp(Scenes.Battle scene, Vector2 position)
            : base(scene, position)
        {
            AffectedByForces = false;
        }

        protected override void OnNewBody()
        {
            base.OnNewBody();

            Body.CollisionCategories = MISC;
            Body.CollidesWith = Category.Cat1 | Category.Cat2 | Category.Cat3 | Category.Cat4;
            Body.OnCollision += OnCollision;

            Body.IsSensor = true;
        }

        private bool OnCollision(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            PhysicObject<Inputs> other = (PhysicObject<Inputs>)fixtureB.Body.UserData;
            if (other is Player.Core)
            {
                Player.Core player = (Player.Core)other;
                Affect(player);
                Battle.GetPlayerInformation(player.PlayerIndex).ItemsCollected++;
                this.Destroy();
            }
            // Returning false tells Farseer to skip the contact response, so nothing bumps into a
            // pickup.
            return false;
        }

        protected abstract void Affect(Player.Core taker);
    }
}
