/*
 * Declares three vector input sources: both thumbsticks and the mouse.
 */
namespace TALBETRA
{
    public enum VectorInputs
    {
        ThumbstickLeft, ThumbstickRight, Mouse
    }
}
