using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;

namespace MivoRia.Common.Core.Randomize
{
  /// <summary>
  /// Parameter for use with a Randomize class that can generate random data
  /// to forms integer, double, string, and class values.
  /// </summary>
  public class RandomizeParameter : IKey
  {
    /// <summary>
    /// One pair of range fields serves three kinds of parameter: a value range for numeric
    /// parameters, a length range for string parameters, and a record count range when sub
    /// parameters are present.
    /// </summary>
    private char _charRangeEnd;
    private char _charRangeStart;
    private char[] _charArray;
    private double[] _doubleArray;
    /// <summary>
    /// The meaning of this field depends on the kind of parameter. It is the value bound, the
    /// string length bound or the sub record count bound.
    /// </summary>
    private long _numericRangeEnd;
    private long _numericRangeStart;
    private long[] _numericArray;
    private string _name;
    private string[] _stringArray;
    private IDictionary<string, RandomizeParameter> _dictionarySubParameters;
    
    /// <summary>
    /// Array of specific chars to use if creating a string parameter.
    /// Default assumes no preference.
    /// </summary>
    public char[] CharArray
    {
      get
      {
        return _charArray;
      }
    }

    /// <summary>
    /// End range of chars to include when generating a random string.
    /// Value is inclusive.
    /// </summary>
    public char CharRangeEnd
    {
      get
      {
        return _charRangeEnd;
      }
    }

    /// <summary>
    /// Start range of chars to include when generating a random string.
    /// Value is exclusive.
    /// </summary>
    public char CharRangeStart
    {
      get
      {
        return _charRangeStart;
      }
    }

    /// <summary>
    /// Dictionary of the defined sub parameters.
    /// </summary>
    public IDictionary<string, RandomizeParameter> DictionarySubParameters
    {
      get
      {
        return _dictionarySubParameters;
      }

      set
      {
        _dictionarySubParameters = value;
      }
    }

    /// <summary>
    /// Array of specific double values to consider using if creating a double value.
    /// Default assumes no preference.
    /// </summary>
    public double[] DoubleArray
    {
      get
      {
        return _doubleArray;
      }
    }

    /// <summary>
    /// Determines if char array exists.
    /// </summary>
    public bool HasCharArray
    {
      get
      {
        return _charArray != null;
      }
    }

    /// <summary>
    /// Determines if char range is valid.
    /// </summary>
    public bool HasCharRange
    {
      get
      {
        // The comparison is strict, so a range whose start and end are the same char counts as no
        // char range. That parameter is then not a string parameter unless an array is set.
        return _charRangeStart < _charRangeEnd;
      }
    }

    /// <summary>
    /// Determines if character/string based parameter has a valid char length range at the moment.
    /// </summary>
    public bool HasCharStringLengthRange
    {
      get
      {
        // Either bound above zero is enough to count as a length range. A range of 0 to 0 counts
        // as no length range.
        return IsStringParameter
          && (0 < _numericRangeStart || 0 < _numericRangeEnd);
      }
    }

    /// <summary>
    /// Determines if character/string based parameter has a valid char length range fixed at a single value at the moment.
    /// </summary>
    public bool HasCharStringLengthRangeFixed
    {
      get
      {
        return IsStringParameter && HasNumericRangeFixed;
      }
    }

    /// <summary>
    /// Determines if double array exists.
    /// </summary>
    public bool HasDoubleArray
    {
      get
      {
        return _doubleArray != null;
      }
    }

    /// <summary>
    /// Determines if numeric array exists.
    /// </summary>
    public bool HasNumericArray
    {
      get
      {
        return _numericArray != null;
      }
    }

    /// <summary>
    /// Determines if numeric range is valid.
    /// </summary>
    public bool HasNumericRange
    {
      get
      {
        // Equal bounds do not count as a range. A fixed value (start == end) is reported by
        // HasNumericRangeFixed instead.
        return _numericRangeStart < _numericRangeEnd;
      }
    }

