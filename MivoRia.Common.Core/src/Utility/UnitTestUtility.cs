using System;
using System.Collections.Generic;
using System.Text;

using MivoRia.Common.Shared.Utility;
using MivoRia.Common.Core.Log;

namespace MivoRia.Common.Core.Utility
{
    /// <summary>
    /// This class contains static utility methods / functions for generating pseudo-random data for use in 
    /// unit-tests.
    /// </summary>
    public static class UnitTestUtility
    {
        #region Public / External Interface

        /// <summary>
        /// All methods share one unsynchronised Random instance, so calls from parallel tests may
        /// interfere with each other.
        /// </summary>
        public static int RandomInt()
        {
            return _random.Next();
        }

        /// <summary>
        /// The result is 0 to max-1; max must not be negative.
        /// </summary>
        public static int RandomInt(int max)
        {
            return _random.Next(max);
        }

        /// <summary>
        /// min is inclusive and max exclusive.
        /// </summary>
        public static int RandomInt(int min, int max)
        {
            return _random.Next(min, max);
        }

        public static bool RandomBool()
        {
            return (_random.Next(0, 2) == 1);
        }

        public static char RandomChar()
        {
            return _charPool[_random.Next(_charPool.Count)];
        }

        /// <summary>
        /// Method to generate a random string of a mimimum length and has the option
        /// of being limited to letters only.
        /// </summary>
        /// <param name="onlyUseLetters">If true, only letters will be used to generate the string. Default value is false.</param>
        /// <param name="minLength">The minimum length of the string generated.</param> 
        /// <returns>A string of the randomly generated text.</returns>
        public static string RandomString(bool onlyUseLetters, int minLength)
        {
            // The pool holds letters first, then digits, so limiting the index to _lettersLimit
            // (52) yields letters only.
            int limit = (onlyUseLetters) ? _lettersLimit : _charPool.Count;

            StringBuilder builder = new StringBuilder(minLength);
            // The loop runs to Capacity, not minLength. StringBuilder may give more capacity than
            // asked, such as its default when minLength is 0, so the string can be longer than
            // minLength.
            for (int i = 0; i < builder.Capacity; i++)
            {
                builder.Append(_charPool[_random.Next(0, limit)]);
            }

            return builder.ToString();
        }


        /// <summary>
        /// Method to generate a random XML formatted string, by randomly generating
        /// strings of text and inserting them between randomly generated XML tag <names />,
        /// i.e. "<first>foo</first>"
        /// </summary>
        /// <returns>A string containing the randomly generated XML formatted text.</returns>
        public static string RandomXmlString()
        {
            StringBuilder builder = new StringBuilder();

            int elementCount = 0;
            string tagName = null;

            // Add in the random XML header
            builder.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");

            // iterate through and add in our XML tags
            elementCount = RandomInt(1, 3);

            for(int i = 0; i < elementCount; ++i)
            {
                // Tag names come from letters only, so no tag starts with a digit.
                tagName = RandomString(true, _random.Next(5));
                builder.AppendFormat("<{0}>", tagName);
                builder.Append(RandomString(false, _random.Next(5)));
                builder.AppendFormat("</{0}>", tagName);
            }

            return builder.ToString();
        }

        /// <summary>
        /// This method gets a random string of letters and digits.
        /// </summary>
        public static string RandomString()
        {
            // The requested length is 0 to 4, but the actual length follows the StringBuilder
            // capacity.
            return RandomString(false, _random.Next(5));
        }

        public static object RandomEnumValue(Type enumType)
        {
            string[] names = Enum.GetNames(enumType);
            // Enum.GetNames throws when enumType is not an enum. An enum with no members makes the
            // modulo divide by zero.
            return Enum.Parse(enumType, names[_random.Next() % names.Length]);
        }

        public static object RandomEnumValue(Type enumType, int length)
        {
            string[] names = Enum.GetNames(enumType);
            // length narrows the choice to the first names; it must be between 1 and the number of
            // names, or the index is out of range or zero.
            return Enum.Parse(enumType, names[_random.Next() % length]);
        }

        public static byte[] RandomByteArray()
        {
            // Every pool character is ASCII, so the byte count equals the string length.
            ASCIIEncoding asen = new ASCIIEncoding();

            return asen.GetBytes(RandomString());
        }

        /// <summary>
        /// Get the number of times the tofind string occurs in the input
        /// </summary>
        public static int OccurenceCount(string input, string tofind)
        {
            int count = 0;
            int i = -1;
            // The search restarts one past each match, so overlapping matches count: "aa" occurs
            // twice in "aaa". An empty tofind throws once the start passes the input's end.
            while ((i = input.IndexOf(tofind, i + 1, StringComparison.Ordinal)) > -1)
            {
                count++;
            }
            return count;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Assigns the fields directly as well as returning the list, because _lettersLimit is set
        /// partway through.
        /// </summary>
        private static List<char> InitializeCharPool()
        {
            _charPool = new List<char>();
            for(int i = (int)'A'; i <= (int)'Z'; ++i)
                _charPool.Add((char)i);

            for(int i = (int)'a'; i <= (int)'z'; ++i)
                _charPool.Add((char)i);

            // Marks where letters end (52) before the digits are added.
            _lettersLimit = _charPool.Count;

            for(int i = (int)'0'; i <= (int)'9'; ++i)
                _charPool.Add((char)i);

            return _charPool;
        }

        private static int _lettersLimit;

        /// <summary>
        /// Static fields initialise in declaration order. _lettersLimit is declared earlier, so its
        /// default zero is set before InitializeCharPool writes it and does not overwrite it.
        /// </summary>
        private static List<char> _charPool = InitializeCharPool();
        private static Random _random = new Random();

        #endregion
    }
}
