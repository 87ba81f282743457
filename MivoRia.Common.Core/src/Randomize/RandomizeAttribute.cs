/*
 * Declares the attribute that tells RandomizeSingleton how to fill a field or property. Parameter
 * drives the generated value. CountParameter sets how many elements an array, list or dictionary
 * gets. VersionMin and VersionMax limit the versions in which the member is randomized at all,
 * because RandomizeSingleton checks VersionMin <= version <= VersionMax before randomizing it.
 * Public constructors chain into the protected ones, which build the count parameter from countMin
 * and countMax. The fixed-value and character-set overloads chain with a null parameter and assign
 * _parameter in their own bodies.
 */
using System;

namespace MivoRia.Common.Core.Randomize
{
	/// <summary>
	/// Randomize Attribute
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public class RandomizeAttribute : Attribute
	{
		/// <summary>
		/// Used by every constructor that takes countMin and countMax; the count only matters when
		/// the member is an array, list or dictionary.
		/// </summary>
		private const int DefaultCountMin = 0;
		private const int DefaultCountMax = 10;

		/// <summary>
		/// The default window of 1 to 255 admits every byte except 0, so a member with no explicit
		/// bounds is randomized for any nonzero version.
		/// </summary>
		private const byte DefaultVersionMin = 1;
		private const byte DefaultVersionMax = 255; // byte.MaxValue

		/// <summary>
		/// Null straight after the count-only constructor; the overloads that chain through it
		/// replace it in their bodies.
		/// </summary>
		private RandomizeParameter _parameter;
		/// <summary>
		/// Element count for array, list and dictionary members; RandomizeSingleton throws
		/// InvalidOperationException if it is null when such a member is randomized.
		/// </summary>
		private RandomizeParameter _countParameter;
		private byte _versionMin;
		private byte _versionMax;

        #region Public Methods

        public RandomizeParameter CountParameter
        {
            get
            {
                return _countParameter;
            }
            set
            {
                _countParameter = value;
            }
        }

		public RandomizeParameter Parameter
		{
			get
			{
				return _parameter;
			}
            set
            {
                _parameter = value;
            }
		}

		/// <summary>
		/// With a public setter this can be given as a named attribute argument; with VersionMax =
		/// 3, the member is skipped when randomizing version 4.
		/// </summary>
		public byte VersionMax
		{
			get
			{
				return _versionMax;
			}
            set
            {
                _versionMax = value;
            }
		}

		public byte VersionMin
		{
			get
			{
				return _versionMin;
			}
            set
            {
                _versionMin = value;
            }
		}

        #endregion

        #region Constructors

        /// <summary>
        /// End of the constructor chain. It stores countParameter as given, so it is the only
        /// constructor that can leave CountParameter null.
        /// </summary>
        protected RandomizeAttribute(RandomizeParameter parameter, RandomizeParameter countParameter, byte versionMin, byte versionMax)
		{
			_parameter = parameter;
			_countParameter = countParameter;
			_versionMin = versionMin;
			_versionMax = versionMax;
		}

		/// <summary>
		/// Wraps countMin and countMax in an unnamed range parameter; with the defaults, element
		/// counts are drawn from the range 0 to 10.
		/// </summary>
		protected RandomizeAttribute(RandomizeParameter parameter,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(parameter, new RandomizeParameter("", (long)countMin, (long)countMax), versionMin, versionMax)
		{
		}

		public RandomizeAttribute(int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this((RandomizeParameter)null, countMin, countMax, versionMin, versionMax)
		{
		}

		public RandomizeAttribute(long numericRangeStart, long numericRangeEnd,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(new RandomizeParameter("", numericRangeStart, numericRangeEnd), countMin, countMax, versionMin, versionMax)
		{
		}

		/// <summary>
		/// A fixed length is passed on as a range whose start and end are equal, so a length of 8
		/// becomes the range 8 to 8.
		/// </summary>
		public RandomizeAttribute(char charRangeStart, char charRangeEnd, int fixedStringLength,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
            : this(charRangeStart, charRangeEnd, fixedStringLength, fixedStringLength, countMin, countMax, versionMin, versionMax)
		{
		}

		public RandomizeAttribute(char charRangeStart, char charRangeEnd,
			int stringLengthRangeStart, int stringLengthRangeEnd,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(new RandomizeParameter("", charRangeStart, charRangeEnd,
					stringLengthRangeStart, stringLengthRangeEnd),
				countMin, countMax, versionMin, versionMax)
		{
		}

		public RandomizeAttribute(char[] charArray, int fixedStringLength,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(charArray, fixedStringLength, fixedStringLength,
				countMin, countMax, versionMin, versionMax)
		{
		}

		public RandomizeAttribute(char[] charArray,
			int stringLengthRangeStart, int stringLengthRangeEnd,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(new RandomizeParameter("", charArray, stringLengthRangeStart, stringLengthRangeEnd),
				countMin, countMax, versionMin, versionMax)
		{
		}

		public RandomizeAttribute(string[] stringArray,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(new RandomizeParameter("", stringArray), countMin, countMax, versionMin, versionMax)
		{
		}

		public RandomizeAttribute(long[] numericArray,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(new RandomizeParameter("", numericArray), countMin, countMax, versionMin, versionMax)
		{
		}

		public RandomizeAttribute(double[] doubleArray,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(new RandomizeParameter("", doubleArray), countMin, countMax, versionMin, versionMax)
		{
		}

		public RandomizeAttribute(bool fixedBoolean,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(countMin, countMax, versionMin, versionMax)
		{
			// Shared instances are used: true is the range 1 to 1 and false is 0 to 0, so every
			// generated value is the same.
			if (fixedBoolean)
			{
				_parameter = TrueBooleanRandomizeParameter.Instance;
			}
			else
			{
				_parameter = FalseBooleanRandomizeParameter.Instance;
			}
		}

		public RandomizeAttribute(long fixedNumeric,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(countMin, countMax, versionMin, versionMax)
		{
			// 0 and 1 reuse shared single-value instances; any other number gets its own fixed
			// parameter, so 42 always yields 42.
			if (0 == fixedNumeric)
			{
				_parameter = ZeroedRandomizeParameter.Instance;
			}
			else if (1 == fixedNumeric)
			{
				_parameter = OneRandomizeParameter.Instance;
			}
			else
			{
				_parameter = new FixedIntegerRandomizeParameter(fixedNumeric);
			}
		}

		public RandomizeAttribute(double fixedFloat,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(new FixedFloatRandomizeParameter(fixedFloat), countMin, countMax, versionMin, versionMax)
		{
		}

		public RandomizeAttribute(string fixedString,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(countMin, countMax, versionMin, versionMax)
		{
			// Null and empty strings map to shared one-element parameters, so the member is always
			// set to null or to empty; any other string becomes its own one-element array.
			if (null == fixedString)
			{
				_parameter = NullStringRandomizeParameter.Instance;
			}
			else if (0 == fixedString.Length)
			{
				_parameter = EmptyStringRandomizeParameter.Instance;
			}
			else
			{
				_parameter = new RandomizeParameter("", new string[] { fixedString });
			}
		}

		public RandomizeAttribute(RandomizeCharSet charSet, int fixedStringLength,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(charSet, fixedStringLength, fixedStringLength,
				countMin, countMax, versionMin, versionMax)
		{
		}

		public RandomizeAttribute(RandomizeCharSet charSet,
			int stringLengthRangeStart, int stringLengthRangeEnd,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(countMin, countMax, versionMin, versionMax)
		{
			// Character sets not listed here leave _parameter null, as set by the chained
			// constructor.
			switch (charSet)
			{
				case RandomizeCharSet.AnyAlphabetic:
				case RandomizeCharSet.UpperAlphabetic:
				case RandomizeCharSet.LowerAlphabetic:
				case RandomizeCharSet.AnyAlphabeticWithSpaces:
				case RandomizeCharSet.UpperAlphabeticWithSpaces:
				case RandomizeCharSet.LowerAlphabeticWithSpaces:
				case RandomizeCharSet.UpperHex:
				case RandomizeCharSet.LowerHex:
					_parameter = new EnglishStringRandomizeParameter("", (RandomizeStringCase)charSet,
						stringLengthRangeStart, stringLengthRangeEnd);
					break;
				case RandomizeCharSet.AnyAlphaNumeric:
				case RandomizeCharSet.UpperAlphaNumeric:
				case RandomizeCharSet.LowerAlphaNumeric:
					// Alphanumeric members are reduced by 8 before the cast to
					// RandomizeStringCase, while the cases above are cast unchanged, so the chosen
					// string case depends on the numeric values of both enums.
					_parameter = new AlphaNumericStringRandomizeParameter("", (RandomizeStringCase)((int)charSet - 8),
						stringLengthRangeStart, stringLengthRangeEnd);
					break;
				case RandomizeCharSet.Numeric:
					_parameter = new NumericStringRandomizeParameter("", stringLengthRangeStart, stringLengthRangeEnd);
					break;
			}
		}

        #endregion
	}
}
