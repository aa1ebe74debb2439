/*
 * Builds the interpreter of a receive formula over the formula's live variable collection, and
 * tells whether the formula of the last Create parsed.
 */
using System.Collections.Generic;

namespace Calmelia.CanSnifferFormula
{
    public class InterpreterFactory : IInterpreterFactory, IErrorable
    {
        private bool lastCreationError;
        private string lastCreationErrorMessage = string.Empty;

        /// <summary>
        /// additionalInfo holds the number system and then the collection of UserVariableConfig.
        /// </summary>
        public IInterpreter Create(string expression, string dataExpression, params object[] additionalInfo)
        {
            IEnumerable<Variable> intermediateVariables;
            return InterpreterCreator.CreateInterpreterFromUserVariables(expression, (IEnumerable<UserVariableConfig>)additionalInfo[1], out lastCreationError, out lastCreationErrorMessage, out intermediateVariables);
        }

        public bool LastCreationError
        {
            get
            {
                return lastCreationError;
            }
        }

        public string LastCreationErrorMessage
        {
            get
            {
                return lastCreationErrorMessage;
            }
        }
    }
}
