#region Using

using System;
using System.Data.Common;
using System.Globalization;
using System.IO;

using MivoRia.Common.Core.IO;

#endregion

namespace MivoRia.Common.Data
{
  /// <summary>
  /// Provide access to a ULong.
  /// </summary>
  public class ULongData
    : BaseData
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of ULongData.
    /// </summary>
    public ULongData()
      : this(0UL)
    {
      // Nop
    } // End ULongData

    /// <summary>
    /// Initializes a new instance of ULongData.
    /// </summary>
    /// <param name="value">Initial value of this object</param>
    public ULongData(UInt64 value)
      : base(value, value.GetType())
    {
      // Nop
    } // End ULongData

    #endregion

    #region Member Methods

    /// <summary>
    /// Gets a deep copy of this object.
    /// </summary>
    /// <returns>A deep copy of this object</returns>
    public override object Clone()
    {
      return new ULongData((UInt64)_value);
    } // End Clone

    /// <summary>
    /// Condense this object by a given value.
    /// </summary>
    /// <param name="value">Change</param>
    /// <param name="increment">
    /// If 'true', the change is an increment
    /// otherwise the value should subtracted.
    /// </param>
    public override void Condense(
      object value
    , Boolean increment
    )
    {
      if (value is UInt64)
      {
        UInt64 valueDelta = (UInt64)value;
        if (increment)
        {
          // Unlike the smaller types there is no clamp; in the default unchecked context the sum
          // wraps, e.g. MaxValue + 1 becomes 0.
          _value = (UInt64)_value + valueDelta;
        }
        else
        {
          // Likewise unclamped; 5 - 10 wraps to 18446744073709551611.
          _value = (UInt64)_value - valueDelta;
        } // End if
      } // End if
    } // End Condense

    /// <summary>
    /// Read data object value from binary reader.
    /// </summary>
    /// <param name="reader">The binary reader instance</param>
    public override void ReadBinary(BinaryReader reader)
    {
      _value = reader.ReadUInt64();
    } // End ReadBinary

    /// <summary>
    /// Read from database reader into data object.
    /// </summary>
    /// <param name="reader">Database reader</param>
    /// <param name="index">Which index to perform read from</param>
    public override void ReadDB(
      DbDataReader reader
    , Int32 index
    )
    {
      // Read as signed Int64 and reinterpreted, so -1 becomes UInt64.MaxValue.
      _value = (UInt64)reader.GetInt64(index);
    } // End ReadDB

    /// <summary>
    /// Read from database reader into data object, may be nullable.
    /// </summary>
    /// <param name="reader">Database reader</param>
    /// <param name="index">Which index to perform read from</param>
    public override void ReadDBNullable(
      DbDataReader reader
    , Int32 index
    )
    {
      // A database null is stored as 0.
      _value = (reader.IsDBNull(index) ? (UInt64)0L : (UInt64)reader.GetInt64(index));
    } // End ReadDBNullable

    /// <summary>
    /// Read data object value from text.
    /// </summary>
    /// <param name="text">String value to read as object value</param>
    /// <remarks>
    /// This code is not bound to any text file object,
    /// this code should be used when the value is already
    /// decoded into a string value from any text data file format,
    /// such as CSV.
    /// </remarks>
    public override void ReadText(string text)
    {
      // Null or empty text gives 0; invalid text throws from Parse.
      _value = !String.IsNullOrEmpty(text) ? UInt64.Parse(text, CultureInfo.InvariantCulture) : (UInt64)0L;
    } // End ReadText

    /// <summary>
    /// Write data object value to binary writer.
    /// </summary>
    /// <param name="writer">Binary writer</param>
    public override void WriteBinary(BinaryWriter writer)
    {
      writer.Write((UInt64)_value);
    } // End WriteBinary

    #endregion

    #region Properties

    /// <summary>
    /// Gets internal value, or null if not nullable
    /// when the value's content is 0.
    /// </summary>
    public override object ValueNullable
    {
      get
      {
        // A value of 0 is reported as null.
        if (_value.Equals((UInt64)0))
        {
          return null;
        } // End if
        return _value;
      }
    }
    #endregion
  } // End ULongData
}
