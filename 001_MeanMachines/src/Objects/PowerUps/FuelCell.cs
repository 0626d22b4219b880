/*
 * Power-up that refuels its taker: it plays a sound and sets the player's fuel to
 * FUEL_CELL_MAX_FUEL_MULTIPLIER outright rather than adding to it.
 */
using Microsoft.Xna.Framework;
using TALBETRA;

namespace MeanMachines.Objects.PowerUps
{
    public class FuelCell : PowerUp
    {
        public FuelCell(Scenes.Battle scene, Vector2 position)
            : base(scene, position)
        {
            Sprite = SpriteLibrary.Get("PowerUps/FuelCell");
        }

        protected override void Affect(Player.Core taker)
        {
            AudioPlayer.PlaySound("Fuel", taker);
            Battle.GetPlayerInformation(taker.PlayerIndex).Fuel = Balance.FUEL_CELL_MAX_FUEL_MULTIPLIER;
        }
    }
}
