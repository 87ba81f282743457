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
  /// Provide access to a Short Nullable.
  /// </summary>
  public class ShortNullableData
    : BaseData
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of ShortNullableData.
    /// </summary>
    public ShortNullableData()
      : this(null)
    {
      // Nop
    } // End ShortNullableData

    /// <summary>
    /// Initializes a new instance of ShortNullableData.
    /// </summary>
    /// <param name="value">Value for object member</param>
    public ShortNullableData(Int16? value)
      : base(value, typeof(Int16?))
    {
      // Nop
    } // End ShortNullableData

    #endregion

    #region Member Methods

    /// <summary>
    /// Gets a deep copy of this object.
    /// </summary>
    /// <returns>A deep copy of this object</returns>
    public override object Clone()
    {
      return new ShortNullableData((Int16?)_value);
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
      // Only a boxed Int16 delta is applied; a null current value is treated as 0.
      if (value is Int16)
      {
        Int16 valueDelta = (Int16)value;
        if (increment)
        {
          // Int32 sum clamped, e.g. 32000 + 1000 becomes 32767.
          _value = (Int16)Math.Min(Int16.MaxValue, ((Int16?)_value ?? 0) + valueDelta);
        }
        else
        {
          _value = (Int16)Math.Max(Int16.MinValue, ((Int16?)_value ?? 0) - valueDelta);
        } // End if
      } // End if
    } // End Condense

    /// <summary>
    /// Read data object value from binary reader.
    /// </summary>
    /// <param name="reader">The binary reader instance</param>
    public override void ReadBinary(BinaryReader reader)
    {
      // Must read the same layout WriteNullable writes.
      _value = BinaryFileUtility.ReadNullableShort(reader);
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
      // Throws on a database null.
      _value = reader.GetInt16(index);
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
        = (reader.IsDBNull(index) ? (Int16?)null : (Int16)reader.GetInt16(index));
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
      _value = !String.IsNullOrEmpty(text) ? (Int16?)Int16.Parse(text, CultureInfo.InvariantCulture) : null;
    } // End ReadText

    /// <summary>
    /// Write data object value to binary writer.
    /// </summary>
    /// <param name="writer">Binary writer</param>
    public override void WriteBinary(BinaryWriter writer)
    {
      BinaryFileUtility.WriteNullable(writer, (Int16?)_value);
    } // End WriteBinary

    #endregion
  } // End ShortNullableData
}