    /// <summary>
    /// Determines if numeric range or any array exists.
    /// </summary>
    public bool HasNumericRangeOrArray
    {
      get
      {
        // Double arrays count here, although IsNumericParameter ignores them.
        return HasNumericRange || HasNumericArray || HasDoubleArray;
      }
    }

    /// <summary>
    /// Determines if numeric range is valid.
    /// </summary>
    public bool HasNumericRangeFixed
    {
      get
      {
        // A fixed value needs a start above zero. A fixed length or count of 0 (0 to 0) is
        // therefore never reported as fixed.
        return 0 < _numericRangeStart && _numericRangeStart == _numericRangeEnd;
      }
    }

    /// <summary>
    /// Determines if numeric range or any array exists whether a value is fixed or in a range.
    /// </summary>
    public bool HasNumericRangeFixedRangeOrArray
    {
      get
      {
        return HasNumericRangeFixed || HasNumericRangeOrArray;
      }
    }

    /// <summary>
    /// Determines if string array exists.
    /// </summary>
    public bool HasStringArray
    {
      get
      {
        return _stringArray != null;
      }
    }

    /// <summary>
    /// Determines if a dictionary is set and at least one dictionary key:value pair exists.
    /// </summary>
    public bool HasSubParameters
    {
      get
      {
        // A null dictionary and an empty dictionary are treated the same way: neither has sub
        // parameters.
        return _dictionarySubParameters != null && 0 < _dictionarySubParameters.Count;
      }
    }

    /// <summary>
    /// Determines if parameter has a valid sub record length range at the moment.
    /// </summary>
    public bool HasSubParametersRecordRange
    {
      get
      {
        // This is the same either-bound-positive test as the string length range, applied to the
        // record count.
        return HasSubParameters
           && (0 < _numericRangeStart || 0 < _numericRangeEnd);
      }
    }

    /// <summary>
    /// Determines if parameter has a valid sub record length range fixed at a single value at the moment.
    /// </summary>
    public bool HasSubParametersRecordRangeFixed
    {
      get
      {
        return HasSubParameters && HasNumericRangeFixed;
      }
    }

    /// <summary>
    /// Determines if strictly a numeric based parameter.
    /// </summary>
    public bool IsNumericParameter
    {
      get
      {
        // The string and sub parameter kinds take priority. A parameter that has both chars and a
        // numeric range is a string parameter, and its numeric range is read as a length. A double
        // array alone does not make a numeric parameter.
        return !IsStringParameter
            && !HasSubParameters
            && (_numericRangeStart < _numericRangeEnd || HasNumericArray);
      }
    }

    /// <summary>
    /// Determines if character/string based parameter.
    /// </summary>
    public bool IsStringParameter
    {
      get
      {
        // A string parameter needs only one of these: a char array, a char range, or a string
        // array.
        return HasCharArray || HasCharRange || HasStringArray;
      }
    }

    /// <summary>
    /// Property to name the parameter.
    /// </summary>
    public string Name
    {
      get
      {
        return _name;
      }

      set
      {
        // The name goes through the shared setter, with a 255 limit and options that reject a null
        // or empty string. The constructors that assign Name also get this check.
        ConfigParameter.SetMember(
          ref _name,
          value,
          255,
          "RandomizeParameter.Name",
          ConfigParameter.SetMemberOptions.Log
          | ConfigParameter.SetMemberOptions.PreventNullOrEmptyString
          | ConfigParameter.SetMemberOptions.ThrowExceptionOnNullOrEmptyOnly);
      }
    }

    /// <summary>
    /// Array of numeric values to return single value randomly one from if provided.
    /// </summary>
    public long[] NumericArray
    {
      get
      {
        return _numericArray;
      }

      // Only derived types can replace the numeric array after construction.
      protected set
      {
        _numericArray = value;
      }
    }

    /// <summary>
    /// Highest valid numeric range value.
    /// </summary>
    public byte NumericRangeEndByte
    {
      get
      {
        // Only values above the type maximum are clamped. For example, an end of 300 gives 255.
        if (_numericRangeEnd > byte.MaxValue)
        {
          return byte.MaxValue;
        }

        return (byte)_numericRangeEnd;
      }
    }

