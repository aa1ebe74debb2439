/*
 * Contract for a pattern that tells whether a frame's bytes match it.
 */
namespace Calmelia.CanSnifferFormula
{
    public interface IComparer
    {
        bool Compare(byte[] data);
    }
}
