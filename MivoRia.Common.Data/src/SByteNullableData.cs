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
  /// Provide access to a SByte Nullable.
  /// </summary>
  public class SByteNullableData
    : BaseData
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of SByteNullableData.
    /// </summary>
    public SByteNullableData()
      : this(null)
    {
      // Nop
    } // End SByteNullableData

    /// <summary>
    /// Initializes a new instance of SByteNullableData.
    /// </summary>
    /// <param name="value">Value for object member</param>
    public SByteNullableData(SByte? value)
      : base(value, typeof(SByte?))
    {
      // Nop
    } // End SByteNullableData

    #endregion

    #region Member Methods

    /// <summary>
    /// Gets a deep copy of this object.
    /// </summary>
    /// <returns>A deep copy of this object</returns>
    public override object Clone()
    {
      return new SByteNullableData((SByte?)_value);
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
      // A boxed SByte delta only; a null current value is treated as 0.
      if (value is SByte)
      {
        SByte valueDelta = (SByte)value;
        if (increment)
        {
          // Int32 sum is clamped, e.g. 120 + 20 = 140 becomes 127.
          _value = (SByte)Math.Max(SByte.MinValue, Math.Min(SByte.MaxValue, ((SByte?)_value ?? 0) + valueDelta));
        }
        else
        {
          _value = (SByte)Math.Min(SByte.MaxValue, Math.Max(SByte.MinValue, ((SByte?)_value ?? 0) - valueDelta));
        } // End if
      } // End if
    } // End Condense

    /// <summary>
    /// Read data object value from binary reader.
    /// </summary>
    /// <param name="reader">The binary reader instance</param>
    public override void ReadBinary(BinaryReader reader)
    {
      // The nullable binary layout is defined by BinaryFileUtility and must match WriteNullable
      // below.
      _value = BinaryFileUtility.ReadNullableSByte(reader);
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
      // Throws on a database null, unlike ReadDBNullable.
      _value = (SByte)reader.GetByte(index);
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
      // A database null is kept as null instead of 0.
      _value
        = (reader.IsDBNull(index) ? (SByte?)null : (SByte)reader.GetByte(index));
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
      // Null or empty text gives null; invalid text throws from Parse.
      _value = !String.IsNullOrEmpty(text) ? (SByte?)SByte.Parse(text, CultureInfo.InvariantCulture) : null;
    } // End ReadText

    /// <summary>
    /// Write data object value to binary writer.
    /// </summary>
    /// <param name="writer">Binary writer</param>
    public override void WriteBinary(BinaryWriter writer)
    {
      BinaryFileUtility.WriteNullable(writer, (SByte?)_value);
    } // End WriteBinary

    #endregion
  } // End SByteNullableData
}
