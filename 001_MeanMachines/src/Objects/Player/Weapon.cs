/*
 * Models the gun part jointed to a player's core. It aims from the core's aim vector, fires
 * through an attached shooter and switches its sprite to match the selected secondary weapon.
 * Ammunition lives in the player information's WeaponCharges array, which Fire checks and
 * decrements; emptying a secondary falls back to Normal. With charging enabled in settings,
 * pressing fire shoots a normal shot at once, holding builds charge up to 1 with rising sound and
 * glow, and releasing fires a shot with force 1 + charge. Without charging, a press, a held button
 * or auto-fire shoots whenever the shooter's cooldown allows.
 */
using System;
using System.Linq;
using TALBETRA;
using Microsoft.Xna.Framework;
using MeanMachines.Scenes;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework.Audio;

namespace MeanMachines.Objects.Player
{
    public class Weapon : PlayerPart
    {

        #region Fields

        /// <summary>
        /// Handles the value of the WeaponType-property.
        /// </summary>
        private WeaponTypes weaponType;

        /// <summary>
        /// The shooter that fires the projectiles.
        /// </summary>
        private Shooter gunhole;

        #endregion

        #region Properties

        /// <summary>
        /// Which weapon should be fired.
        /// </summary>
        public WeaponTypes WeaponType
        {
            get { return weaponType; }
            set
            {
                weaponType = value;
                // Only these three types change the sprite; any other value keeps the previous
                // one.
                switch(WeaponType)
                {
                    case WeaponTypes.Normal:
                        Sprite = SpriteLibrary.Get("Player/Weapon" + Creator.RobotIndex);
                        break;
                    case WeaponTypes.MissileLauncher:
                        Sprite = SpriteLibrary.Get("Player/MissileLauncher" + Creator.RobotIndex);
                        break;
                    case WeaponTypes.Mine:
                        Sprite = SpriteLibrary.Get("Player/MineLayer" + Creator.RobotIndex);
                        break;
                }
            }
        }
        
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new weapon.
        /// </summary>
        /// <param name="scene">The scene to use.</param>
        /// <param name="position">The position of the weapon.</param>
        /// <param name="creator">The core of the player that is using the weapon.</param>
        public Weapon(Battle scene, Vector2 position, Core creator) : base(scene,position,creator)
        {
            // The default aim of π/4 holds until the stick first passes the threshold.
            lastAngle = (float)Math.PI / 4;
            Health = 5f;
            WeaponType = WeaponTypes.Normal;
            gunhole = new Shooter(Battle, Position + new Vector2(60,0), Creator.Index);
            gunhole.CooldownTime = Balance.AUTO_FIRE_COOLDOWN;
            Attach(gunhole);
            Body.CollisionCategories = GetCollisionCategory(Creator.Index);
            Body.CollidesWith = THRASH | BULLETS;
            if (Creator.Index != OwnerIndex.None)
            {
                // An owned weapon starts on the player's stored secondary selection.
                this.WeaponType = Battle.GetPlayerInformation(Creator.PlayerIndex).SecondaryWeapon;
            }

            // The cue is started and paused at once. FireChargedShot later uses its paused state
            // to tell whether the charge got far enough to resume it.
            chargeSound = AudioPlayer.PlaySound("Charge", this);
            chargeSound.Pause();

            glow = new Glow(Battle, Position + new Vector2(60, 0), Creator);
            glow.Sprite = SpriteLibrary.Get("Player/ChargeGlow" + Creator.RobotIndex);
            glow.DepthValue = DepthValue - 1;
            // Size 0 keeps the glow invisible until charging grows it.
            glow.Size = 0;
            glow.SizeVariation = 0.1f;
            glow.AlphaVariation = 0.1f;
            glow.MiddleAlpha = 0.6f;
            Attach(glow);
        }

        private const float CHARGE_SPEED = 0.005f;

        private float charge;

        private Cue chargeSound;

        private bool charging = false;

        private Glow glow;

        #endregion

        #region Updating

