/*
 * Declares four direction values: Left, Right, Up and Down.
 */
namespace TALBETRA
{
    public enum Directions
    {
        Left, Right, Up, Down
    }
}