    /// <summary>
    /// Highest valid numeric range value.
    /// </summary>
    public double NumericRangeEndDouble
    {
      get
      {
        // A long is never above double.MaxValue, so this returns the converted end. Longs above
        // 2^53 can lose precision in the conversion.
        if (_numericRangeEnd > double.MaxValue)
        {
          return double.MaxValue;
        }

        return _numericRangeEnd;
      }
    }

    /// <summary>
    /// Highest valid numeric range value.
    /// </summary>
    public float NumericRangeEndFloat
    {
      get
      {
        // A long is never above float.MaxValue, so this returns the end rounded to the nearest
        // float.
        if (_numericRangeEnd > float.MaxValue)
        {
          return float.MaxValue;
        }

        return _numericRangeEnd;
      }
    }

    /// <summary>
    /// Highest valid numeric range value.
    /// </summary>
    public int NumericRangeEndInt
    {
      get
      {
        // For example, an end of 5,000,000,000 gives int.MaxValue (2,147,483,647).
        if (_numericRangeEnd > int.MaxValue)
        {
          return int.MaxValue;
        }

        return (int)_numericRangeEnd;
      }
    }

    /// <summary>
    /// Highest valid numeric range value.
    /// </summary>
    public long NumericRangeEndLong
    {
      get
      {
        return _numericRangeEnd;
      }
    }

    /// <summary>
    /// Highest valid numeric range value.
    /// </summary>
    public sbyte NumericRangeEndSByte
    {
      get
      {
        if (_numericRangeEnd > sbyte.MaxValue)
        {
          return sbyte.MaxValue;
        }

        return (sbyte)_numericRangeEnd;
      }
    }

    /// <summary>
    /// Highest valid numeric range value.
    /// </summary>
    public short NumericRangeEndShort
    {
      get
      {
        if (_numericRangeEnd > short.MaxValue)
        {
          return short.MaxValue;
        }

        return (short)_numericRangeEnd;
      }
    }

    /// <summary>
    /// Highest valid numeric range value.
    /// </summary>
    public uint NumericRangeEndUInt
    {
      get
      {
        if (_numericRangeEnd > uint.MaxValue)
        {
          return uint.MaxValue;
        }

        return (uint)_numericRangeEnd;
      }
    }

    /// <summary>
    /// Highest valid numeric range value.
    /// </summary>
    public ulong NumericRangeEndULong
    {
      get
      {
        // The end is cast without clamping.
        return (ulong)_numericRangeEnd;
      }
    }

    /// <summary>
    /// Highest valid numeric range value.
    /// </summary>
    public ushort NumericRangeEndUShort
    {
      get
      {
        if (_numericRangeEnd > ushort.MaxValue)
        {
          return ushort.MaxValue;
        }

        return (ushort)_numericRangeEnd;
      }
    }

    /// <summary>
    /// Valid numeric range value.
    /// </summary>
    public byte NumericRangeSpreadByte
    {
      get
      {
        // The spread is the end minus the start. For example, a start of 10 and an end of 400
        // gives a spread of 390, which clamps to 255.
        if (NumericRangeSpreadULong > byte.MaxValue)
        {
          return byte.MaxValue;
        }

        return (byte)NumericRangeSpreadULong;
      }
    }

    /// <summary>
    /// Valid numeric range value.
    /// </summary>
    public float NumericRangeSpreadFloat
    {
      get
      {
        float length = 0;
        // A ulong is never above float.MaxValue, so the first branch always applies. The float is
        // a rounded value.
        if (NumericRangeSpreadULong <= float.MaxValue)
        {
          length = (float)NumericRangeSpreadULong;
        }
        else
        {
          length = float.MaxValue;
        }

        return length;
      }
    }

