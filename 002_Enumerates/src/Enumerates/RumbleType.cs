/*
 * Declares two rumble values: LowFrequency first, then HighFrequency.
 */
namespace TALBETRA
{
    public enum RumbleType
    {
        LowFrequency, HighFrequency
    }
}
