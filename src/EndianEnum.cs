/*
 * Byte-order choices for reading a value, with display text for each.
 */
using System.ComponentModel;

namespace Calmelia.CanSnifferFormula
{
    public enum EndianEnum
    {
        None,
        [Description("Little Endian")]
        LittleEndian = 0,
        [Description("Big Endian")]
        BigEndian
    };
}
