/*
 * A named value that a formula reads.
 */
namespace Calmelia.CanSnifferFormula
{
    /// <summary>
    /// InterpreterCreator gives each new Variable only a Name, so its Value stays 0 until the
    /// caller sets it.
    /// </summary>
    public class Variable
    {
        private string name;
        private double value;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public double Value
        {
            get { return this.value; }
            set { this.value = value; }
        }
    }
}
