/*
 * Contract for building a comparer from a pattern, with extra arguments whose meaning depends on
 * the implementation.
 */
namespace Calmelia.CanSnifferFormula
{
    public interface IComparerFactory
    {
        IComparer CreateComparer(string expression, params object[] additionalInfo);
    }
}
