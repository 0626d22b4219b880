/*
 * Declares gamepad input names: directions, face buttons, bumpers, triggers, left-thumbstick
 * directions, Start, Back, BigButton, and None first.
 */
namespace TALBETRA
{
    public enum GamePadInputs
    {
        None,
        Left,
        Right,
        Up,
        Down,
        A, B, X, Y,
        BumperLeft, BumperRight,
        TriggerLeft, TriggerRight,
        ThumbstickLeftLeft, ThumbstickLeftRight, ThumbstickLeftUp, ThumbstickLeftDown,
        Start, Back, BigButton
    }
}
