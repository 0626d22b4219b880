/*
 * Declares four origin values: Zero, Start, Middle and End.
 */
namespace TALBETRA
{
    public enum OriginStarts
    {
        Zero, Start, Middle, End
    }
}
