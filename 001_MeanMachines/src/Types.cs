/*
 * Shared enums for robots, maps, modes, finishing places and match settings. Several have explicit
 * values that the game code compares or does arithmetic with.
 */
using System;

namespace MeanMachines
{
	public enum Robots
	{
		Rose,
		Peecook,
		MacDonk,
		SexyPervserverence,
		Blanc
	}

	public enum Maps
	{ 
		Platforms,
		Floor,
		Bunkers,
		Void
    }

	public enum GameTypes
	{
		Race,
		Battle
	}

	public enum FinishPositions
	{
		NotFinished = -1,
		First = 0,
		Second = 1,
		Third = 2,
        Fourth = 3
	}

	public enum MapTypes
	{
        Empty = -1,
		Simple = 0,
		Standard = 1,
		Hazardous = 2
	}

	public enum ItemRates
	{
		None = 0,
		Low = 4,
		Normal = 2,
		High = 1
	}

	/// <summary>
	/// Thruster divides fuel drain by this value, so Double halves the drain. Infinite is checked
	/// before that division.
	/// </summary>
	public enum FuelLevels
	{
		Normal = 1,
		Double = 2,
		Infinite = -1
	}

	public enum EndConditions
	{
		Time,
		Stock
	}

	public enum OwnerIndex
	{ 
		One,
		Two,
		Three,
		Four,
		None
	}
}
