/*
 * Contract for building an interpreter from an expression and a second data expression, with extra
 * arguments whose meaning depends on the implementation.
 */
namespace Calmelia.CanSnifferFormula
{
    public interface IInterpreterFactory
    {
        /// <summary>
        /// Creates an abstract machine based on the entered logical expression.
        /// </summary>
        /// <param name="expression">The logical expression</param>
        /// <returns>The returned abstract machine</returns>
        IInterpreter Create(string expression,string dataExpression,params object[] additionalInfo);
    }
}
