/*
 * Base of every captured or built frame.
 */
namespace Calmelia.CanSnifferModel
{
    public class FrameLLC
    {
    }
}
