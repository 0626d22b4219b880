/*
 * Declares four values naming bounding and texture width or height.
 */
namespace TALBETRA
{
    public enum Relative
    {
        BoundingWidth, BoundingHeight, TextureWidth, TextureHeight
    }
}
