/*
 * Generates random passwords and numeric PINs using RandomNumberGenerator. GenerateRandomPassword
 * gathers the enabled character groups, puts one character from each group first, fills the rest
 * from their union, then shuffles so the guaranteed characters do not sit at fixed positions.
 * Character picking, PIN digits and the shuffle all draw through GetRandomInt.
 */
using System.Security.Cryptography;

namespace welreTix.netcore.Controller
{
    public static class PasswordGenerator
    {
        private const string Upper = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string Lower = "abcdefghijklmnopqrstuvwxyz";
        private const string Digits = "0123456789";
        private const string Specials = "!@#%&*()-_=+[]{};:,.?/";

        /// <summary>
        /// Erzeugt ein zufälliges Passwort mit kryptografisch starken Zufallswerten.
        /// Standardmäßig: A–Z, a–z, 0–9, Länge 12. 
        /// </summary>
        public static string GenerateRandomPassword(
            int length = 12,
            bool includeUpper = true,
            bool includeLower = true,
            bool includeDigits = true,
            bool includeSpecial = false
        )
        {
            // Checks run in order: non-positive length, then no groups, then length below the
            // group count; for example length 2 with all four groups enabled throws.
            if (length <= 0) throw new ArgumentOutOfRangeException(nameof(length));

            // Disabled groups become null and the Where drops them, so groups holds one to four
            // strings in the order Upper, Lower, Digits, Specials.
            var groups = new[]
            {
                includeUpper ? Upper : null,
                includeLower ? Lower : null,
                includeDigits ? Digits : null,
                includeSpecial ? Specials : null
            }.Where(s => !string.IsNullOrEmpty(s)).ToArray();

            if (groups.Length == 0)
                throw new ArgumentException("At least one character group must be enabled.");

            if (length < groups.Length)
                throw new ArgumentException($"Length must be at least the number of enabled groups ({groups.Length}).");

            // Pool = Vereinigung der ausgewählten Gruppen
            var pool = string.Concat(groups!);

            // Stelle sicher, dass mindestens 1 Zeichen aus jeder Gruppe vorkommt
            var resultChars = new char[length];
            int idx = 0;
            // With the defaults, length 12 and three groups, this fills indices 0 to 2 and the
            // loop below fills 3 to 11 from a pool of 62 characters.
            foreach (var g in groups!)
                resultChars[idx++] = GetRandomCharFrom(g!);

            // Fülle den Rest aus dem gesamten Pool
            for (; idx < length; idx++)
                resultChars[idx] = GetRandomCharFrom(pool);

            // Mische (Fisher–Yates) kryptografisch
            Shuffle(resultChars);

            return new string(resultChars);
        }

        /// <summary>
        /// Erzeugt eine rein numerische PIN.
        /// </summary>
        public static string GenerateNumericPin(int length = 8)
        {
            if (length <= 0) throw new ArgumentOutOfRangeException(nameof(length));

            var sb = new System.Text.StringBuilder(length);
            // Each digit is drawn independently, so leading zeros occur, as in "00412735", and the
            // PIN must stay a string.
            for (int i = 0; i < length; i++)
                sb.Append(GetRandomInt(0, 10).ToString()); // 0–9

            return sb.ToString();
        }

        private static char GetRandomCharFrom(string s)
        {
            // Gives an index from 0 to Length-1; an empty string would throw, which the group
            // filter prevents.
            var i = GetRandomInt(0, s.Length);
            return s[i];
        }

        // Kryptografische Zufallszahl in [minInclusive, maxExclusive)
        private static int GetRandomInt(int minInclusive, int maxExclusive)
        {
            return RandomNumberGenerator.GetInt32(minInclusive, maxExclusive);
        }

        // Fisher–Yates Shuffle mit Kryptografie
        private static void Shuffle(char[] array)
        {
            // The loop stops at i = 1, and j may equal i, so an element can stay in place, keeping
            // every ordering equally likely.
            for (int i = array.Length - 1; i > 0; i--)
            {
                int j = GetRandomInt(0, i + 1);
                (array[i], array[j]) = (array[j], array[i]);
            }
        }
    }
}
