/*
 * A short-lived projectile tagged with its owner's index that ends on its first physics contact or
 * when its fade runs out. Its body is set up as a fast weapon that ignores its owner's category,
 * bullets and other weapons. Destruction plays a sound and spawns an Explosion with the same owner
 * at its bounding-box center.
 */
using System;

using Microsoft.Xna.Framework;

using FarseerPhysics.Dynamics;

using TALBETRA;

namespace MeanMachines.Objects
{
    public class Missile : MeanObject
    {
        public OwnerIndex Index { get; private set; }
        public Missile(MeanMachines.Scenes.Battle scene, Vector2 position, OwnerIndex creator)
            : base(scene, position)
        {
            Index = creator;

            // The owner index picks the sprite variant, so each owner's missiles look different.
            Sprite = SpriteLibrary.Get("Bullets/Missile" + (int)Index);

            // Both arguments scale with the frame rate; at 60 frames per second they are 90 and 6.
            FadeAndDestroy((int)(Engine.FrameRate * 1.5f), Engine.FrameRate / 10);
        }

        protected override void OnNewBody()
        {
            base.OnNewBody();

            Body.CollisionCategories = WEAPONS;
            Body.CollidesWith = Category.All & ~GetCollisionCategory(Index) & ~BULLETS & ~WEAPONS;
            // Farseer's bullet flag turns on continuous collision detection, so a fast body does
            // not pass through thin fixtures between steps.
            Body.IsBullet = true;
            Body.Mass = 1;
            Body.OnCollision += OnCollision;
        }
        private bool OnCollision(
            FarseerPhysics.Dynamics.Fixture fixtureA,
            FarseerPhysics.Dynamics.Fixture fixtureB,
            FarseerPhysics.Dynamics.Contacts.Contact contact)
        {
            // A contact that arrives after the missile is already destroyed returns early, so
            // Destroy runs only once.
            if (IsDestroyed) {
                return false;
            }

            Destroy();

            // Returning false tells Farseer to ignore the contact, so the missile never pushes
            // what it hits.
            return false;
        }

        protected override void OnDestroyed()
        {
            AudioPlayer.PlaySound("MissileExplosion", this);

            new Explosion(Battle, HelpFunctions.ToVector2(BoundingBox.Center), Index, 2f);

            base.OnDestroyed();
        }
    }
}
