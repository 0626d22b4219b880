/*
 * Divides by the fixed factor to get metres and multiplies by it to get pixels: 160 pixels are 2
 * metres.
 */
using Microsoft.Xna.Framework;

namespace TALBETRA
{
    /// <summary>
    /// Converts between display units (pixels) and simulation units (meters).
    /// </summary>
    public static class ConvertUnits
    {
        public const float PIXELS_PER_METER = 80;

        public static float ToSimUnits(float displayUnits)
        {
            return displayUnits / PIXELS_PER_METER;
        }
        /// <summary>
        /// Float division here, so 40 pixels give 0.5 rather than 0.
        /// </summary>
        public static float ToSimUnits(this int displayUnits)
        {
            return displayUnits / PIXELS_PER_METER;
        }
        public static Vector2 ToSimUnits(this Vector2 displayUnits)
        {
            return displayUnits / PIXELS_PER_METER;
        }
        public static Vector2 ToDisplayUnits(Vector2 simUnits)
        {
            return simUnits * PIXELS_PER_METER;
        }
    }
}
