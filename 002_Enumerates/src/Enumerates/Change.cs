/*
 * Declares two named values, X and Y, with default numbering.
 */
namespace TALBETRA
{
    public enum Change
    {
        X, Y
    }
}
