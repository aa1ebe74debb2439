/*
 * Compiles a formula over a collection of user variables into an interpreter, and tells whether
 * the formula parsed. An interpreter is returned for a bad formula too; it then calculates NaN.
 */
using System.Collections.Generic;
using System.Linq;
using NCalc;

namespace Calmelia.CanSnifferFormula
{
    public static class InterpreterCreator
    {
        /// <summary>
        /// intermediateVariables holds one new Variable per user variable, in their order and
        /// named after it, for the caller to fill before Calculate.
        /// </summary>
        public static IInterpreter CreateInterpreterFromUserVariables(string formula, IEnumerable<UserVariableConfig> userVariables, out bool error, out string errorMessage, out IEnumerable<Variable> intermediateVariables)
        {
            Expression expression = new Expression(formula);
            error = expression.HasErrors();
            errorMessage = error ? expression.Error.Message : string.Empty;
            intermediateVariables = userVariables.Select(config => new Variable { Name = config.Name }).ToList();
            return new FormulaInterpreter(formula, userVariables);
        }
    }
}
