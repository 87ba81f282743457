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
  /// Provide access to a SByte.
  /// </summary>
  public class SByteData
    : BaseData
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of SByteData.
    /// </summary>
    public SByteData()
      : this((SByte)0)
    {
      // Nop
    } // End SByteData

    /// <summary>
    /// Initializes a new instance of SByteData.
    /// </summary>
    /// <param name="value">Initial value of this object</param>
    public SByteData(SByte value)
      : base(value, value.GetType())
    {
      // Nop
    } // End SByteData

    #endregion

    #region Member Methods

    /// <summary>
    /// Gets a deep copy of this object.
    /// </summary>
    /// <returns>A deep copy of this object</returns>
    public override object Clone()
    {
      return new SByteData((SByte)_value);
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
      // A delta of any other boxed type, such as Int32, is silently ignored.
      if (value is SByte)
      {
        SByte valueDelta = (SByte)value;
        if (increment)
        {
          // The sum is computed as Int32, so it is clamped before narrowing. Example: 100 + 50 =
          // 150 becomes 127.
          _value = (SByte)Math.Max(SByte.MinValue, Math.Min(SByte.MaxValue, (SByte)_value + valueDelta));
        }
        else
        {
          // Example: -100 - 50 = -150 becomes -128; a negative delta on subtract can still raise
          // the value.
          _value = (SByte)Math.Min(SByte.MaxValue, Math.Max(SByte.MinValue, (SByte)_value - valueDelta));
        } // End if
      } // End if
    } // End Condense

    /// <summary>
    /// Read data object value from binary reader.
    /// </summary>
    /// <param name="reader">The binary reader instance</param>
    public override void ReadBinary(BinaryReader reader)
    {
      _value = reader.ReadSByte();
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
      // The column is read as a Byte and reinterpreted, so stored 200 becomes -56.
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
      // A database null is stored as 0, the same as a real zero.
      _value = (reader.IsDBNull(index) ? (SByte)0 : (SByte)reader.GetByte(index));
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
      // Null or empty text gives 0; invalid or out-of-range text throws from Parse.
      _value = !String.IsNullOrEmpty(text) ? SByte.Parse(text, CultureInfo.InvariantCulture) : (SByte)0;
    } // End ReadText

    /// <summary>
    /// Write data object value to binary writer.
    /// </summary>
    /// <param name="writer">Binary writer</param>
    public override void WriteBinary(BinaryWriter writer)
    {
      writer.Write((SByte)_value);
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
        // Zero and a missing value are indistinguishable here, both report null.
        if (_value.Equals((SByte)0))
        {
          return null;
        } // End if
        return _value;
      }
    }
    #endregion
  } // End SByteData
}
