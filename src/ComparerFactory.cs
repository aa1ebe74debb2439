/*
 * Builds the comparers of a receive formula: CreateComparer(header) for the header pattern, hex or
 * binary when it ends with 'b', and CreateComparer(data, numberSystem) for the data pattern.
 */
using Calmelia.CanSnifferModel;

namespace Calmelia.CanSnifferFormula
{
    public class ComparerFactory : IComparerFactory
    {
        public IComparer CreateComparer(string expression, params object[] additionalInfo)
        {
            if (additionalInfo.Length > 0)
                return new PatternComparer(expression, (NumberSystems)additionalInfo[0] == NumberSystems.Binary ? 2 : 16, false);
            if (expression.EndsWith("b"))
                return new PatternComparer(expression.Substring(0, expression.Length - 1), 2, true);
            return new PatternComparer(expression, 16, true);
        }
    }
}
