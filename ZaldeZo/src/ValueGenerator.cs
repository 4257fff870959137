using System;
using System.Text;

namespace ZaldeZo
{
    /// <summary>
    /// Generates random values
    /// </summary>
    public static class ValueGenerator
    {
        /// <summary>
        /// Sync object to System.Random for thread safe access.
        /// </summary>
        private static Random Randomizer = new Random(Environment.TickCount);

        /// <summary>
        /// Possible string section characters.
        /// </summary>
        private static string SectionChars = "0123456789ABCDEF";

        /// <summary>
        /// Generates a random string with the given length
        /// </summary>
        /// <param name="length">Size of the string</param>
        /// <returns>Random string</returns>
        public static string GenerateRandomString(int length)
        {
            // A length of zero gives an empty string, and a negative length makes the
            // StringBuilder constructor throw.
            StringBuilder builder = new StringBuilder(length);
            // System.Random is not thread safe, so every use of the shared instance is taken under
            // this lock.
            lock (Randomizer)
            {
                for (int i = 0; i < length; i++) {
                    // Next(16) gives 0 to 15, so each character is one uppercase hex digit; length
                    // 4 gives a string such as "3F0A".
                    char ch = SectionChars[Randomizer.Next(SectionChars.Length)];
                    builder.Append(ch);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Generates a random double
        /// </summary>
        /// <returns>The random double</returns>
        public static double GenerateRandomDouble()
        {
            lock (Randomizer)
            {
                return Randomizer.NextDouble();
            }
        }

        /// <summary>
        /// Generates a random integer
        /// </summary>
        /// <returns>The random integer</returns>
        public static int GenerateRandomInt()
        {
            lock (Randomizer)
            {
                // Returns a value from 0 up to but not including int.MaxValue.
                return Randomizer.Next();
            }
        }

        /// <summary>
        /// Generates a random integer
        /// </summary>
        /// <returns>The random integer</returns>
        public static int GenerateRandomInt(int minValue, int maxValue)
        {
            lock (Randomizer)
            {
                // maxValue is exclusive; it throws if minValue is greater than maxValue, and equal
                // bounds return minValue.
                return Randomizer.Next(minValue, maxValue);
            }
        }
    }
}
