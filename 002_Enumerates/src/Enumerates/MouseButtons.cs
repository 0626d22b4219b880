/*
 * Declares mouse button names, with None first and scrolling directions separate.
 */
namespace TALBETRA
{
    public enum MouseButtons
    {
        None, Left, Middle, MiddleScrollUp, MiddleScrollDown, Right
    }
}
