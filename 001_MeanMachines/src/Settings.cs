/*
 * Holds the options of one match: respawn time, item rate, shield and charge toggles, fuel level,
 * end condition, game type, map type and map.
 */
namespace MeanMachines
{
    /// <summary>
    /// A struct, so every assignment copies all settings; changing a copy leaves the original
    /// untouched.
    /// </summary>
    public struct Settings
    {
        int respawnTime;
        public int RespawnTime { get { return respawnTime; } set { respawnTime = value; } }

        ItemRates itemRate;
        public ItemRates ItemRate { get { return itemRate; } set { itemRate = value; } }

        bool shieldOn;
        public bool ShieldOn { get { return shieldOn; } set { shieldOn = value; } }

        bool chargeOn;
        public bool ChargeOn { get { return chargeOn; } set { chargeOn = value; } }

        FuelLevels fuelLevel;
        public FuelLevels FuelLevel { get { return fuelLevel; } set { fuelLevel = value; } }

        EndConditions endCondition;
        public EndConditions EndCondition { get { return endCondition; } set { endCondition = value; } }

        /// <summary>
        /// One number serves both end conditions, read as a time or as a stock depending on
        /// EndCondition.
        /// </summary>
        int timeOrStock;
        public int TimeOrStock { get { return timeOrStock; } set { timeOrStock = value; } }

        GameTypes gameType;
        public GameTypes GameType { get { return gameType; } set { gameType = value; } }

        MapTypes mapType;
        public MapTypes MapType { get { return mapType; } set { mapType = value; } }

        Maps map;
        public Maps Map { get { return map; } set { map = value; } }
    }
}
