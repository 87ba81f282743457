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
  /// Provide access to a UInt.
  /// </summary>
  public class UIntData
    : BaseData
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of UIntData.
    /// </summary>
    public UIntData()
      : this(0)
    {
      // Nop
    } // End UIntData

    /// <summary>
    /// Initializes a new instance of UIntData.
    /// </summary>
    /// <param name="value">Initial value of this object</param>
    public UIntData(UInt32 value)
      : base(value, value.GetType())
    {
      // Nop
    } // End UIntData

    #endregion

    #region Member Methods

    /// <summary>
    /// Gets a deep copy of this object.
    /// </summary>
    /// <returns>A deep copy of this object</returns>
    public override object Clone()
    {
      return new UIntData((UInt32)_value);
    } // End Clone

    /// <summary>
    /// Condense this object by a given value.
    /// </summary>
    /// <param name="value">Change</param>
    /// <param name="increment">
    /// If 'true', the change is an increment
    /// otherwise the value should subtracted.
    /// </param>
    /// <remarks>
    /// When close to the bounds of this object,
    /// this object reflects that bound.
    /// </remarks>
    public override void Condense(
      object value
    , Boolean increment
    )
    {
      // Only a boxed UInt32 delta is applied; other types are ignored.
      if (value is UInt32)
      {
        UInt32 valueDelta = (UInt32)value;
        if (increment)
        {
          // Computed in UInt64 so it cannot wrap, e.g. 4294967290 + 10 becomes 4294967295.
          _value = (UInt32)Math.Min(UInt32.MaxValue, (UInt64)(UInt32)_value + valueDelta);
        }
        else
        {
          // Computed in Int64 and floored at 0, e.g. 5 - 10 becomes 0.
          _value = (UInt32)Math.Max((Int64)UInt32.MinValue, (Int64)(UInt32)_value - valueDelta);
        } // End if
      } // End if
    } // End Condense

    /// <summary>
    /// Read data object value from binary reader.
    /// </summary>
    /// <param name="reader">The binary reader instance</param>
    public override void ReadBinary(BinaryReader reader)
    {
      _value = reader.ReadUInt32();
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
      // Read as signed Int32 and reinterpreted, so -1 becomes 4294967295.
      _value = (UInt32)reader.GetInt32(index);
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
      _value = (reader.IsDBNull(index) ? (UInt32)0 : (UInt32)reader.GetInt32(index));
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
      // Null or empty text gives 0; negative or invalid text throws from Parse.
      _value = !String.IsNullOrEmpty(text) ? UInt32.Parse(text, CultureInfo.InvariantCulture) : (UInt32)0;
    } // End ReadText

    /// <summary>
    /// Write data object value to binary writer.
    /// </summary>
    /// <param name="writer">Binary writer</param>
    public override void WriteBinary(BinaryWriter writer)
    {
      writer.Write((UInt32)_value);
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
        if (_value.Equals((UInt32)0))
        {
          return null;
        } // End if
        return _value;
      }
    }
    #endregion
  } // End UIntData
}
