/*
 * Describes how to randomize one named value: a number range, a list of numbers, doubles or
 * strings, a string built from a character range or character list, or a set of nested parameters
 * repeated a number of times. One pair of range fields does triple duty: the value range for
 * numbers, the length range for strings and the record-count range for nested parameters. The Has
 * and Is properties infer which kind is set from which fields are non-null or non-empty, and Key
 * exposes the name for keyed lookup.
 */
namespace MivoRia.Api.Insight.Core {
    using System;
    using System.Collections.Generic;

    public class RandomizeParameter : IKey {
        private char _charRangeEnd;
        private char _charRangeStart;
        private char[] _charArray;
        private double[] _doubleArray;
        /// <summary>
        /// Shared bounds: numeric value range, string length range or sub-record count range
        /// depending on the constructor; SetNumericRange keeps start &lt;= end.
        /// </summary>
        private long _numericRangeEnd;
        private long _numericRangeStart;
        private long[] _numericArray;
        private string _name;
        private string[] _stringArray;
        private IDictionary<string, RandomizeParameter> _dictionarySubParameters;

        public char[] CharArray { get { return _charArray; } }
        public char CharRangeEnd { get { return _charRangeEnd; } }
        public char CharRangeStart { get { return _charRangeStart; } }
        public IDictionary<string, RandomizeParameter> DictionarySubParameters { get { return _dictionarySubParameters; } set { _dictionarySubParameters = value; } }
        public double[] DoubleArray { get { return _doubleArray; } }
        public bool HasCharArray { get { return null != _charArray; } }
        /// <summary>
        /// Needs start strictly below end, so a one-character range such as 'a' to 'a' does not
        /// count as a character range.
        /// </summary>
        public bool HasCharRange { get { return _charRangeStart < _charRangeEnd; } }
        /// <summary>
        /// A string length range counts when either bound is above zero.
        /// </summary>
        public bool HasCharStringLengthRange { get { return (IsStringParameter && ((_numericRangeStart > 0) || (_numericRangeEnd > 0))); } }
        public bool HasCharStringLengthRangeFixed { get { return (IsStringParameter && HasNumericRangeFixed); } }
        public bool HasDoubleArray { get { return null != _doubleArray; } }
        public bool HasNumericArray { get { return null != _numericArray; } }
        public bool HasNumericRange { get { return _numericRangeStart < _numericRangeEnd; } }
        public bool HasNumericRangeOrArray { get { return (HasNumericRange || HasNumericArray || HasDoubleArray); } }
        /// <summary>
        /// A fixed count needs equal bounds above zero: lengths 8 to 8 qualify, 0 to 0 does not.
        /// </summary>
        public bool HasNumericRangeFixed { get { return ((_numericRangeStart > 0) && (_numericRangeStart == _numericRangeEnd)); } }
        public bool HasStringArray { get { return null != _stringArray; } }
        public bool HasSubParameters { get { return ((null != _dictionarySubParameters) && (_dictionarySubParameters.Count > 0)); } }
        /// <summary>
        /// Same test as the string length range, but applied to the number of sub-records.
        /// </summary>
        public bool HasSubParametersRecordRange { get { return (HasSubParameters && ((_numericRangeStart > 0) || (_numericRangeEnd > 0))); } }
        public bool HasSubParametersRecordRangeFixed { get { return (HasSubParameters && HasNumericRangeFixed); } }
        /// <summary>
        /// String and sub-parameter shapes take precedence: a parameter is numeric only when
        /// neither applies and it has a proper range or a long array.
        /// </summary>
        public bool IsNumericParameter { get { return (!IsStringParameter && !HasSubParameters && ((_numericRangeStart < _numericRangeEnd) || HasNumericArray)); } }
        public bool IsStringParameter { get { return (HasCharArray || HasCharRange || HasStringArray); } }
        public string Name { get { return _name; } set { ConfigParameter.SetMember(ref _name, value, 255, "RandomizeParameter.Name", ConfigParameter.SetMemberOptions.PreventNullOrEmptyString); } }
        public long[] NumericArray { get { return _numericArray; } }
        /// <summary>
        /// The narrowing End getters cap values above the target type's maximum; for example an end
        /// of 300 reads as 255 here.
        /// </summary>
        public byte NumericRangeEndByte { get { return ((255 < _numericRangeEnd) ? ((byte)255) : ((byte)_numericRangeEnd)); } }
        public double NumericRangeEndDouble { get { return ((double.MaxValue < _numericRangeEnd) ? double.MaxValue : _numericRangeEnd); } }
        public float NumericRangeEndFloat { get { return ((float.MaxValue < _numericRangeEnd) ? float.MaxValue : _numericRangeEnd); } }
        public int NumericRangeEndInt { get { return ((int.MaxValue < _numericRangeEnd) ? int.MaxValue : ((int)_numericRangeEnd)); } }
        public long NumericRangeEndLong { get { return _numericRangeEnd; } }
        public short NumericRangeEndShort { get { return ((short.MaxValue < _numericRangeEnd) ? ((short)short.MaxValue) : ((short)_numericRangeEnd)); } }
        public byte NumericRangeSpreadByte { get { return ((255 < NumericRangeSpreadLong) ? ((byte)255) : ((byte)NumericRangeSpreadLong)); } }
        public float NumericRangeSpreadFloat { get { return ((float.MaxValue < NumericRangeSpreadLong) ? float.MaxValue : NumericRangeSpreadLong); } }
        public double NumericRangeSpreadDouble { get { return ((double.MaxValue < NumericRangeSpreadLong) ? double.MaxValue : NumericRangeSpreadLong); } }
        /// <summary>
        /// Width of the range, e.g. 10 to 25 gives 15; the narrower Spread getters cap this value
        /// the same way.
        /// </summary>
        public long NumericRangeSpreadLong { get { return (_numericRangeEnd - _numericRangeStart); } }
        /// <summary>
        /// The narrowing Start getters raise values below the target type's minimum to that
        /// minimum; a start of -5 reads as 0 as a byte.
        /// </summary>
        public byte NumericRangeStartByte { get { return ((0 > _numericRangeStart) ? ((byte)0) : ((byte)_numericRangeStart)); } }
        public double NumericRangeStartDouble { get { return ((double.MinValue > _numericRangeStart) ? double.MinValue : _numericRangeStart); } }
        public float NumericRangeStartFloat { get { return ((float.MinValue > _numericRangeStart) ? float.MinValue : _numericRangeStart); } }
        public int NumericRangeStartInt { get { return ((int.MinValue > _numericRangeStart) ? int.MinValue : ((int)_numericRangeStart)); } }
        public long NumericRangeStartLong { get { return _numericRangeStart; } }
        public short NumericRangeStartShort { get { return ((short.MinValue > _numericRangeStart) ? ((short)short.MinValue) : ((short)_numericRangeStart)); } }
        public string[] StringArray { get { return _stringArray; } }

