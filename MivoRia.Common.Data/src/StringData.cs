#region Using

using System;
using System.Data.Common;
using System.IO;
using System.Text;

using MivoRia.Common.Core.IO;

#endregion

namespace MivoRia.Common.Data
{
  /// <summary>
  /// Provide access to a String.
  /// </summary>
  public class StringData
    : VariableLengthData
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of StringData.
    /// </summary>
    public StringData()
      : this(255, String.Empty, false)
    {
      // Nop
    } // End StringData

    /// <summary>
    /// Initializes a new instance of StringData.
    /// </summary>
    /// <param name="maxLength">
    /// Maximum length of the internal string.
    /// </param>
    public StringData(int maxLength)
      : this(maxLength, String.Empty, false)
    {
      // Nop
    } // End StringData

    /// <summary>
    /// Initializes a new instance of StringData.
    /// </summary>
    /// <param name="maxLength">
    /// Maximum length of the internal string.
    /// </param>
    /// <param name="isFixedLength">
    /// If 'false', serialize with length bytes.
    /// If 'true', serialize as fixed length (i.e. ignoring length bytes).
    /// </param>
    public StringData(
      int maxLength
    , Boolean isFixedLength
    )
      : this(maxLength, String.Empty, isFixedLength)
    {
      // Nop
    } // End StringData

    /// <summary>
    /// Initializes a new instance of StringData.
    /// </summary>
    /// <param name="maxLength">
    /// Maximum length of the internal string.
    /// </param>
    /// <param name="value">Initial value of object</param>
    /// <param name="isFixedLength">
    /// If 'false', serialize with length bytes.
    /// If 'true', serialize as fixed length (i.e. ignoring length bytes).
    /// </param>
    public StringData(
      int maxLength
    , String value
    , Boolean isFixedLength
    )
      : base(maxLength, value, typeof(String))
    {
      // Set after the base constructor, so the base sees the default false during construction.
      _isFixedLength = isFixedLength;
    } // End StringData

    #endregion

    #region Member Methods

    /// <summary>
    /// Gets a deep copy of this object.
    /// </summary>
    /// <returns>A deep copy of this object</returns>
    public override object Clone()
    {
      // Strings are immutable, so sharing the reference still gives an independent copy.
      return new StringData(_maxLength, (String)_value, _isFixedLength);
    } // End Clone

    /// <summary>
    /// Read data object value from binary reader.
    /// </summary>
    /// <param name="reader">The binary reader instance</param>
    public override void ReadBinary(BinaryReader reader)
    {
      string valueRead = null;

      // The length-prefix width must match the one used by WriteBinary or the stream goes out of
      // step.
      if (!_isFixedLength)
      {
        switch (_varLenBytes)
        {
        case VariableLengthBytes.One:
          BinaryFileUtility.ReadVarString1(reader, ref valueRead);
          break;
        case VariableLengthBytes.Two:
          BinaryFileUtility.ReadVarString2(reader, ref valueRead);
          break;
        default: // VariableLengthBytes.Four
          BinaryFileUtility.ReadVarString4(reader, ref valueRead);
          break;
        } // End switch
      }
      else
      {
        // Reads exactly _maxLength bytes; padding spaces are kept in the value.
        valueRead = Encoding.UTF8.GetString(reader.ReadBytes(_maxLength));
      } // End if
      _value = valueRead;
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
      _value = reader.GetString(index);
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
      // A database null is stored as an empty string.
      _value = (reader.IsDBNull(index) ? String.Empty : (String)reader.GetString(index));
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
      _value = text ?? String.Empty;
    } // End ReadText

    /// <summary>
    /// Write data object value to binary writer.
    /// </summary>
    /// <param name="writer">Binary writer</param>
    public override void WriteBinary(BinaryWriter writer)
    {
      // A null value throws in the fixed-length branch at the Length check.
      string stringValue = (String)_value;
      if (!_isFixedLength)
      {
        switch (_varLenBytes)
        {
        case VariableLengthBytes.One:
          BinaryFileUtility.WriteVarString1(writer, stringValue);
          break;
        case VariableLengthBytes.Two:
          BinaryFileUtility.WriteVarString2(writer, stringValue);
          break;
        default: // VariableLengthBytes.Four
          BinaryFileUtility.WriteVarString4(writer, stringValue);
          break;
        } // End switch
      }
      else
      {
        // Truncate and formatting of fixed length
        byte[] bytes = Encoding.UTF8.GetBytes(stringValue);
        int count = Math.Min(bytes.Length, _maxLength);
        while ((count > 0) && (count < bytes.Length) && ((bytes[count] & 0xC0) == 0x80))
        {
          count--;
        } // End while

        // Write fixed length
        writer.Write(bytes, 0, count);
        // Pads with spaces up to _maxLength bytes, e.g. "ab" with length 5 writes "ab   ".
        if (count < _maxLength)
        {
          writer.Write(
            Encoding.UTF8.GetBytes(
              new String(' ', (_maxLength - count))
            )
          );
        } // End if
      } // End if
    } // End WriteBinary

    #endregion

    #region Properties

    /// <summary>
    /// This property is not a dependency property in the design by
    /// intent; i.e. _isFixedLength member is in the class that uses this
    /// object and may be copied into this object only once immediately
    /// after it is constructed.  Therefore the class that owns this
    /// object is not dependent upon this property which makes the
    /// object cleanly designed.  Meta-data class does use this property
    /// in a read-only fashion.
    /// </summary>
    public Boolean IsFixedLength
    {
      get
      {
        return _isFixedLength;
      } // End get
      set
      {
        _isFixedLength = value;
      } // End set
    } // End IsFixedLength

    /// <summary>
    /// Gets internal value, or null if not nullable
    /// when the value's content is null or string.Empty.
    /// </summary>
    public override object ValueNullable
    {
      get
      {
        // Null and empty string both report null.
        if ((null == _value) || _value.Equals(String.Empty))
        {
          return null;
        } // End if
        return _value;
      }
    }

    #endregion

    #region Member Variables

    /// <summary>
    /// If 'true' serialize as fixed length
    /// </summary>
    private Boolean _isFixedLength;

    #endregion
  } // End StringData
}
