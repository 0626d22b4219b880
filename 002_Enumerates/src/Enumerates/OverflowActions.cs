/*
 * Declares three overflow values: Nothing, Clip and Scale, in order.
 */
namespace TALBETRA
{
    public enum OverflowActions
    {
        Nothing, Clip, Scale
    }
}
