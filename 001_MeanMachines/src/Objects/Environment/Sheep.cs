/*
 * A sheep with health that hops around the arena. It jumps when it has stood still too long or
 * lands on another body, and it turns around when it bumps into something. It dies in the lava or
 * at zero health: dying scatters one debris piece per frame of its dead sprite, spawns a random
 * power-up and destroys the sheep. Its direction only flips the sprite and tilts each jump.
 */
using System;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Talbetra;
using TALBETRA;

namespace MeanMachines.Objects.Environment
{
    public class Sheep : HealthPart
    {
        /// <summary>
        /// Counts updates in a row with speed under 0.1; any movement resets it.
        /// </summary>
        private int stoodStillTime;
        /// <summary>
        /// Drops by one every update and is set to 60 on each turn, so bumps turn the sheep at most
        /// once per 60 updates.
        /// </summary>
        private int changeDirectionCooldown;

        public Sheep(Scenes.Battle scene, Vector2 position)
            : base(scene, position, OwnerIndex.None)
        {
            direction = 1;

            Sprite = SpriteLibrary.Get("PowerUps/Sheep");
            Body.CollisionCategories = MISC;
            Body.CollidesWith = Category.All & ~MISC;
            Body.OnCollision += OnCollision;
            Body.IgnoreGravity = false;
            Body.SleepingAllowed = false;
            Body.FixedRotation = true;

            if (Engine.Random.Next(2) == 0)
            {
                GoRight();
            }
            else
            {
                GoLeft();
            }
        }

        private int direction;

        private void GoLeft()
        {
            SpriteEffect = SpriteEffects.FlipHorizontally;
            direction = -1;
        }
        private void GoRight()
        {
            SpriteEffect = SpriteEffects.None;
            direction = 1;
        }

        private void Jump()
        {
            AudioPlayer.PlaySound("Sheep", this);
            // Tilts the launch away from straight up by 0.2 to 0.6 radians, scaled by direction:
            // direction 1 with a random 0.5 gives PiOver2 - 0.4, about 1.17.
            float angle = MathHelper.PiOver2 - (0.2f + (float)Engine.Random.NextDouble() * 0.4f) * direction;
            Body.LinearVelocity = HelpFunctions.SpeedVector(2f + (float)Engine.Random.NextDouble() * 0.65f, angle);
        }

        public override void Update(GameTime gameTime)
        {
            if (Body.LinearVelocity.Length() < 0.1f)
            {
                stoodStillTime++;
                // After 61 still updates in a row the sheep hops and the counter starts again.
                if (stoodStillTime > 60)
                {
                    Jump();
                    stoodStillTime = 0;
                }
            }
            else
            {
                stoodStillTime = 0;
            }

            if (BoundingBox.Bottom > Battle.Lava.Overlay.BoundingBox.Top)
            {
                Kill();
            }

            changeDirectionCooldown--;
            base.Update(gameTime);
        }

        private bool OnCollision(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            // A contact where the sheep's bottom is within 15 units of the other body's top counts
            // as a landing and causes a jump; any other contact is a bump.
            PhysicObject<Inputs> other = (PhysicObject<Inputs>)fixtureB.Body.UserData;
            if (other != null && Math.Abs(BoundingBox.Bottom - other.BoundingBox.Top) < 15)
            {
                Jump();
            }
            else
            {
                if (changeDirectionCooldown <= 0)
                {
                    changeDirectionCooldown = 60;
                    if (direction == -1)
                    {
                        GoRight();
                    }
                    else if (direction == 1)
                    {
                        GoLeft();
                    }
                }
            }
            // Returning false for bullets makes Farseer ignore that contact, so bullets pass
            // through the sheep physically.
            return !(other is Bullet);
        }

        private void Kill()
        {
            AudioPlayer.PlaySound("SheepDie", this);
            Sprite deadSprite = SpriteLibrary.Get("PowerUps/SheepDead");
            for (int i = 0; i < deadSprite.Frames; i++)
            {
                MeanObject piece = new MeanObject(Battle, Position);
                piece.FrameIndex = i;
                piece.Sprite = deadSprite;
                piece.Body.IgnoreGravity = false;
                piece.MakeThrash();
                float angle = (float)Engine.Random.NextDouble() * MathHelper.TwoPi;
                // Each piece gets an impulse of the same strength in a random direction and a
                // random torque between -1 and 1.
                piece.Body.ApplyLinearImpulse(ConvertUnits.ToSimUnits(HelpFunctions.SpeedVector(30f, angle)));
                piece.Body.ApplyTorque(1f - (float)Engine.Random.NextDouble() * 2f);
            }

            Battle.CreateRandomPowerUp(Position, false);

            Destroy();
        }

        protected override void OnZeroHealth()
        {
            Kill();
        }
    }
}
