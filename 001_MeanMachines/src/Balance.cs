/*
 * Tuning constants for scoring, fuel, ammunition, reload timing, lava speed and world scale, read
 * directly by gameplay classes.
 */
namespace MeanMachines
{
    public static class Balance
    {
        public const int DEATH_SCORE_LOSS = 50;
        public const int BULLET_HIT_SCORE_GAIN = 4;
        public const int REMOVE_PART_SCORE_GAIN = 10;
        /// <summary>
        /// PlayerInformation.TravelDistance awards one score point for every 20 units of
        /// accumulated travel.
        /// </summary>
        public const int ASCENDING_LENGTH_FOR_SCORE_GAIN = 20;
        public const int KILL_CORE_SCORE_GAIN = 100;
        /// <summary>
        /// This is a static field rather than a const because C# constants cannot be arrays, so its
        /// four entries stay writable at run time.
        /// </summary>
        public static int[] GOAL_SCORE_GAIN = new int[] { 300, 200, 100, 0 };

        public const float FUEL_RECOVERY_RATE = 0.015f;
        public const float FUEL_DRAIN = 0.004f;

        public const int BULLETS_MAX = 6;
        public const int BULLET_RELOAD_TIME = 20;
        public const int AUTO_FIRE_COOLDOWN = 15;

        public const int AMMO_AMOUNT_MISSILE = 3;
        public const int AMMO_AMOUNT_MINE = 4;

        public const float FUEL_CELL_MAX_FUEL_MULTIPLIER = 2.5f;

        public const float LAVA_SPEED_START = 2.5f;
        public const float LAVA_SPEED_INCREASE = 5e-5f;

        public const int PIXELS_PER_METER = 80;
    }
}
