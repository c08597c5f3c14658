/*
 * Converts between Unicode and the 8-bit forms of stored text, using a lookup table for ArmSCII-8
 * and code page 1251 for Russian. It also gives T-SQL-style 1-based STUFF and SUBSTRING, yyyyMMdd
 * formatting and parsing, and a loose string-to-bool test. The static constructor registers the
 * code-page provider before any member runs, which GetEncoding(1251) needs on .NET Core.
 */
using System;
using System.Globalization;
using System.Text;

namespace QuataVik.Enterpise.Service.Utils
{
    /// <summary>
    /// Armenian text is kept 8-bit in ArmSCII-8 and reaches the code as the Latin-1 chars of those bytes;
    /// Russian text is kept in Windows-1251 the same way.
    /// </summary>
    public static class StringExtension
    {
        // Unicode of the ArmSCII-8 bytes 0xA2..0xFE
        private static readonly char[] ArmSCII8 = BuildArmSCII8();

        static StringExtension()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        private static char[] BuildArmSCII8()
        {
            // Holds 93 slots, one per byte from 0xA2 to 0xFE, since 0xFF minus 0xA2 equals 0xFE
            // minus 0xA2 plus 1.
            var table = new char[0xFF - 0xA2];
            "\u0587\u0589\u0029\u0028\u00BB\u00AB\u2014\u002E\u055D\u002C\u002D\u058A\u2026\u055C\u055B\u055E".CopyTo(0, table, 0, 16);
            // After the 16 literal entries, each of the 38 steps fills two adjacent slots,
            // covering slots 16 to 91; slot 92 is set below.
            for (int i = 0; i < 38; i++)
            {
                table[16 + 2 * i] = (char)(0x0531 + i);
                table[17 + 2 * i] = (char)(0x0561 + i);
            }
            table[0xFE - 0xA2] = '\u055A';
            return table;
        }

        public static string ToArmenianUnicode(this string text)
        {
            if (text == null)
            {
                return null;
            }
            var result = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                // Chars outside 0xA2 to 0xFE pass through unchanged; char 0xA2 takes table slot 0.
                result.Append(c >= 0xA2 && c <= 0xFE ? ArmSCII8[c - 0xA2] : c);
            }
            return result.ToString();
        }

        public static string ToArmenianUnicode(this byte[] bytes)
        {
            // Latin-1 maps each byte to the char with the same code, so the bytes reach the table
            // lookup intact.
            return bytes == null ? null : Encoding.Latin1.GetString(bytes).ToArmenianUnicode();
        }

        public static string ToArmenianANSI(this string text)
        {
            if (text == null)
            {
                return null;
            }
            var result = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                // ASCII chars are never looked up, so ASCII entries in the table cannot turn them
                // into high bytes; a char found in the table becomes 0xA2 plus its first index,
                // and anything else passes through.
                int index = c < 0x80 ? -1 : Array.IndexOf(ArmSCII8, c);
                result.Append(index < 0 ? c : (char)(0xA2 + index));
            }
            return result.ToString();
        }

        public static string ToRussianUnicode(this string text)
        {
            if (text == null)
            {
                return null;
            }
            // Latin-1 gives back one byte per char, which are the stored bytes, and code page 1251
            // then decodes them.
            return Encoding.GetEncoding(1251).GetString(Encoding.Latin1.GetBytes(text));
        }

        /// <summary>
        /// T-SQL STUFF: replaces length chars from the 1-based start with replacement.
        /// </summary>
        public static string Stuff(this string text, int start, int length, string replacement)
        {
            // Null is treated as empty text; for example, "abcdef".Stuff(2, 3, "X") removes "bcd"
            // at index 1 and gives "aXef".
            text ??= string.Empty;
            // When start lies past the end, the text is padded with spaces: "abc".Stuff(5, 1, "X")
            // pads to "abc " with count min(1, 0) = 0, giving "abc X".
            if (text.Length < start - 1)
            {
                text = text.PadRight(start - 1);
            }
            int index = start - 1;
            int count = Math.Min(length, text.Length - index);
            return text.Remove(index, count).Insert(index, replacement);
        }

        /// <summary>
        /// T-SQL SUBSTRING: length chars from the 1-based start, clipped to the text.
        /// </summary>
        public static string SubstringOneBased(this string text, int start, int length)
        {
            if (text == null)
            {
                return null;
            }
            // A start below 1 uses up part of the length: ("abcdef", 0, 3) gives index 0 and end
            // 2, so "ab"; a start past the end or a negative length gives empty.
            int index = Math.Max(start - 1, 0);
            int end = Math.Min(start - 1 + length, text.Length);
            return index >= end ? string.Empty : text.Substring(index, end - index);
        }

        public static string FormatYYYYMMDD(this DateTime date)
        {
            return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public static string FormatYYYYMMDD(this DateTime? date)
        {
            return date.HasValue ? date.Value.FormatYYYYMMDD() : string.Empty;
        }

        public static DateTime YYYYMMDDToDate(this string text)
        {
            // Surrounding spaces are trimmed; anything but eight digits forming a valid date
            // throws FormatException, and null throws NullReferenceException.
            return DateTime.ParseExact(text.Trim(), "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public static bool CBool(this string text)
        {
            text = (text ?? string.Empty).Trim();
            // Only "1" or "true" in any case count after trimming; null, "0", "yes" and all else
            // give false.
            return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
