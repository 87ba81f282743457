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
  /// Provide access to a Short.
  /// </summary>
  public class ShortData
    : BaseData
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of ShortData.
    /// </summary>
    public ShortData()
      : this((Int16)0)
    {
      // Nop
    } // End ShortData

    /// <summary>
    /// Initializes a new instance of ShortData.
    /// </summary>
    /// <param name="value">Initial value of this object</param>
    public ShortData(Int16 value)
      : base(value, value.GetType())
    {
      // Nop
    } // End ShortData

    #endregion

    #region Member Methods

    /// <summary>
    /// Gets a deep copy of this object.
    /// </summary>
    /// <returns>A deep copy of this object</returns>
    public override object Clone()
    {
      return new ShortData((Int16)_value);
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
      // Only a boxed Int16 delta is applied; other types are ignored.
      if (value is Int16)
      {
        Int16 valueDelta = (Int16)value;
        if (increment)
        {
          // The sum is computed as Int32, e.g. 30000 + 10000 = 40000 becomes 32767.
          _value = (Int16)Math.Min(Int16.MaxValue, (Int16)_value + valueDelta);
        }
        else
        {
          // Example: -30000 - 10000 = -40000 becomes -32768.
          _value = (Int16)Math.Max(Int16.MinValue, (Int16)_value - valueDelta);
        } // End if
      } // End if
    } // End Condense

    /// <summary>
    /// Read data object value from binary reader.
    /// </summary>
    /// <param name="reader">The binary reader instance</param>
    public override void ReadBinary(BinaryReader reader)
    {
      _value = reader.ReadInt16();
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
      // A database null is stored as 0.
      _value = (reader.IsDBNull(index) ? (Int16)0 : (Int16)reader.GetInt16(index));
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
      _value = !String.IsNullOrEmpty(text) ? Int16.Parse(text, CultureInfo.InvariantCulture) : (Int16)0;
    } // End ReadText

    /// <summary>
    /// Write data object value to binary writer.
    /// </summary>
    /// <param name="writer">Binary writer</param>
    public override void WriteBinary(BinaryWriter writer)
    {
      writer.Write((Int16)_value);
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
        if (_value.Equals((Int16)0))
        {
          return null;
        } // End if
        return _value;
      }
    }
    #endregion
  } // End ShortData
}
