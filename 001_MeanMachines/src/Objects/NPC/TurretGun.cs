/*
 * A turret part that aims at and shoots the nearest Core. The constructor creates a Shooter 60
 * units to the right and attaches it. Each update, while the turret is jointed and not far above
 * the view, it searches for a Core within range whose direction lies between LowerLimit and
 * UpperLimit. It then turns toward that target by a limited step. It fires only on an update where
 * its angle has reached the target angle and the shooter's cooldown has run out.
 */
using MeanMachines.Scenes;
using MeanMachines.Objects.Player;
using Microsoft.Xna.Framework;
using TALBETRA;

namespace MeanMachines.Objects
{
    public class TurretGun : HealthPart
    {
        const float RANGE = 1000;
        Shooter gunhole;
        float lowerLimit;
        public float LowerLimit { get { return lowerLimit; } set { lowerLimit = value; } }
        /// <summary>
        /// The default limits cover angles from 0 to Pi.
        /// </summary>
        float upperLimit = MathHelper.Pi;
        public float UpperLimit { get { return upperLimit; } set { upperLimit = value; } }

        public TurretGun(Battle scene, Vector2 position)
            : base(scene, position, OwnerIndex.None)
        {
            Health = 4;
            Sprite = SpriteLibrary.Get("Player/Weapon" + 4);
            Body.CollisionCategories = GetCollisionCategory(OwnerIndex.None);
            Body.CollidesWith = WEAPONS;

            //gunhole shoots
            gunhole = new Shooter(Battle, Position + new Vector2(60, 0), OwnerIndex.None);
            // This makes the turret fire more slowly than the shooter's default.
            gunhole.CooldownTime = 50;
            Attach(gunhole);
        }

        public override void Update(GameTime gameTime)
        {
            // The turret acts only while it is attached and its Y is greater than 150 units above
            // the top edge of the view area.
            if (IsJointed && Position.Y > Scene.View.Area.Top - 150)
            {
                //rotation
                float targetAngle = 0;
                // The angle test aims at the target's bounding-box centre, but the 1000-unit range
                // is measured between the Position values.
                GameObject<Inputs> nearestEnemy = Scene.Nearest(Position, typeof(Core), x =>
                    HelpFunctions.AngleInInterval(HelpFunctions.Angle(Position, HelpFunctions.ToVector2(x.BoundingBox.Center)), LowerLimit, UpperLimit) &&
                    Vector2.Distance(x.Position, Position) < RANGE);
                if (nearestEnemy != null)
                {
                    targetAngle = HelpFunctions.Angle(Position, HelpFunctions.ToVector2(nearestEnemy.BoundingBox.Center));
                    // The turret rotates at most 0.075 per update, so a wide swing takes several
                    // updates before it can fire.
                    Angle = HelpFunctions.PointAngleTowardsAngle(Angle, targetAngle, .075f);
                    // Zeroing the angular velocity keeps physics spin from undoing the angle set
                    // here.
                    Body.AngularVelocity = 0;
                    if (Angle == targetAngle)
                    {
                        if (gunhole.Cooldown <= 0)
                        {
                            gunhole.Fire(WeaponTypes.Normal);
                        }
                    }
                }
            }
            base.Update(gameTime);
        }
    }
}
