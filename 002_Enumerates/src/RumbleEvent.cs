using System;
using Microsoft.Xna.Framework;

namespace TALBETRA
{
    /// <summary>
    /// One rumble request aimed at a single controller. Its fields stay public and writable after
    /// construction.
    /// </summary>
    public class RumbleEvent
    {
        public PlayerIndex Affected;
        public float Amount;
        public int Time;
        public RumbleType Type;

        /// <summary>
        /// Constructs a new RumbleEvent
        /// </summary>
        /// <param name="affected">What PlayerIndex should be affected by this event</param>
        /// <param name="amount">How much the event should rumble (between 0 and 1)</param>
        /// <param name="time">How long in frames the event should rumble</param>
        /// <param name="type">What type the event should rumble in</param>
        public RumbleEvent(PlayerIndex affected, float amount, int time, RumbleType type) 
        {
            Affected = affected;
            // Stored unchecked, so callers must keep amount within 0 to 1 themselves.
            Amount = amount;
            Time = time;
            Type = type;
        }
    }
}
