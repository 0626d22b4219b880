/*
 * Power-up that grants missile charges; a player whose secondary weapon is still Normal also gets
 * the missile launcher as secondary.
 */
using Microsoft.Xna.Framework;
using TALBETRA;

namespace MeanMachines.Objects.PowerUps
{
    public class MissileAmmo : PowerUp
    {
        public MissileAmmo(Scenes.Battle scene, Vector2 position)
            : base(scene, position)
        {
            Sprite = SpriteLibrary.Get("PowerUps/MissileAmmo");
        }

        protected override void Affect(Player.Core taker)
        {
            AudioPlayer.PlaySound("Ammo", taker);
            if (Battle.GetPlayerInformation(taker.PlayerIndex).SecondaryWeapon == WeaponTypes.Normal)
            {
                Battle.GetPlayerInformation(taker.PlayerIndex).SecondaryWeapon = WeaponTypes.MissileLauncher;
                // If the weapon is currently jointed, its type switches at once to the new
                // secondary.
                if (taker.Weapon.IsJointed)
                {
                    taker.Weapon.WeaponType = Battle.GetPlayerInformation(taker.PlayerIndex).SecondaryWeapon;
                }
            }
            // Charges are added even when the player keeps another secondary weapon.
            Battle.GetPlayerInformation(taker.PlayerIndex).WeaponCharges[(int)WeaponTypes.MissileLauncher] += Balance.AMMO_AMOUNT_MISSILE;
        }
    }
}
