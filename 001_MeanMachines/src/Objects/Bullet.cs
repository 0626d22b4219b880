using System;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using TALBETRA;
using Talbetra;
using MeanMachines.Objects.Player;
using MeanMachines.Scenes;

namespace MeanMachines.Objects
{
    /// <summary>
    /// A shot that spends its damage on HealthParts it passes through, and fades out after 1.5
    /// seconds if nothing stops it.
    /// </summary>
    public class Bullet : MeanObject
    {
        #region Fields

        public const float START_SCALE = 1.0f / 3;

        /// <summary>
        /// Handles the value of the Index-property.
        /// </summary>
        private OwnerIndex index;

        /// <summary>
        /// Handles the value of the Damage-property.
        /// </summary>
        private float damage;

        /// <summary>
        /// Handles the value of the Hit-property.
        /// </summary>
        private bool hit;

        #endregion

        #region Properties

        /// <summary>
        /// The index of the player that created the bullet.
        /// </summary>
        public OwnerIndex Index
        {
            get { return index; }
            private set { index = value; }
        }

        /// <summary>
        /// The damage the bullet deals.
        /// </summary>
        public float Damage
        {
            get { return damage; }
            set { damage = value; }
        }

        /// <summary>
        /// Whether the projectile hit an enemy yet.
        /// </summary>
        public bool Hit
        {
            get { return hit; }
            private set { hit = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new bullet.
        /// </summary>
        /// <param name="scene">The scene used.</param>
        /// <param name="position">The position of the object.</param>
        /// <param name="index">The index of the player that created the bullet.</param>
        /// <param name="force">The force of the shot.</param>
        public Bullet(Battle scene, Vector2 position, OwnerIndex index, float force) : base(scene, position)
        {
            damage = 3f;

            Index = index;

            AffectedByForces = false;
            // The scale factor is 1/3 at force 1 and 1 at force 2. Damage is 3 at force 1 and 15
            // at force 2.
            Scale *= START_SCALE+(force-1f)*(2.0f/3);
            Damage *= 1f + (force - 1f) * 4;
            if (Index == OwnerIndex.None)
            {
                Sprite = SpriteLibrary.Get("Bullets/BulletLarge" + (int)Index);
            }
            else
            {
                Sprite = SpriteLibrary.Get("Bullets/BulletLarge" + (int)this.GameEngine.GetPlayer(Index.ToPlayerIndex()).RobotIndex);
            }

            if (Index != OwnerIndex.None)
                Battle.GetPlayerInformation(index.ToPlayerIndex()).ProjectilesFired++;

            // Lives 1.5 seconds of frames, and the last tenth of a second is the fade.
            FadeAndDestroy((int)(Engine.FrameRate * 1.5f), Engine.FrameRate / 10);
        }

        #endregion

        /// <summary>
        /// Code that runs when the body is created.
        /// </summary>
        protected override void OnNewBody()
        {
            base.OnNewBody();

            Body.CollisionCategories = BULLETS | WEAPONS;
            // Never hits its own owner's category, debris, or other bullets and weapons. IsBullet
            // turns on continuous collision so fast shots don't tunnel.
            Body.CollidesWith = Category.All & ~GetCollisionCategory(Index) & ~THRASH & ~WEAPONS & ~BULLETS;
            Body.IsBullet = true;
            Body.OnCollision += OnCollision;
        }

        private bool OnCollision(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            // Contacts can still be reported after Destroy in the same step.
            if (IsDestroyed)
                return false;

            // fixtureB belongs to the other body. Every body's UserData is assumed to be a
            // PhysicObject<Inputs>.
            var other = (PhysicObject<Inputs>)fixtureB.Body.UserData;

            if (other is HealthPart)
            {
                var part = (HealthPart)other;

                if(other is Shield)
                    AudioPlayer.PlaySound("Absorb", this);
                else if (other is Environment.Sheep)
                    AudioPlayer.PlaySound("HitFlesh", this);
                else
                    AudioPlayer.PlaySound("Hit", this);

                var damageTaken = part.Damage(Damage, Index);

                // Leftover damage lets the bullet carry on into further parts.
                Damage -= damageTaken;

                // Score and hit statistics count once per bullet, so only the first part's damage
                // goes into DamageDealt.
                if (!Hit)
                {
                    
                    if (Index != OwnerIndex.None)
                    {
                        Battle.GetPlayerInformation(Index.ToPlayerIndex()).Score += Balance.BULLET_HIT_SCORE_GAIN;
                        Battle.GetPlayerInformation(index.ToPlayerIndex()).DamageDealt[(int)part.Index] += damageTaken;
                        Battle.GetPlayerInformation(index.ToPlayerIndex()).ProjectilesHit++;
                    }
                    Hit = true;
                }

                if (other is PlayerPart)
                {
                   
                    var playerPart = (PlayerPart)other;

                    //Small effect on the hit part
                    other.Body.ApplyTorque(10 * (BoundingBox.Center.X > other.BoundingBox.Center.X ? 1 : -1));
                    other.Body.ApplyLinearImpulse(ConvertUnits.ToSimUnits(HelpFunctions.SpeedVector(10, Angle)) * 10);

                    if (playerPart.Index != OwnerIndex.None)
                    {
                        Input.AddRumbleEvent(new RumbleEvent(playerPart.Index.ToPlayerIndex(), 1f, 20, RumbleType.LowFrequency));
                    }
                }
                // Small shots are removed on their first HealthPart hit even with damage left.
                if (Damage <= 0 || Scale.X < 0.5f)
                {
                    Destroy();
                }
            }
            else
            {
                Destroy();
            }

             

            // Returning false cancels the physical contact. The bullet's effect is applied by hand
            // above.
            return false;
        }
    }
}
