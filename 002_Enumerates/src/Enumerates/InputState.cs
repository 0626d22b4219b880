/*
 * Declares three input states: Pressed, Down and Released, in order.
 */
namespace TALBETRA
{
    public enum InputState
    {
        Pressed, Down, Released
    }
}