    /// <summary>
    /// Valid numeric range value.
    /// </summary>
    public ulong NumericRangeSpreadULong
    {
      get
      {
        // The width of the range is its end minus its start. For example, 10 to 25 gives 15, and a
        // fixed range gives 0.
        ulong length = (ulong)(_numericRangeEnd - _numericRangeStart);
        return length;
      }
    }

    /// <summary>
    /// Valid numeric range value.
    /// </summary>
    public uint NumericRangeSpreadUInt
    {
      get
      {
        if (NumericRangeSpreadULong > uint.MaxValue)
        {
          return uint.MaxValue;
        }

        return (uint)NumericRangeSpreadULong;
      }
    }

    /// <summary>
    /// Valid numeric range value.
    /// </summary>
    public ushort NumericRangeSpreadUShort
    {
      get
      {
        if (NumericRangeSpreadULong > ushort.MaxValue)
        {
          return ushort.MaxValue;
        }

        return (ushort)NumericRangeSpreadULong;
      }
    }

    /// <summary>
    /// Valid numeric range value.
    /// </summary>
    public double NumericRangeSpreadDouble
    {
      get
      {
        // A ulong is never above double.MaxValue, so the spread itself is returned as a double.
        double length = double.MaxValue >= NumericRangeSpreadULong
                      ? NumericRangeSpreadULong
                      : double.MaxValue;

        return length;
      }
    }

    /// <summary>
    /// Lowest valid numeric range value.
    /// </summary>
    public byte NumericRangeStartByte
    {
      get
      {
        // byte.MinValue is 0, so any negative start gives 0.
        if (_numericRangeStart < byte.MinValue)
        {
          return byte.MinValue;
        }

        return (byte)_numericRangeStart;
      }
    }

    /// <summary>
    /// Lowest valid numeric range value.
    /// </summary>
    public double NumericRangeStartDouble
    {
      get
      {
        if (_numericRangeStart < double.MinValue)
        {
          return double.MinValue;
        }

        return _numericRangeStart;
      }
    }

    /// <summary>
    /// Lowest valid numeric range value.
    /// </summary>
    public float NumericRangeStartFloat
    {
      get
      {
        if (_numericRangeStart < float.MinValue)
        {
          return float.MinValue;
        }

        return _numericRangeStart;
      }
    }

    /// <summary>
    /// Lowest valid numeric range value.
    /// </summary>
    public int NumericRangeStartInt
    {
      get
      {
        // For example, a start of -5,000,000,000 gives int.MinValue.
        if (_numericRangeStart < int.MinValue)
        {
          return int.MinValue;
        }

        return (int)_numericRangeStart;
      }
    }

    /// <summary>
    /// Lowest valid numeric range value.
    /// </summary>
    public long NumericRangeStartLong
    {
      get
      {
        return _numericRangeStart;
      }
    }

    /// <summary>
    /// Lowest valid numeric range value.
    /// </summary>
    public sbyte NumericRangeStartSByte
    {
      get
      {
        if (_numericRangeStart < sbyte.MinValue)
        {
          return sbyte.MinValue;
        }

        return (sbyte)_numericRangeStart;
      }
    }

    /// <summary>
    /// Lowest valid numeric range value.
    /// </summary>
    public short NumericRangeStartShort
    {
      get
      {
        if (_numericRangeStart < short.MinValue)
        {
          return short.MinValue;
        }

        return (short)_numericRangeStart;
      }
    }

    /// <summary>
    /// Lowest valid numeric range value.
    /// </summary>
    public uint NumericRangeStartUInt
    {
      get
      {
        if (_numericRangeStart < uint.MinValue)
        {
          // uint.MinValue is 0, so any negative start gives 0.
          return uint.MinValue;
        }

        return (uint)_numericRangeStart;
      }
    }

    /// <summary>
    /// Lowest valid numeric range value.
    /// </summary>
    public ulong NumericRangeStartULong
    {
      get
      {
        // The start is cast without clamping.
        return (ulong)_numericRangeStart;
      }
    }

    /// <summary>
    /// Lowest valid numeric range value.
    /// </summary>
    public ushort NumericRangeStartUShort
    {
      get
      {
        if (_numericRangeStart < ushort.MinValue)
        {
          return ushort.MinValue;
        }

        return (ushort)_numericRangeStart;
      }
    }

