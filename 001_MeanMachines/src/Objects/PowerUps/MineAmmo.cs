using TALBETRA;
using MeanMachines.Scenes;
using Microsoft.Xna.Framework;
using MeanMachines.Objects.Player;

namespace MeanMachines.Objects.PowerUps
{
    /// <summary>
    /// A power up that adds ammo to the mines.
    /// </summary>
    public class MineAmmo : PowerUp
    {

        /// <summary>
        /// Called when the powerup is affected.
        /// </summary>
        /// <param name="taker">The object that affected the power up.</param>
        protected override void Affect(Core taker)
        {
            AudioPlayer.PlaySound("Ammo", taker);

            // The pickup switches the secondary to Mine only when none is selected. It does not
            // replace another secondary.
            if (Battle.GetPlayerInformation(taker.PlayerIndex).SecondaryWeapon == WeaponTypes.Normal)
            {
                Battle.GetPlayerInformation(taker.PlayerIndex).SecondaryWeapon = WeaponTypes.Mine;

                // A detached weapon keeps its sprite. The stored choice still changes.
                if (taker.Weapon.IsJointed)
                {
                    taker.Weapon.WeaponType = Battle.GetPlayerInformation(taker.PlayerIndex).SecondaryWeapon;
                }
            }

            // Mine ammo is always added, even when another secondary stays selected.
            Battle.GetPlayerInformation(taker.PlayerIndex).WeaponCharges[(int)WeaponTypes.Mine] += Balance.AMMO_AMOUNT_MINE;
        }

        /// <summary>
        /// Creates a new collectible.
        /// </summary>
        /// <param name="scene">The scene to use.</param>
        /// <param name="position">The position of the collectible.</param>
        public MineAmmo(Battle scene, Vector2 position)
            : base(scene, position)
        {
            Sprite = SpriteLibrary.Get("PowerUps/MineAmmo");
        }



    }
}
