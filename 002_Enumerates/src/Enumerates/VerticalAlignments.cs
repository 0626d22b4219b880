/*
 * Declares three vertical alignment values: Top, Middle and Bottom.
 */
namespace TALBETRA
{
    public enum VerticalAlignments
    {
        Top, Middle, Bottom
    }
}
