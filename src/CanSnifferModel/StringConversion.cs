/*
 * Turns bytes into binary or hex text and back. Each byte is 8 binary digits or 2 upper-case hex
 * digits, with no separators. Reading pads the text on the left to whole bytes and reads any
 * character that is not a digit of the radix, such as the x of a template, as 0.
 */
using System;
using System.Linq;

namespace Calmelia.CanSnifferModel
{
    public static class StringConversion
    {
        private const string Digits = "0123456789ABCDEF";

        public static string ByteArrayToString(byte[] bytes, int radix)
        {
            return string.Concat(bytes.Select(b => radix == 2 ? Convert.ToString(b, 2).PadLeft(8, '0') : b.ToString("X2")));
        }

        public static byte[] StringToByteArray(this string text, int radix = 16)
        {
            int digitsPerByte = radix == 2 ? 8 : 2;
            text = text.PadLeft((text.Length + digitsPerByte - 1) / digitsPerByte * digitsPerByte, '0');
            byte[] bytes = new byte[text.Length / digitsPerByte];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)text.Substring(i * digitsPerByte, digitsPerByte).Aggregate(0, (value, c) => value * radix + Math.Max(DigitValue(c, radix), 0));
            }
            return bytes;
        }

        /// <summary>
        /// Reads a hex identifier into bytes, least significant first.
        /// </summary>
        public static byte[] StringToByteArrayHeader(this string text)
        {
            return text.StringToByteArray().Reverse().ToArray();
        }

        /// <summary>
        /// The value of a digit of the radix, either case; -1 for any other character.
        /// </summary>
        public static int DigitValue(char c, int radix)
        {
            int value = Digits.IndexOf(char.ToUpperInvariant(c));
            return value < radix ? value : -1;
        }
    }
}
