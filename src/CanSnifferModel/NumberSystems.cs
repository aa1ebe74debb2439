/*
 * Number systems in which frame data and its patterns are written.
 */
namespace Calmelia.CanSnifferModel
{
    public enum NumberSystems
    {
        Hexadecimal,
        Binary
    }
}
