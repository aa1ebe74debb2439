/*
 * Lets an object report whether its last creation failed and why.
 */
namespace Calmelia.CanSnifferFormula
{
    public interface IErrorable
    {
        bool LastCreationError
        {
            get;
        }
        string LastCreationErrorMessage
        {
            get;
        }
    }
}
