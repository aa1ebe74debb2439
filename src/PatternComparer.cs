/*
 * Matches a frame's header or data against a pattern written in hex or binary. Each digit of the
 * pattern must equal the frame's digit in that place; any other character, such as x, matches any
 * digit. Data must be exactly as long as the pattern. A header is the identifier, most significant
 * digit first, read right-aligned against the pattern: the identifier may have no non-zero digit
 * left of it.
 */
using System.Linq;
using Calmelia.CanSnifferModel;

namespace Calmelia.CanSnifferFormula
{
    public class PatternComparer : IComparer
    {
        private string pattern;
        private int radix;
        private bool header;

        public PatternComparer(string pattern, int radix, bool header)
        {
            this.pattern = pattern;
            this.radix = radix;
            this.header = header;
        }

        public bool Compare(byte[] data)
        {
            // A header's bytes come least significant first.
            string text = StringConversion.ByteArrayToString(header ? data.Reverse().ToArray() : data, radix);
            if (header)
            {
                text = text.PadLeft(pattern.Length, '0');
                if (text.Substring(0, text.Length - pattern.Length).Any(c => c != '0'))
                    return false;
                text = text.Substring(text.Length - pattern.Length);
            }
            if (text.Length != pattern.Length)
                return false;
            for (int i = 0; i < pattern.Length; i++)
            {
                int digit = StringConversion.DigitValue(pattern[i], radix);
                if (digit >= 0 && digit != StringConversion.DigitValue(text[i], radix))
                    return false;
            }
            return true;
        }
    }
}