    /// <summary>
    /// Array of strings to return single string value one at random from if provided.
    /// </summary>
    public string[] StringArray
    {
      get
      {
        return _stringArray;
      }
    }

    #region IKey Members

    /// <summary>
    /// Implements <see cref="IKey"/> interface.
    /// </summary>
    public object Key
    {
      get
      {
        // The key is the parameter name. This matches the string keys of DictionarySubParameters.
        return _name;
      }
    }

    #endregion IKey Members

    /// <summary>
    /// Default constructor.
    /// </summary>
    public RandomizeParameter()
    {}

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name">Name of the parameter</param>
    /// <param name="numericRangeStart">Start number of the range of likely values to use</param>
    /// <param name="numericRangeEnd">End number of the range of likely values to use</param>
    public RandomizeParameter
      (
        string  name,
        long    numericRangeStart,
        long    numericRangeEnd
      )
    {
      // This assigns the field directly, so the checks in the Name setter are not applied in this
      // constructor.
      _name = name;
      // This parameter is numeric only if the range ends up with start < end. Equal bounds make it
      // a fixed value.
      SetNumericRange(numericRangeStart, numericRangeEnd);
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name">Name of the parameter</param>
    /// <param name="dictionarySubParameters">Dictionary of sub parameters</param>
    /// <param name="fixedSubRecordCount">Fixed number of sub records.  Generate value will generate the count provided</param>
    public RandomizeParameter
        (
          string name,
          IDictionary<string, RandomizeParameter> dictionarySubParameters,
          int fixedSubRecordCount
        ) :
      this(name, dictionarySubParameters, fixedSubRecordCount, fixedSubRecordCount)
    {}

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name">Name of the parameter</param>
    /// <param name="dictionarySubParameters">Dictionary of sub parameters</param>
    /// <param name="subRecordRangeStart">Minimum number of sub records.  Generate value will generate at least the count provided</param>
    /// <param name="subRecordRangeEnd">Maximum number of sub records.  Generate value will generate at most the count provided</param>
    public RandomizeParameter
        (
          string name,
          IDictionary<string, RandomizeParameter> dictionarySubParameters,
          int subRecordRangeStart,
          int subRecordRangeEnd
        )
    {
      // The name is validated before anything else is stored, so an invalid name throws before the
      // range is set.
      Name = name;
      _dictionarySubParameters = dictionarySubParameters;
      // The range here is the number of sub records, not a value range.
      SetNumericRange(subRecordRangeStart, subRecordRangeEnd);
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name">Name of the parameter</param>
    /// <param name="charRangeStart">First char in the range of valid characters to use to create a string value</param>
    /// <param name="charRangeEnd">Last char in the range of valid characters to use to create a string value</param>
    /// <param name="fixedStringLength">Fixed string length to use to build the string value</param>
    public RandomizeParameter
      (
        string  name,
        char    charRangeStart,
        char    charRangeEnd,
        int     fixedStringLength
      ) :
      this(name, charRangeStart, charRangeEnd, fixedStringLength, fixedStringLength)
    {}

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name">Name of the parameter</param>
    /// <param name="charRangeStart">First char in the range of valid characters to use to create a string value</param>
    /// <param name="charRangeEnd">Last char in the range of valid characters to use to create a string value</param>
    /// <param name="stringLengthRangeStart">Minimum string length to use to build the string value</param>
    /// <param name="stringLengthRangeEnd">Maximum string length to use to build the string value</param>
    public RandomizeParameter
      (
        string  name,
        char    charRangeStart,
        char    charRangeEnd,
        int     stringLengthRangeStart,
        int     stringLengthRangeEnd
      )
    {
      Name = name;
      // The char range is stored first. IsStringParameter then makes the following range mean
      // string length.
      SetCharacterRange(charRangeStart, charRangeEnd);
      // This is the length range of the string. Passing the same value for both bounds gives a
      // fixed length, but only when that value is above zero.
      SetNumericRange(stringLengthRangeStart, stringLengthRangeEnd);
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name">Name of the parameter</param>
    /// <param name="charArray">Chars array to randomly select a single value from to create a string with</param>
    /// <param name="fixedStringLength">Fixed length of string to create</param>
    public RandomizeParameter
      (
        string    name,
        char[]    charArray,
        int       fixedStringLength
      ) :
      this(name, charArray, fixedStringLength, fixedStringLength)
    {}

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name">Name of the parameter</param>
    /// <param name="charArray">Chars array to randomly select a single value from to create a string with</param>
    /// <param name="stringLengthRangeStart">Minimum length of string to create</param>
    /// <param name="stringLengthRangeEnd">Maximum length of string to create</param>
    public RandomizeParameter
      (
        string    name,
        char[]    charArray,
        int       stringLengthRangeStart,
        int       stringLengthRangeEnd
      )
    {
      // The null check runs before the name is validated. A null array throws
      // ArgumentNullException even when the name is also invalid.
      if (charArray == null)
      {
        throw new ArgumentNullException("charArray");
      }

      Name = name;
      _charArray = charArray;
      // The length range is set after the char array. HasCharArray is already true at that point,
      // so the range is read as a length.
      SetNumericRange(stringLengthRangeStart, stringLengthRangeEnd);
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name">Name of the parameter</param>
    /// <param name="stringArray">Array of strings to randomly select a single value from to create a new string with</param>
    public RandomizeParameter
      (
        string     name,
        string[]   stringArray
      )
    {
      if (stringArray == null)
      {
        throw new ArgumentNullException("stringArray");
      }

      Name = name;
      // No length range is set, because each value comes whole from the array.
      _stringArray = stringArray;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name">Name of the parameter</param>
    /// <param name="numericArray">Array of ints to randomly select a single value from for use as the created number</param>
    public RandomizeParameter
      (
        string    name,
        long[]    numericArray
      )
    {
      if (numericArray == null)
      {
        throw new ArgumentNullException("numericArray");
      }

      Name = name;
      // The numeric range stays 0 to 0, so values come only from this array.
      _numericArray = numericArray;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name">Name of the parameter</param>
    /// <param name="doubleArray">Array of doubles to randomly select a single value from for use as the created number</param>
    public RandomizeParameter
      (
        string    name,
        double[]  doubleArray
      )
    {
      if (doubleArray == null)
      {
        throw new ArgumentNullException("doubleArray");
      }

      Name = name;
      // A double array alone does not make IsNumericParameter true, but HasNumericRangeOrArray
      // does count it.
      _doubleArray = doubleArray;
    }

    /// <summary>
    /// Set the char point ranges.
    /// </summary>
    /// <param name="charRangeStart">Start character of valid character range</param>
    /// <param name="charRangeEnd">End character of valid character range</param>
    public void SetCharacterRange
      (
        char charRangeStart,
        char charRangeEnd
      )
    {
      // VerifyRange receives both chars by ref and may adjust them. They are stored only after it
      // returns, so any adjustment is kept.
      MathUtility.VerifyRange(ref charRangeStart, ref charRangeEnd);

      _charRangeStart = charRangeStart;
      _charRangeEnd = charRangeEnd;
    }

    /// <summary>
    /// Set the value ranges.
    /// </summary>
    /// <param name="numericRangeStart">Start integer of valid integer range</param>
    /// <param name="numericRangeEnd">End integer of valid integer range</param>
    public void SetNumericRange
      (
        long  numericRangeStart,
        long  numericRangeEnd
      )
    {
      // VerifyRange may adjust both bounds by ref, for example the fixed-value overloads that pass
      // the same value twice. The fields are written afterwards so that the adjusted values are
      // kept.
      MathUtility.VerifyRange(ref numericRangeStart, ref numericRangeEnd);

      _numericRangeStart = numericRangeStart;
      _numericRangeEnd = numericRangeEnd;
    }
  }
}
