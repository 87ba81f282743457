namespace MivoRia.Common.Core.Utility
{
	using System;
	using System.Collections.Generic;
	using System.Text;

	public static class UnitTestUtility
	{
		#region Public methods
		public static int RandomInt()
		{
			return _random.Next();
		}

		public static int RandomInt(int max)
		{
			return _random.Next(max);
		}

		/// <summary>
		/// Generates a random number within a range.      
		/// </summary>
		public static int RandomInt(int min, int max)
		{
            return _random.Next(min, max);
        }

        /// <summary>
        /// Generates a random booleen
        /// </summary>
		public static bool RandomBool()
		{
			// The upper bound is exclusive, so this yields 0 or 1.
			return _random.Next(0, 2) == 1;
        }

        /// <summary>
        /// Generates a random char
        /// </summary>
		public static char RandomChar()
		{
			// Any pool character, letters or digits, with equal weight.
			return _charPool[_random.Next(_charPool.Count)];
		}

		/// <summary>
		/// Generates a random string(can use only letters or numbers too)
		/// </summary>
		/// <param name="onlyUseLetters">When false, the string can also contain numbers</param> 
		/// <param name="minLength">minimum length of the string being built</param> 
		/// <returns>returns a randomly generated string</returns> 
		public static string RandomString(bool onlyUseLetters, int minLength)
		{
			// Letters occupy the first _lettersLimit pool slots, so capping the index there
			// excludes digits.
			int ceiling = onlyUseLetters ? _lettersLimit : _charPool.Count;
			StringBuilder result = new StringBuilder(minLength);
			// The loop runs to Capacity, which is at least minLength and may be larger, so the
			// length is not exactly minLength.
			for (int i = 0; i < result.Capacity; ++i)
			{
				result.Append(_charPool[_random.Next(0, ceiling)]);
			}

			return result.ToString();
		}

		public static string RandomString()
		{
			// The length argument is 0 to 4 before the capacity rule of the overload applies.
			return RandomString(false, _random.Next(5));
		}

		/// <summary>
		/// Generate a random XML string
		/// </summary>
		/// <returns>returns the string generated</returns>
		public static string RandomXmlString()
		{
			StringBuilder result = new StringBuilder();
			result.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
			string tagName;
			// Gives 1 or 2 elements, since the upper bound is exclusive.
			int children = RandomInt(1, 3);   
			for (int i = 0; i < children; ++i)
			{
				tagName = RandomString(true, _random.Next(5));
				result.AppendFormat("<{0}>", tagName);
				result.Append(RandomString(false, _random.Next(5)));
				result.AppendFormat("</{0}>", tagName);
			}
			return result.ToString();
		}

		/// <summary>
		/// Generate a random enum value
		/// </summary>
		/// <returns> returns the enum value</returns>
		public static object RandomEnumValue(Type enumType)
		{
			string[] enumNames = System.Enum.GetNames(enumType);
			return System.Enum.Parse(enumType, enumNames[_random.Next() % enumNames.Length]);
		}

		public static object RandomEnumValue(Type enumType, int length)
		{
			string[] enumNames = System.Enum.GetNames(enumType);
			// length is taken as given; it must be positive and no greater than the number of
			// names, or this divides by zero or indexes past the end.
			return System.Enum.Parse(enumType, enumNames[_random.Next() % length]);
		}

		/// <summary>
		/// Generate a random byte array
		/// </summary>
        /// <returns>Returns a value as a byte array</returns>
		public static byte[] RandomByteArray()
		{
			ASCIIEncoding asciiEncoding = new ASCIIEncoding();
			return asciiEncoding.GetBytes(RandomString());
		}

		public static int OccurenceCount(string input, string tofind)
		{
			int c = 0;
			// Each search starts one past the last match, so overlapping matches count: "aa"
			// occurs twice in "aaa".
			int i = -1;

			while ((i = input.IndexOf(tofind, i + 1, StringComparison.Ordinal)) > -1)
				++c;
			return c;
		}
		#endregion

		#region Private methods
		private static List<char> InitializeCharPool()
		{
			_charPool = new List<char>();
			for (int pos = 'A'; pos <= 'Z'; ++pos)
				_charPool.Add((char)pos);
			for (int pos = 'a'; pos <= 'z'; ++pos)
				_charPool.Add((char)pos);
			// Recorded after letters and before digits; RandomString depends on this split.
			_lettersLimit = _charPool.Count;
			for (int pos = '0'; pos <= '9'; ++pos)
				_charPool.Add((char)pos);
			return _charPool;
		}
		#endregion

		#region Private fields
		private static int _lettersLimit;    
        /// <summary>
        /// Declared after _lettersLimit so the initializer's write to it comes after that field's
        /// own default initialization.
        /// </summary>
        private static List<char> _charPool = InitializeCharPool();
		private static Random _random = new Random();
		#endregion
	}
}