        public object Key {
            get {
                return _name;
            }
        }

		/// <summary>
		/// Numeric range form; the bounds may be given in either order.
		/// </summary>
		public RandomizeParameter(string name, long numericRangeStart, long numericRangeEnd) {
            _name = name;
            SetNumericRange(numericRangeStart, numericRangeEnd);
        }
        /// <summary>
        /// Fixed record count: passes the same count as both bounds.
        /// </summary>
        public RandomizeParameter(string name, IDictionary<string, RandomizeParameter> dictionarySubParameters, int fixedSubRecordCount)
            : this(name, dictionarySubParameters, fixedSubRecordCount, fixedSubRecordCount) {
        }
		/// <summary>
		/// The sub-parameter dictionary is stored by reference, so later changes to it show through
		/// HasSubParameters.
		/// </summary>
		public RandomizeParameter(string name, IDictionary<string, RandomizeParameter> dictionarySubParameters, int subRecordRangeStart, int subRecordRangeEnd) {
            Name = name;
            _dictionarySubParameters = dictionarySubParameters;
            SetNumericRange(subRecordRangeStart, subRecordRangeEnd);
        }
        /// <summary>
        /// Fixed-length string from a character range; each constructor taking one fixed length
        /// passes it as both bounds.
        /// </summary>
        public RandomizeParameter(string name, char charRangeStart, char charRangeEnd, int fixedStringLength)
            : this(name, charRangeStart, charRangeEnd, fixedStringLength, fixedStringLength) {
        }
        public RandomizeParameter(string name, char charRangeStart, char charRangeEnd, int stringLengthRangeStart, int stringLengthRangeEnd) {
            Name = name;
            SetCharacterRange(charRangeStart, charRangeEnd);
            SetNumericRange(stringLengthRangeStart, stringLengthRangeEnd);
        }
        public RandomizeParameter(string name, char[] charArray, int fixedStringLength)
            : this(name, charArray, fixedStringLength, fixedStringLength) {
        }
        public RandomizeParameter(string name, char[] charArray, int stringLengthRangeStart, int stringLengthRangeEnd) {
            // Arrays are checked only for null, so an empty array still makes the matching Has
            // property true.
            if (null == charArray) {
                throw new ArgumentNullException("charArray");
            }
            Name = name;
            _charArray = charArray;
            SetNumericRange(stringLengthRangeStart, stringLengthRangeEnd);
        }
        public RandomizeParameter(string name, string[] stringArray) {
            if (null == stringArray) {
                throw new ArgumentNullException("stringArray");
            }
            Name = name;
            _stringArray = stringArray;
        }
        public RandomizeParameter(string name, long[] numericArray) {
            if (null == numericArray) {
                throw new ArgumentNullException("numericArray");
            }
            Name = name;
            _numericArray = numericArray;
        }
        public RandomizeParameter(string name, double[] doubleArray) {
            if (null == doubleArray) {
                throw new ArgumentNullException("doubleArray");
            }
            Name = name;
            _doubleArray = doubleArray;
        }

        public void SetCharacterRange(char charRangeStart, char charRangeEnd) {
            // Character bounds may come in either order; they are swapped so start <= end.
            MathUtility.VerifyRange(ref charRangeStart, ref charRangeEnd);
            _charRangeStart = charRangeStart;
            _charRangeEnd = charRangeEnd;
        }
        public void SetNumericRange(long numericRangeStart, long numericRangeEnd) {
            // For example (10, 2) is stored as start 2, end 10.
            MathUtility.VerifyRange(ref numericRangeStart, ref numericRangeEnd);
            _numericRangeStart = numericRangeStart;
            _numericRangeEnd = numericRangeEnd;
        }
    }
}
