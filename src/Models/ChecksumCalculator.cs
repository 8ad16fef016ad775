/*
 * Validates keys that carry a check character: the character at a given index must equal a
 * weighted sum of the other characters, mapped back into a fixed 27-character alphabet.
 */
using System;

namespace CalroMex.Models
{
    internal static class ChecksumCalculator
    {
        static char[] chars = "ABCDEFGHJKMNPQRTUVWXY346789".ToCharArray();

        /// <summary>
        /// Weights run 8 down to 0 and then repeat, and characters outside the alphabet count as
        /// index -1. For "AB", the sum is 0×8 + 1×7 = 7, and 7 % 26 picks 'H'.
        /// </summary>
        static char CalculateChecksum(string startString, string endString)
        {
            int position = 8;
            int sum = 0;

            char[] splitCharacters = (startString + endString).ToUpper().ToCharArray();

            foreach (char c in splitCharacters)
            {
                var n = Array.IndexOf(chars, c);
                sum = sum + (n * (position));

                position--;
                if (position < 0)
                    position = 8;
            }

            var checksumIndex = sum % (chars.Length - 1);
            return chars[checksumIndex];
        }

        /// <summary>
        /// Key "AHB" with index 1 splits into "A" and "B", computes 'H' and passes. A blank key, a
        /// negative index or a too-short key returns false.
        /// </summary>
        public static bool IsChecksumValid(string key, int checksumIndex)
        {
            if (string.IsNullOrWhiteSpace(key))
                return false;

            if (checksumIndex < 0 || key.Length < checksumIndex + 1)
                return false;

            var start = key.ToUpper().Substring(0, checksumIndex);
            var end = key.ToUpper().Substring(checksumIndex + 1);
            var checksum = key.ToUpper()[checksumIndex];
            var calculatedChecksum = CalculateChecksum(start, end);

            return checksum == calculatedChecksum;
        }
    }
}