        private float lastAngle;
        /// <summary>
        /// Updates the weapon.
        /// </summary>
        /// <param name="gameTime">The current time.</param>
        public override void Update(GameTime gameTime)
        {
            if (IsJointed)
            {
                if (Creator.Aim.Length() > Input.ThumbstickThreshold)
                {
                    // The last angle past the threshold is kept, so the gun holds its aim when the
                    // stick is let go. The angle is negated before becoming the body rotation.
                    lastAngle = -HelpFunctions.Angle(Vector2.Zero, Creator.Aim);
                }

                // Setting the rotation and zeroing angular velocity every update overrides any
                // spin physics gave the gun this step.
                Body.Rotation = lastAngle;
                Body.AngularVelocity = 0f;    
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Ends updating.
        /// </summary>
        /// <param name="gameTime">The current time.</param>
        public override void UpdateEnd(GameTime gameTime)
        {
            base.UpdateEnd(gameTime);
            if (IsJointed && Creator.Index != OwnerIndex.None)
            {

                if (Input.Get(Inputs.PreviousSecondary, InputState.Pressed, Creator.PlayerIndex))
                {
                    Battle.GetPlayerInformation(Creator.PlayerIndex).PreviousSecondary();
                    WeaponType = Battle.GetPlayerInformation(Creator.PlayerIndex).SecondaryWeapon;
                }

                if (Input.Get(Inputs.NextSecondary, InputState.Pressed, Creator.PlayerIndex))
                {
                    Battle.GetPlayerInformation(Creator.PlayerIndex).NextSecondary();
                    WeaponType = Battle.GetPlayerInformation(Creator.PlayerIndex).SecondaryWeapon;
                }

                if (this.GameEngine.Settings.ChargeOn)
                {
                    // The press fires an immediate normal shot and begins a charge.
                    if (!charging && Input.Get(Inputs.FirePrimary, InputState.Pressed, Creator.PlayerIndex))
                    {
                        charging = true;
                        Fire(WeaponTypes.Normal);
                    }

                    if (charging && Input.Get(Inputs.FirePrimary, InputState.Down, Creator.PlayerIndex))
                    {
                        var lastCharge = charge;
                        // At 0.005 per update, charge goes from 0 to 1 in 200 updates. The
                        // threshold just under 0.2 is still met after 40 steps despite float
                        // rounding. The charged sound and glow frame switch only on the update
                        // that reaches 1.
                        charge = charge.MoveTowards(1f, CHARGE_SPEED);

                        if (charge == 1f && lastCharge != 1f)
                        {
                            AudioPlayer.PlaySound("WeaponCharged", this);
                            glow.FrameIndex = 1;
                        }

                        if (charge >= 0.19999999f && chargeSound.IsPaused)
                        {
                            chargeSound.Resume();
                        }

                        // The cue's Force goes from 0.3 to 1.0 with charge. At full charge the
                        // glow reaches size 2 and turns 0.35 per update.
                        chargeSound.SetVariable("Force", 0.3f + charge * 0.7f);

                        glow.Size = charge*2;
                        glow.RotationSpeed = charge * 0.35f;
                    }

                    if (charging && Input.Get(Inputs.FirePrimary, InputState.Released, Creator.PlayerIndex))
                    {
                        FireChargedShot();
                    }

                    // Outside a charge, auto-fire still shoots normal rounds when aim exceeds 0.1
                    // and the cooldown has run out.
                    if (!charging && GameEngine.GetPlayer(Creator.PlayerIndex).AutoFire)
                    {
                        if (Creator.Aim.Length() > 0.1f && gunhole.Cooldown <= 0)
                        {
                            Fire(WeaponTypes.Normal);
                        }
                    }
                }
                else
                {
                    // A press always fires. Auto-fire with aim, or a held button, fires only when
                    // the cooldown is 0 or less.
                    if (Input.Get(Inputs.FirePrimary, InputState.Pressed, Creator.PlayerIndex) ||
                        ((GameEngine.GetPlayer(Creator.PlayerIndex).AutoFire && Creator.Aim.Length() > 0.1f) ||
                        Input.Get(Inputs.FirePrimary, InputState.Down, Creator.PlayerIndex)) && gunhole.Cooldown <= 0)
                    {
                        Fire(WeaponTypes.Normal);
                    }
                }

                // Secondary fire is blocked during a charge.
                if (!charging && Input.Get(Inputs.FireSecondary, InputState.Pressed, Creator.PlayerIndex))
                {
                    Fire(this.WeaponType);
                }
            }
        }

        private void FireChargedShot()
        {
            // A shot fires only if the cue was resumed, meaning charge reached about 0.2, so its
            // force ranges from about 1.2 to 2. Shorter holds just reset.
            if (!chargeSound.IsPaused)
            {
                Fire(WeaponTypes.Normal, 1f + charge);
                chargeSound.Pause();
            }

            charge = 0f;
            charging = false;

            glow.Size = 0;
            glow.FrameIndex = 0;
        }

        /// <summary>
        /// Fires a weapon if possible.
        /// </summary>
        /// <param name="toFire">The weapon to fire</param>
        private void Fire(WeaponTypes toFire)
        {
            Fire(toFire, 1f);
        }

        /// <summary>
        /// Fires a weapon if possible.
        /// </summary>
        /// <param name="toFire">The weapon to fire</param>
        /// <param name="force">How powered it is.</param>
        private void Fire(WeaponTypes toFire, float force)
        {
            // Normal shots consume charges too. With none left, a NoAmmo sound plays and a full
            // cooldown is imposed.
            if (Battle.GetPlayerInformation(Creator.PlayerIndex).WeaponCharges[(int)toFire] > 0)
            {
                gunhole.Fire(toFire, force);
                Battle.GetPlayerInformation(Creator.PlayerIndex).WeaponCharges[(int)toFire]--;

                // Emptying a secondary resets both the stored selection and this weapon's sprite
                // to Normal.
                if (toFire != WeaponTypes.Normal && Battle.GetPlayerInformation(Creator.PlayerIndex).WeaponCharges[(int)toFire] == 0)
                {
                    Battle.GetPlayerInformation(Creator.PlayerIndex).SecondaryWeapon = WeaponTypes.Normal;
                    this.WeaponType = WeaponTypes.Normal;
                }
            }
            else
            {
                AudioPlayer.PlaySound("NoAmmo", this);
                gunhole.Cooldown = gunhole.CooldownTime;
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// The code that runs when the weapon is destroyed.
        /// </summary>
        protected override void OnDestroyed()
        {
            // Stops the charge cue at once when the weapon is destroyed.
            chargeSound.Stop(AudioStopOptions.Immediate);
            base.OnDestroyed();
        }


        /// <summary>
        /// The code that runs when the weapon is made thrash.
        /// </summary>
        protected override void OnMadeThrash()
        {
            if (charging)
            {
                // A weapon made thrash mid-charge still releases its charged shot after 1.25
                // seconds' worth of frames, using the charge held at that time.
                Timer t = new Timer(this);
                t.Alarm += (s) => FireChargedShot();
                t.Start((int)(Engine.FrameRate * 1.25f));
            }
            base.OnMadeThrash();
        }

        #endregion

    }
}
