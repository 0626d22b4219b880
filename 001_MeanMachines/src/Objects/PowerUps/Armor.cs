/*
 * A power-up that, when taken, plays the armor sound on the taker and adds armor to its core.
 */
using Microsoft.Xna.Framework;
using MeanMachines.Objects.Player;
using MeanMachines.Scenes;

namespace MeanMachines.Objects.PowerUps
{
	public class Armor : PowerUp
	{
		public Armor(Battle scene, Vector2 position)
			: base(scene, position)
		{
			Sprite = SpriteLibrary.Get("PowerUps/Armor");
		}

		protected override void Affect(Core taker)
		{
			AudioPlayer.PlaySound("Armor", taker);
			taker.AddArmor();
		}
	}
}
