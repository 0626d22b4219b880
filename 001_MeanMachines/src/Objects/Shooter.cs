/*
 * Spawns weapons for one owner from an invisible object's position and angle. Fire resets Cooldown
 * to CooldownTime, creates a Bullet, Missile or Mine and plays a matching sound. Update lowers
 * Cooldown by one per update. Fire never checks Cooldown itself; it only resets it.
 */
using Microsoft.Xna.Framework;
using TALBETRA;

namespace MeanMachines.Objects {
    /// <summary>
    /// Shooter
    /// </summary>
    public class Shooter : GameObject<Inputs> {
        private OwnerIndex index;
        /// <summary>
        /// Shooter Index
        /// </summary>
        public OwnerIndex Index {
            get { return index; }
            private set { index = value; }
        }

        private float cooldown;
        /// <summary>
        /// Cooldown time
        /// </summary>
        public float Cooldown {
            get { return cooldown; }
            set { cooldown = value; }
        }
        /// <summary>
        /// Counted in updates, because Update subtracts 1 per step; with the default of 1, Cooldown
        /// is back at 0 one update after firing.
        /// </summary>
        private float cooldownTime = 1f;
        /// <summary>
        /// Cooldown
        /// </summary>
        public float CooldownTime {
            get { return cooldownTime; }
            set { cooldownTime = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="scene">Battlescene</param>
        /// <param name="position">Position</param>
        /// <param name="index">Index</param>
        public Shooter(MeanMachines.Scenes.Battle scene, Vector2 position, OwnerIndex index)
            : base(scene, position) {
            Index = index;
            Visible = false;
        }

        public override void Update(GameTime gameTime) {
            // Cooldown can end slightly below zero: 0.5 becomes -0.5. With a CooldownTime of 10,
            // it reaches 0 after ten updates.
            if (Cooldown > 0)
                Cooldown -= 1f;
            base.Update(gameTime);
        }

        /// <summary>
        /// Force 1 gives an uncharged shot at base speed.
        /// </summary>
        public void Fire(WeaponTypes toFire) {
            Fire(toFire, 1f);
        }

        public void Fire(WeaponTypes toFire, float force) {
            Cooldown = CooldownTime;

            switch (toFire) {
                case WeaponTypes.Normal:
                    // Speed is 500 * (0.5 + force / 2): force 1 gives 500 and force 2 gives 750.
                    // It is converted to simulation units before it goes on the body.
                    Bullet bullet = new Bullet((MeanMachines.Scenes.Battle)Scene, Position, Index, force) {
                        Body = { LinearVelocity = HelpFunctions.SpeedVector(500f * (0.5f + force / 2f), Angle).ToSimUnits() }
                    };

                    bullet.Angle = Angle;

                    // Forces above 1.1 count as charged and pass force / 2 to the sound as its
                    // "Force" parameter.
                    if (force > 1.1f)
                        AudioPlayer.PlaySound("ChargedBeam", this, 1f, "Force", force / 2);
                    else
                        AudioPlayer.PlaySound("Laser", this);
                    break;
                case WeaponTypes.MissileLauncher:
                    Missile missile = new Missile((MeanMachines.Scenes.Battle)Scene, Position, Index) {
                        Body = { LinearVelocity = HelpFunctions.SpeedVector(800f, Angle).ToSimUnits() }
                    };
                    missile.Angle = Angle;

                    AudioPlayer.PlaySound("MissileLauncher", this);
                    break;
                case WeaponTypes.Mine:
                    new Mine((MeanMachines.Scenes.Battle)Scene, Position, Index);
                    AudioPlayer.PlaySound("Mine", this);
                    break;

                // Any other WeaponTypes value throws, and Cooldown has already been reset by then.
                default:
                    throw new System.NotImplementedException("Weapon doesn't exist.");
            }
        }
    }
}
