/*
 * Holds one randomization rule made of a name and one of several value sources. The name also
 * serves as its IKey key, and the sources are a char range, a char array, a string array, a long
 * array, a double array or a dictionary of named sub-parameters. One long pair serves three uses:
 * a numeric value range, a string length range when a string source is set, and a sub-record count
 * range when sub-parameters exist. The Has* and Is* properties classify an instance by which
 * fields are set. The typed accessors clamp the long bounds and their spread into narrower types.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Utility;
using System;
using System.Collections.Generic;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Randomize {
	public class RandomizeParameter : IKey {
		/// <summary>The name part of a class's version parameter ("ClassName.Version").</summary>
		public const string NameVersion = "Version";

		private char _charRangeEnd;
		private char _charRangeStart;
		/// <summary>
		/// Null unless set by the char-array constructor, and HasCharArray tests exactly that.
		/// </summary>
		private char[] _charArray;
		private double[] _doubleArray;
		/// <summary>
		/// These are shared bounds, read as a value range, a string length range or a record count
		/// range depending on the other sources present.
		/// </summary>
		private long _numericRangeEnd;
		private long _numericRangeStart;
		private long[] _numericArray;
		private string _name;
		private string[] _stringArray;
		/// <summary>
		/// Sub-parameters keyed by name. The numeric range then gives how many sub-records to
		/// create.
		/// </summary>
		private IDictionary<string, RandomizeParameter> _dictionarySubParameters;

		public char[] CharArray {
			get {
				return _charArray;
			}
		}

		public char CharRangeEnd {
			get {
				return _charRangeEnd;
			}
		}

		public char CharRangeStart {
			get {
				return _charRangeStart;
			}
		}

		public IDictionary<string, RandomizeParameter> DictionarySubParameters {
			get { return _dictionarySubParameters; }
			set { _dictionarySubParameters = value; }
		}

		public double[] DoubleArray {
			get {
				return _doubleArray;
			}
		}

		public bool HasCharArray {
			get {
				return null != _charArray;
			}
		}

		/// <summary>
		/// Uses a strict comparison, so a range whose start equals its end does not count. Such a
		/// parameter is a string parameter only if an array is also set.
		/// </summary>
		public bool HasCharRange {
			get {
				return _charRangeStart < _charRangeEnd;
			}
		}

		/// <summary>
		/// True when either bound is positive. For example, a length of 0..8 counts and 0..0 does
		/// not.
		/// </summary>
		public bool HasCharStringLengthRange {
			get {
				return IsStringParameter && (0 < _numericRangeStart || 0 < _numericRangeEnd);
			}
		}

		public bool HasCharStringLengthRangeFixed {
			get {
				return IsStringParameter && HasNumericRangeFixed;
			}
		}

		public bool HasDoubleArray {
			get {
				return null != _doubleArray;
			}
		}

		public bool HasNumericArray {
			get {
				return null != _numericArray;
			}
		}

		/// <summary>
		/// Uses a strict comparison, so a pair like 5..5 is not a range; HasNumericRangeFixed
		/// covers that case instead.
		/// </summary>
		public bool HasNumericRange {
			get { return _numericRangeStart < _numericRangeEnd; }
		}

		/// <summary>
		/// Includes double arrays, unlike IsNumericParameter.
		/// </summary>
		public bool HasNumericRangeOrArray {
			get {
				return HasNumericRange || HasNumericArray || HasDoubleArray;
			}
		}

		/// <summary>
		/// Requires a positive value, so 0..0 is neither fixed nor a range.
		/// </summary>
		public bool HasNumericRangeFixed {
			get {
				return 0 < _numericRangeStart && _numericRangeStart == _numericRangeEnd;
			}
		}

		public bool HasNumericRangeFixedRangeOrArray {
			get => HasNumericRangeFixed || HasNumericRangeOrArray;
		}

		public bool HasStringArray {
			get {
				return null != _stringArray;
			}
		}

		public bool HasSubParameters {
			// An empty dictionary counts the same as none.
			get { return null != _dictionarySubParameters && 0 < _dictionarySubParameters.Count; }
		}

		public bool HasSubParametersRecordRange {
			get { return HasSubParameters && (0 < _numericRangeStart || 0 < _numericRangeEnd); }
		}

		public bool HasSubParametersRecordRangeFixed {
			get { return HasSubParameters && HasNumericRangeFixed; }
		}

		/// <summary>
		/// Leaves out string and sub-parameter instances, since those reuse the long pair for
		/// lengths and counts. Fixed pairs and double arrays do not make an instance numeric here.
		/// </summary>
		public bool IsNumericParameter {
			get { return !IsStringParameter && !HasSubParameters && (_numericRangeStart < _numericRangeEnd || HasNumericArray); }
		}

		/// <summary>
		/// Only the three string sources are checked. The length range alone does not make a
		/// parameter a string parameter.
		/// </summary>
		public bool IsStringParameter {
			get { return HasCharArray || HasCharRange || HasStringArray; }
		}

		public string Name {
			get { return _name; }
			// Assignments go through ConfigParameter.SetMember with a limit of 255 and flags for
			// logging and for null or empty names. The numeric-range constructor writes _name
			// directly instead.
			set { ConfigParameter.SetMember(ref _name, value, 255, "RandomizeParameter.Name", ConfigParameter.SetMemberOptions.Log | ConfigParameter.SetMemberOptions.PreventNullOrEmptyString | ConfigParameter.SetMemberOptions.ThrowExceptionOnNullOrEmptyOnly); }
		}

		public long[] NumericArray {
			get { return _numericArray; }
			protected set { _numericArray = value; }
		}

		public byte NumericRangeEndByte {
			// An end above the target type's maximum is clamped to that maximum. For example, an
			// end of 300 reads as byte 255, and an end of 5,000,000,000 reads as int.MaxValue.
			get { return byte.MaxValue >= _numericRangeEnd ? (byte)_numericRangeEnd : byte.MaxValue; }
		}

		public double NumericRangeEndDouble {
			get { return double.MaxValue >= _numericRangeEnd ? _numericRangeEnd : double.MaxValue; }
		}

		public float NumericRangeEndFloat {
			get { return float.MaxValue >= _numericRangeEnd ? _numericRangeEnd : float.MaxValue; }
		}

		public int NumericRangeEndInt {
			get { return int.MaxValue >= _numericRangeEnd ? (int)_numericRangeEnd : int.MaxValue; }
		}

		public long NumericRangeEndLong {
			get { return _numericRangeEnd; }
		}

		public sbyte NumericRangeEndSByte {
			get { return sbyte.MaxValue >= _numericRangeEnd ? (sbyte)_numericRangeEnd : sbyte.MaxValue; }
		}

		public short NumericRangeEndShort {
			get { return Int16.MaxValue >= _numericRangeEnd ? (short)_numericRangeEnd : Int16.MaxValue; }
		}

		public uint NumericRangeEndUInt {
			get { return UInt32.MaxValue >= _numericRangeEnd ? (uint)_numericRangeEnd : UInt32.MaxValue; }
		}

		public ulong NumericRangeEndULong {
			// Plain cast, with no clamping, unlike the narrower end accessors.
			get { return (ulong)_numericRangeEnd; }
		}

		public ushort NumericRangeEndUShort {
			get { return UInt16.MaxValue >= _numericRangeEnd ? (ushort)_numericRangeEnd : UInt16.MaxValue; }
		}

		public byte NumericRangeSpreadByte {
			get {
				return byte.MaxValue >= NumericRangeSpreadULong ? (byte)NumericRangeSpreadULong : byte.MaxValue;
			}
		}

		public float NumericRangeSpreadFloat {
			get {
				ulong spread = NumericRangeSpreadULong;
				float spreadAsFloat = 0;
				spreadAsFloat = float.MaxValue >= spread ? (float)spread : float.MaxValue;
				return spreadAsFloat;
			}
		}

		public ulong NumericRangeSpreadULong {
			get {
				// The difference of the bounds, cast to ulong. For example, a range of -10..20
				// gives 30. The narrower spread accessors clamp this value, so a spread of 1000
				// reads as byte 255.
				ulong spread = (ulong)(_numericRangeEnd - _numericRangeStart);
				return spread;
			}
		}

		public uint NumericRangeSpreadUInt {
			get {
				return UInt32.MaxValue >= NumericRangeSpreadULong ? (uint)NumericRangeSpreadULong : UInt32.MaxValue;
			}
		}

		public ushort NumericRangeSpreadUShort {
			get {
				ulong spread = NumericRangeSpreadULong;
				return UInt16.MaxValue >= spread ? (ushort)spread : UInt16.MaxValue;
			}
		}

		public double NumericRangeSpreadDouble {
			get {
				double spreadAsDouble = double.MaxValue >= NumericRangeSpreadULong ? NumericRangeSpreadULong : double.MaxValue;
				return spreadAsDouble;
			}
		}

		public byte NumericRangeStartByte {
			// A start below the target type's minimum is clamped to that minimum. For example, a
			// start of -5 reads as byte 0 and as uint 0.
			get { return byte.MinValue <= _numericRangeStart ? (byte)_numericRangeStart : byte.MinValue; }
		}

		public double NumericRangeStartDouble {
			get { return double.MinValue <= _numericRangeStart ? _numericRangeStart : double.MinValue; }
		}

		public float NumericRangeStartFloat {
			get { return float.MinValue <= _numericRangeStart ? _numericRangeStart : float.MinValue; }
		}

		public int NumericRangeStartInt {
			get { return int.MinValue <= _numericRangeStart ? (int)_numericRangeStart : int.MinValue; }
		}

		public long NumericRangeStartLong {
			get { return _numericRangeStart; }
		}

		public sbyte NumericRangeStartSByte {
			get { return sbyte.MinValue <= _numericRangeStart ? (sbyte)_numericRangeStart : sbyte.MinValue; }
		}

		public short NumericRangeStartShort {
			get { return short.MinValue <= _numericRangeStart ? (short)_numericRangeStart : short.MinValue; }
		}

		public uint NumericRangeStartUInt {
			get { return uint.MinValue <= _numericRangeStart ? (uint)_numericRangeStart : uint.MinValue; }
		}

		public ulong NumericRangeStartULong {
			// Plain cast, with no clamping, unlike the narrower start accessors.
			get { return (ulong)_numericRangeStart; }
		}

		public ushort NumericRangeStartUShort {
			get { return ushort.MinValue <= _numericRangeStart ? (ushort)_numericRangeStart : ushort.MinValue; }
		}

		public string[] StringArray {
			get { return _stringArray; }
		}

		public object Key {
			// The name doubles as the IKey key, so it identifies the parameter, for example within
			// DictionarySubParameters.
			get { return _name; }
		}

		/// <summary>
		/// Sets no source, so every Has* and Is* property reads false.
		/// </summary>
		public RandomizeParameter() : base() { }

		/// <summary>
		/// Assigns _name directly and skips the Name setter. With int arguments, ("x", 1, 5) binds
		/// here in normal form rather than to the params long[] constructor, while ("x", 1, 5, 9)
		/// becomes a three-value array.
		/// </summary>
		public RandomizeParameter(string name, long numericRangeStart, long numericRangeEnd) {
			_name = name;
			SetNumericRange(numericRangeStart, numericRangeEnd);
		}

		public RandomizeParameter(string name, IDictionary<string, RandomizeParameter> dictionarySubParameters, int fixedSubRecordCount)
			: this(name, dictionarySubParameters, fixedSubRecordCount, fixedSubRecordCount) { }

		/// <summary>
		/// The range here is the number of sub-records, stored in the shared numeric pair.
		/// </summary>
		public RandomizeParameter(string name, IDictionary<string, RandomizeParameter> dictionarySubParameters, int subRecordRangeStart, int subRecordRangeEnd) {
			Name = name;
			_dictionarySubParameters = dictionarySubParameters;
			SetNumericRange(subRecordRangeStart, subRecordRangeEnd);
		}

		public RandomizeParameter(string name, char charRangeStart, char charRangeEnd, int fixedStringLength)
			: this(name, charRangeStart, charRangeEnd, fixedStringLength, fixedStringLength) { }

		/// <summary>
		/// The character bounds and the string length bounds are checked separately before they are
		/// stored.
		/// </summary>
		public RandomizeParameter(string name, char charRangeStart, char charRangeEnd, int stringLengthRangeStart, int stringLengthRangeEnd) {
			Name = name;
			SetCharacterRange(charRangeStart, charRangeEnd);
			SetNumericRange(stringLengthRangeStart, stringLengthRangeEnd);
		}

		public RandomizeParameter(string name, char[] charArray, int fixedStringLength)
			: this(name, charArray, fixedStringLength, fixedStringLength) { }

		public RandomizeParameter(string name, char[] charArray, int stringLengthRangeStart, int stringLengthRangeEnd) {
			// A null array is rejected before the name is set.
			if(null == charArray) throw new ArgumentNullException("charArray");
			Name = name;
			_charArray = charArray;
			SetNumericRange(stringLengthRangeStart, stringLengthRangeEnd);
		}

		/// <summary>
		/// With params, callers can list strings inline, for example ("x", "a", "b").
		/// </summary>
		public RandomizeParameter(string name, params string[] stringArray) {
			if(null == stringArray) throw new ArgumentNullException("stringArray");
			Name = name;
			_stringArray = stringArray;
		}

		public RandomizeParameter(string name, params long[] numericArray) {
			if(null == numericArray) throw new ArgumentNullException("numericArray");
			Name = name;
			_numericArray = numericArray;
		}

		/// <summary>
		/// Unlike the string and long array constructors, this one has no params, so callers must
		/// pass an explicit double array.
		/// </summary>
		public RandomizeParameter(string name, double[] doubleArray) {
			if(null == doubleArray) throw new ArgumentNullException("doubleArray");
			Name = name;
			_doubleArray = doubleArray;
		}

		public void SetCharacterRange(char charRangeStart, char charRangeEnd) {
			// VerifyRange takes both bounds by ref and may rewrite them. The fields receive
			// whatever pair it leaves.
			MathUtility.VerifyRange(ref charRangeStart, ref charRangeEnd);
			_charRangeStart = charRangeStart;
			_charRangeEnd = charRangeEnd;
		}

		public void SetNumericRange(long numericRangeStart, long numericRangeEnd) {
			// This is the one place where every constructor except the default one stores its
			// numeric, length or count bounds, after VerifyRange has seen them.
			MathUtility.VerifyRange(ref numericRangeStart, ref numericRangeEnd);
			_numericRangeStart = numericRangeStart;
			_numericRangeEnd = numericRangeEnd;
		}
	}
}
