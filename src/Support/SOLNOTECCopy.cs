/*
 * Converts between byte arrays and strings at one character per byte, and expands \xHH hex escapes
 * in text into the characters they encode.
 */
using System.Text;

namespace SOLNOTEC.Support
{
    public static class SOLNOTECCopy
    {
        /// <summary>
        /// Each byte becomes the char with the same code, in the range 0 to 255. A null array gives
        /// an empty string.
        /// </summary>
        public static string BytesToString(byte[] data)
        {
            if (data == null)
                return string.Empty;

            char[] buffer = new char[data.Length];
            for (int i = 0; i < data.Length; i++)
                buffer[i] = (char)data[i];
            return new string(buffer);
        }

        /// <summary>
        /// Keeps only the low 8 bits of each char, so characters above 255 are truncated. A null
        /// string gives an empty array.
        /// </summary>
        public static byte[] StringToBytes(string data)
        {
            if (data == null)
                return new byte[0];

            byte[] buffer = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
                buffer[i] = (byte)data[i];
            return buffer;
        }

        public static string ToBinaryString(string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            StringBuilder sb = new StringBuilder(input.Length);

            for (int i = 0; i < input.Length; i++)
            {
                // The i + 3 < length check requires both hex digits to be present. "A\x41" becomes
                // "AA", while a trailing "\x4", or an escape with a non-hex digit such as "\xG1",
                // is copied unchanged.
                if (input[i] == '\\' && i + 3 < input.Length && input[i + 1] == 'x')
                {
                    int hi = hexValue(input[i + 2]);
                    int lo = hexValue(input[i + 3]);

                    if (hi >= 0 && lo >= 0)
                    {
                        sb.Append((char)((hi << 4) | lo));
                        i += 3;
                        continue;
                    }
                }

                sb.Append(input[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns 0 to 15 for a hex digit in either case, and -1 for anything else.
        /// </summary>
        private static int hexValue(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            return -1;
        }
    }
}
