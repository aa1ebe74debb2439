/*
 * Contract for an interpreter that computes one result, either from a message's raw bytes or from
 * a set of variables whose values are already known.
 */
using System.Collections.Generic;

namespace Calmelia.CanSnifferFormula
{
    public interface IInterpreter
    {
        /// <summary>
        /// Calculates the result based on the input data.
        /// </summary>
        /// <param name="data">The input data</param>
        /// <returns>The returned result</returns>
        object Calculate(byte[] data);

        /// <summary>
        /// Calculates the result of the expression
        /// </summary>
        /// <param name="variables">The input variables</param>
        /// <returns>The returned result</returns>
        object Calculate(IEnumerable<Variable> variables);
    }
}
