/*
 * Contract for finding the variables a filter text refers to, with extra implementation-specific
 * arguments.
 */
using System.Collections.Generic;

namespace Calmelia.CanSnifferFormula
{
    public interface IVariableFinder
    {

        IEnumerable<Variable> FindVariables(string filterForm, params object[] additionalInfo);
        
    }
}
