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
  /// Provide access to a UInt Nullable.
  /// </summary>
  public class UIntNullableData
    : BaseData
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of UIntNullableData.
    /// </summary>
    public UIntNullableData()
      : this(null)
    {
      // Nop
    } // End UIntNullableData

    /// <summary>
    /// Initializes a new instance of UIntNullableData.
    /// </summary>
    /// <param name="value">Value for object member</param>
    public UIntNullableData(UInt32? value)
      : base(value, typeof(UInt32?))
    {
      // Nop
    } // End UIntNullableData

    #endregion

    #region Member Methods

    /// <summary>
    /// Gets a deep copy of this object.
    /// </summary>
    /// <returns>A deep copy of this object</returns>
    public override object Clone()
    {
      return new UIntNullableData((UInt32?)_value);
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
      // Only a boxed UInt32 delta applies; a null current value is treated as 0.
      if (value is UInt32)
      {
        UInt32 valueDelta = (UInt32)value;
        if (increment)
        {
          // UInt64 sum clamped, e.g. 4294967290 + 10 becomes 4294967295.
          _value = (UInt32)Math.Min(UInt32.MaxValue, (UInt64)((UInt32?)_value ?? 0) + valueDelta);
        }
        else
        {
          // Floored at 0, e.g. 5 - 10 becomes 0.
          _value = (UInt32)Math.Max((Int64)UInt32.MinValue, (Int64)((UInt32?)_value ?? 0) - valueDelta);
        } // End if
      } // End if
    } // End Condense

    /// <summary>
    /// Read data object value from binary reader.
    /// </summary>
    /// <param name="reader">The binary reader instance</param>
    public override void ReadBinary(BinaryReader reader)
    {
      // Must read the layout WriteNullable writes.
      _value = BinaryFileUtility.ReadNullableUInt(reader);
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
      // Throws on a database null; negative Int32 values become large unsigned ones.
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
      // A database null stays null.
      _value
        = (reader.IsDBNull(index) ? (UInt32?)null : (UInt32)reader.GetInt32(index));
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
      // Null or empty text gives null.
      _value = !String.IsNullOrEmpty(text) ? (UInt32?)UInt32.Parse(text, CultureInfo.InvariantCulture) : null;
    } // End ReadText

    /// <summary>
    /// Write data object value to binary writer.
    /// </summary>
    /// <param name="writer">Binary writer</param>
    public override void WriteBinary(BinaryWriter writer)
    {
      BinaryFileUtility.WriteNullable(writer, (UInt32?)_value);
    } // End WriteBinary

    #endregion
  } // End UIntNullableData
}
