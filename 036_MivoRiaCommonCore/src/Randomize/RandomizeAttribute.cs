/*
 * Describes how to randomize a field or property through three settings: a value parameter, a
 * count parameter and a byte version window. Each constructor reduces its arguments to one
 * RandomizeParameter and reaches the protected four-argument constructor through the five-argument
 * one, which wraps the count bounds in a RandomizeParameter whose name is an empty string. The
 * constructors for fixed booleans, integers, strings and char sets first chain to the count-only
 * constructor, which leaves the value parameter null. They then overwrite it in their bodies.
 */
using System;

namespace MivoRia.Common.Core.Randomize {
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	public class RandomizeAttribute : Attribute {
		/// <summary>
		/// Describes the values generated for the member. It is null when only counts were given,
		/// or when a char set falls outside the switch below.
		/// </summary>
		private RandomizeParameter _parameter;
		/// <summary>
		/// Holds countMin and countMax as the numeric range of a RandomizeParameter.
		/// </summary>
		private RandomizeParameter _countParameter;
		/// <summary>
		/// The version bounds are stored as given, and no ordering check happens in this class.
		/// </summary>
		private byte _versionMin;
		private byte _versionMax;

		#region Default member values.
		private const int DefaultCountMin = 0;
		private const int DefaultCountMax = 10;
		private const byte DefaultVersionMin = 1;
		private const byte DefaultVersionMax = 255;
		#endregion

		public RandomizeParameter CountParameter {
			get { return _countParameter; }
			set { _countParameter = value; }
		}

		public RandomizeParameter Parameter {
			get { return _parameter; }
			set { _parameter = value; }
		}

		public byte VersionMax {
			get { return _versionMax; }
			set { _versionMax = value; }
		}

		public byte VersionMin {
			get { return _versionMin; }
			set { _versionMin = value; }
		}

		/// <summary>
		/// This is the only constructor that assigns the fields, and every other constructor ends
		/// here. The references passed in are stored as they are, without checks or copies.
		/// </summary>
		protected RandomizeAttribute(RandomizeParameter parameter, RandomizeParameter countParameter, byte versionMin, byte versionMax) {
			_parameter = parameter;
			_countParameter = countParameter;
			_versionMin = versionMin;
			_versionMax = versionMax;
		}

		/// <summary>
		/// Builds the count parameter with RandomizeParameter's long-range constructor. That
		/// constructor assigns the name field directly rather than through the Name setter.
		/// </summary>
		protected RandomizeAttribute(
			RandomizeParameter parameter,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(parameter, new RandomizeParameter("", countMin, countMax), versionMin, versionMax) { }

		/// <summary>
		/// The cast to RandomizeParameter selects the protected overload, because an untyped null
		/// would match every array and string constructor alike. Int arguments bind to this
		/// overload exactly, so [Randomize(1, 5)] sets a count of 1 to 5 and not a value range.
		/// </summary>
		public RandomizeAttribute(
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this((RandomizeParameter)null, countMin, countMax, versionMin, versionMax) { }

		/// <summary>
		/// Attribute syntax reaches this overload only with long-typed bounds. For example,
		/// [Randomize(1L, 5L)] gives a value range of 1 to 5 and keeps the default count of 0 to
		/// 10.
		/// </summary>
		public RandomizeAttribute(
			long numericRangeStart, long numericRangeEnd,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(new RandomizeParameter("", numericRangeStart, numericRangeEnd), countMin, countMax, versionMin, versionMax) { }

		/// <summary>
		/// A fixed length is passed as both the start and the end of the length range, for example
		/// 8 becomes 8..8.
		/// </summary>
		public RandomizeAttribute(
			char charRangeStart, char charRangeEnd, int fixedStringLength,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(charRangeStart, charRangeEnd, fixedStringLength, fixedStringLength, countMin, countMax, versionMin, versionMax) { }

		public RandomizeAttribute(
			char charRangeStart, char charRangeEnd, int stringLengthRangeStart, int stringLengthRangeEnd,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(new RandomizeParameter("", charRangeStart, charRangeEnd, stringLengthRangeStart, stringLengthRangeEnd), countMin, countMax, versionMin, versionMax) { }

		public RandomizeAttribute(
			char[] charArray, int fixedStringLength,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(charArray, fixedStringLength, fixedStringLength, countMin, countMax, versionMin, versionMax) { }

		/// <summary>
		/// The characters are taken from the array, and the string length comes from the given
		/// length range.
		/// </summary>
		public RandomizeAttribute(
			char[] charArray, int stringLengthRangeStart, int stringLengthRangeEnd,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(new RandomizeParameter("", charArray, stringLengthRangeStart, stringLengthRangeEnd), countMin, countMax, versionMin, versionMax) { }

		/// <summary>
		/// Stores the string array as the set of candidate values.
		/// </summary>
		public RandomizeAttribute(
			string[] stringArray,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(new RandomizeParameter("", stringArray), countMin, countMax, versionMin, versionMax) { }

		public RandomizeAttribute(
			long[] numericArray,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(new RandomizeParameter("", numericArray), countMin, countMax, versionMin, versionMax) { }

		public RandomizeAttribute(
			double[] doubleArray,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(new RandomizeParameter("", doubleArray), countMin, countMax, versionMin, versionMax) { }

		/// <summary>
		/// Uses the shared true and false singleton parameters instead of allocating a new one per
		/// attribute.
		/// </summary>
		public RandomizeAttribute(
			bool fixedBoolean,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(countMin, countMax, versionMin, versionMax) {
			if(fixedBoolean)
				_parameter = TrueBooleanRandomizeParameter.Instance;
			else
				_parameter = FalseBooleanRandomizeParameter.Instance;
		}

		/// <summary>
		/// Values 0 and 1 map to shared instances, and any other value, for example 42, gets its
		/// own FixedIntegerRandomizeParameter.
		/// </summary>
		public RandomizeAttribute(
			long fixedNumeric,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(countMin, countMax, versionMin, versionMax) {
			if(0 == fixedNumeric)
				_parameter = ZeroedRandomizeParameter.Instance;
			else if(1 == fixedNumeric)
				_parameter = OneRandomizeParameter.Instance;
			else
				_parameter = new FixedIntegerRandomizeParameter(fixedNumeric);
		}

		public RandomizeAttribute(
			double fixedFloat,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(new FixedFloatRandomizeParameter(fixedFloat), countMin, countMax, versionMin, versionMax) { }

		/// <summary>
		/// Null and empty strings each get a dedicated singleton. A non-empty string becomes a
		/// string-array parameter with that single element.
		/// </summary>
		public RandomizeAttribute(
			string fixedString,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(countMin, countMax, versionMin, versionMax) {
			if(null == fixedString)
				_parameter = NullStringRandomizeParameter.Instance;
			else if(0 == fixedString.Length)
				_parameter = EmptyStringRandomizeParameter.Instance;
			else
				_parameter = new RandomizeParameter("", new string[] { fixedString });
		}

		public RandomizeAttribute(
			RandomizeCharSet charSet, int fixedStringLength,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(charSet, fixedStringLength, fixedStringLength, countMin, countMax, versionMin, versionMax) { }

		/// <summary>
		/// Any char set not listed in the switch leaves _parameter null, as the chained count-only
		/// constructor set it.
		/// </summary>
		public RandomizeAttribute(
			RandomizeCharSet charSet, int stringLengthRangeStart, int stringLengthRangeEnd,
			int countMin = DefaultCountMin, int countMax = DefaultCountMax,
			byte versionMin = DefaultVersionMin, byte versionMax = DefaultVersionMax)
			: this(countMin, countMax, versionMin, versionMax) {
			switch(charSet) {
				case RandomizeCharSet.AnyAlphabetic:
				case RandomizeCharSet.UpperAlphabetic:
				case RandomizeCharSet.LowerAlphabetic:
				case RandomizeCharSet.AnyAlphabeticWithSpaces:
				case RandomizeCharSet.UpperAlphabeticWithSpaces:
				case RandomizeCharSet.LowerAlphabeticWithSpaces:
				case RandomizeCharSet.UpperHex:
				case RandomizeCharSet.LowerHex:
					// The enum value is cast without change, so these eight char sets pass their
					// numeric values straight through as RandomizeStringCase.
					_parameter = new EnglishStringRandomizeParameter("", (RandomizeStringCase)charSet, stringLengthRangeStart, stringLengthRangeEnd);
					break;
				case RandomizeCharSet.AnyAlphaNumeric:
				case RandomizeCharSet.UpperAlphaNumeric:
				case RandomizeCharSet.LowerAlphaNumeric:
					// Applies an offset of 8, so a char-set value v becomes string case v - 8.
					_parameter = new AlphaNumericStringRandomizeParameter("", (RandomizeStringCase)((int)charSet - 8), stringLengthRangeStart, stringLengthRangeEnd);
					break;
				case RandomizeCharSet.Numeric:
					// Only the length range applies here, because the digits need no case.
					_parameter = new NumericStringRandomizeParameter("", stringLengthRangeStart, stringLengthRangeEnd);
					break;
			}
		}
	}
}
