/*
 * Converts an OwnerIndex to a PlayerIndex by a direct cast, throwing InvalidOperationException for
 * None.
 */
using Microsoft.Xna.Framework;
using System;

namespace MeanMachines
{
    public static class OwnerIndexOperations
    {
		public static PlayerIndex ToPlayerIndex(this OwnerIndex index)
		{
			if(index == OwnerIndex.None)
			{
				throw new InvalidOperationException("None is not a PlayerIndex");
			}
			return (PlayerIndex)index;
		}
    }
}
