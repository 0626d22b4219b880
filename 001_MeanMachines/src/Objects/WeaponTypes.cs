/*
 * Weapon kinds: HUD casts indices 0 to 2 to these, one item box each.
 */
namespace MeanMachines.Objects
{
	public enum WeaponTypes
	{
		Normal,
		MissileLauncher,
		Mine,
		ELEMENTS
	}
}
