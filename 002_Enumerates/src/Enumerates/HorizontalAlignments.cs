/*
 * Declares three horizontal alignment values: Left, Middle and Right.
 */
namespace TALBETRA
{
    public enum HorizontalAlignments
    {
        Left, Middle, Right
    }
}
