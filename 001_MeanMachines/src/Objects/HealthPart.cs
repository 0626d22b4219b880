/*
 * Adds owner-tagged health to battle objects that can be damaged and wrecked. Damage lowers Health
 * and records the attacker. When Health reaches zero, the chain OnZeroHealth, MakeThrash and
 * OnMadeThrash credits the last attacker with score and a wrecked part, unless that attacker owns
 * the part. Fade gives a separate path: alpha drops every Update until the object destroys itself.
 */
using System;
using Microsoft.Xna.Framework;
using MeanMachines.Scenes;

namespace MeanMachines.Objects
{
    public abstract class HealthPart : MeanObject
    {
        #region Properties
        public OwnerIndex Index
        {
            get { return index; }
            private set { index = value; }
        }
        private OwnerIndex index;

        public Boolean FadeToRedOnDamage
        {
            get { return fadeToRedOnDamage; }
            set { fadeToRedOnDamage = value; }
        }
        private Boolean fadeToRedOnDamage = true;

        /// <summary>
        /// The setter clamps at zero and raises HealthMax when the value goes above it. When
        /// FadeToRedOnDamage is set, it tints toward red: at 25 of 100 the blend is (1, 0.25,
        /// 0.25).
        /// </summary>
        public float Health
        {
            get { return health; }
            set
            {
                health = Math.Max(0, value);
                if (Health > HealthMax)
                    HealthMax = Health;

                if (FadeToRedOnDamage)
                    Blending = new Color(1, Health / HealthMax, Health / HealthMax);
            }
        }
        private float health = 1;

        public float HealthMax
        {
            get { return healthMax; }
            protected set { healthMax = value; }
        }
        private float healthMax;

        public Boolean CanRecieveDamage
        {
            get { return canRecieveDamage; }
            set { canRecieveDamage = value; }
        }
        private Boolean canRecieveDamage = true;

        public OwnerIndex LastAttacker
        {
            get { return lastAttacker; }
            set { lastAttacker = value; }
        }
        private OwnerIndex lastAttacker = OwnerIndex.None;
        #endregion Properties


        #region Variables
        private Boolean fadeAway;
        #endregion Variables


        #region Constructor
        public HealthPart(Battle scene, Vector2 position, OwnerIndex index)
            : base(scene, position)
        {
            Index = index;
        }
        #endregion Constructor


        #region Methods
        protected override void OnNewBody()
        {
            base.OnNewBody();
            Body.LinearDamping = 0.5f;
            Body.Restitution = 0.2f;
            // Sleeping is turned off so parts keep being simulated when at rest.
            Body.SleepingAllowed = false;

            Body.IgnoreGravity = false;
        }

        /// <summary>
        /// Returns the health actually removed. With 10 health and amount 25, Health clamps to 0
        /// and 10 is returned. Nothing happens, and 0 is returned, once the part is dead or
        /// CanRecieveDamage is false.
        /// </summary>
        public float Damage(float amount, OwnerIndex source)
        {
            if (CanRecieveDamage && Health > 0)
            {
                float oldHealth = Health;

                Health -= amount;
                // LastAttacker is set before OnZeroHealth runs, so OnMadeThrash credits this
                // attack's source.
                LastAttacker = source;
                if (Health <= 0)
                {
                    OnZeroHealth();
                    // Turns the part white again after the red tint from the Health setter,
                    // whatever an OnZeroHealth override did.
                    Blending = Color.White;
                }

                return oldHealth - Health;
            }
            else
                return 0;
        }

        protected virtual void OnZeroHealth()
        {
            MakeThrash();
            Blending = Color.White;
        }

        protected override void OnDestroyed()
        {
            // Stops any later Damage from counting before the base teardown runs.
            CanRecieveDamage = false;
            base.OnDestroyed();
        }

        /// <summary>
        /// Fading parts collide only with SOLIDS and WALLS while they vanish.
        /// </summary>
        public void Fade()
        {
            fadeAway = true;
            Body.CollidesWith = SOLIDS | WALLS;
        }

        public override void Update(GameTime gameTime)
        {
            if (fadeAway)
            {
                // Alpha drops 1/60 per Update, so a fully opaque part takes 60 updates to reach
                // zero and be destroyed.
                Alpha -= 1f / 60f;
                if (Alpha <= 0)
                    Destroy();
            }

            base.Update(gameTime);
        }

        protected override void OnMadeThrash()
        {
            // No score goes out for unattributed damage or for a player wrecking their own part.
            if (LastAttacker != OwnerIndex.None && LastAttacker != Index)
            {
                Battle.GetPlayerInformation(LastAttacker.ToPlayerIndex()).Score += Balance.REMOVE_PART_SCORE_GAIN;
                // PartsWrecked is indexed by the wrecked part's owner, not by the attacker.
                Battle.GetPlayerInformation(LastAttacker.ToPlayerIndex()).PartsWrecked[(int)Index]++;
            }

            base.OnMadeThrash();
        }
        #endregion Methods
    }
}
