/*
 * Tracks one player's state for a match: score, weapon charges, fuel, reload timing and
 * statistics. Update must run once per tick to refill primary bullets through BulletCooldown.
 * Setting TravelDistance turns travel into score. PreviousSecondary and NextSecondary cycle
 * SecondaryWeapon over the charge slots and skip the empty ones.
 */
using Microsoft.Xna.Framework;
using System.Linq;
using MeanMachines.Objects;
using System;

namespace MeanMachines
{
    public class PlayerInformation
    {
        public PlayerIndex Index { get; private set; }
        WeaponTypes secondaryWeapon;
        public WeaponTypes SecondaryWeapon { get { return secondaryWeapon; } set { secondaryWeapon = value; } }
        int score;
        public int Score { get { return score; } set { score = value; } }

        int bulletCooldown;
        public int BulletCooldown { get { return bulletCooldown; } set { bulletCooldown = value; } }
        int bulletReloadTime;
        public int BulletReloadTime { get { return bulletReloadTime; } set { bulletReloadTime = value; } }

        /// <summary>
        /// The array is indexed by the WeaponTypes value. Slot 0 holds primary bullets, which the
        /// constructor fills to BULLETS_MAX and Update refills.
        /// </summary>
        int[] weaponCharges = new int[3];
        public int[] WeaponCharges { get { return weaponCharges; } }
        public float Fuel { get; set; }
        float[] damageDealt = new float[5];
        public float[] DamageDealt { get { return damageDealt; } }
        public float DamageDealtTotal { get { return DamageDealt.Sum(); } }
        public int ProjectilesFired { get; set; }
        public int ProjectilesHit { get; set; }
        /// <summary>
        /// With nothing fired this returns 0, avoiding the NaN from 0/0. For example, 3 hits from 4
        /// shots gives 0.75.
        /// </summary>
        public float Accuracy { get { return ProjectilesFired == 0 ? 0 : (float)ProjectilesHit / (float)ProjectilesFired; } }
        int[] partsWrecked = new int[5];
        public int[] PartsWrecked { get { return partsWrecked; } }
        int[] kills = new int[4];
        public int[] Kills { get { return kills; } }
        int destroyed;
        public int Destroyed { get { return destroyed; } set { destroyed = value; } }
        public int Selfdestructs { get; set; }
        public int Scorched { get; set; }
        public int Deaths
        {
            get { return Destroyed + Selfdestructs + Scorched; }
        }
        public int ItemsCollected { get; set; }
        int travelDistance;
        int travelDistanceScorer;
        public int TravelDistance
        {
            get { return travelDistance; }
            set
            {
                // Only the change in distance is banked. For example, going from 0 to 47 gives a
                // scorer of 47, a gain of 2 points and a remainder of 7 kept for later. A decrease
                // lowers the scorer, which delays later gains.
                travelDistanceScorer += value - travelDistance;
                travelDistance = value;
                if (travelDistanceScorer >= Balance.ASCENDING_LENGTH_FOR_SCORE_GAIN)
                {
                    int gain = travelDistanceScorer / Balance.ASCENDING_LENGTH_FOR_SCORE_GAIN;
                    Score += gain;
                    travelDistanceScorer -= gain * Balance.ASCENDING_LENGTH_FOR_SCORE_GAIN;
                }
            }
        }
        FinishPositions finishPosition = FinishPositions.NotFinished;
        public FinishPositions FinishPosition
        {
            get
            {
                return finishPosition;
            }
            set
            {
                finishPosition = value;
            }
        }

        int stock;
        public int Stock
        {
            get { return stock; }
            set { stock = value; }
        }

        public PlayerInformation(PlayerIndex index)
        {
            Index = index;
            WeaponCharges[0] = Balance.BULLETS_MAX;
            Fuel = 1.0f;
            BulletReloadTime = Balance.BULLET_RELOAD_TIME;
        }

        public void Update()
        {
            // Trace with 4 bullets: the cooldown is set to 20. After 20 calls it reaches 0 and
            // adds a bullet, making 5. The check below restarts the cooldown in the same call.
            // This continues until the count reaches 6, then the cooldown stays at 0.
            if (BulletCooldown > 0)
            {
                BulletCooldown--;
                if (BulletCooldown == 0)
                {
                    // The Min call caps the refill in case the charges were raised elsewhere
                    // meanwhile.
                    WeaponCharges[0] = Math.Min(Balance.BULLETS_MAX, WeaponCharges[0] + 1);
                }
            }
            if (BulletCooldown == 0 && WeaponCharges[0] < Balance.BULLETS_MAX)
            {
                BulletCooldown = BulletReloadTime;
            }
        }

        /// <summary>
        /// Steps backward through slots 2, 1 and 0, wrapping from below 0 to 2, and skips slots
        /// with zero charges. The loop always stops at slot 0 whatever its charges, so it ends even
        /// when every slot is empty.
        /// </summary>
        public void PreviousSecondary()
        {
            int weapon = (int)SecondaryWeapon;
            do
            {
                weapon--;
                if (weapon < 0)
                {
                    weapon = 2;
                }
            } while (WeaponCharges[weapon] == 0 && weapon != 0);
            SecondaryWeapon = (WeaponTypes)weapon;
        }

        /// <summary>
        /// This mirrors PreviousSecondary going forward, wrapping 3 back to 0, and it also always
        /// stops at slot 0.
        /// </summary>
        public void NextSecondary()
        {
            int weapon = (int)SecondaryWeapon;
            do
            {
                weapon++;
                if (weapon == 3)
                {
                    weapon = 0;
                }
            } while (WeaponCharges[weapon] == 0 && weapon != 0);
            SecondaryWeapon = (WeaponTypes)weapon;
        }
    }
}
