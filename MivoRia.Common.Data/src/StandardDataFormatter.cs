#region Using

using System;

#endregion

namespace MivoRia.Common.Data
{
  /// <summary>
  /// Provides a default data formatter.
  /// </summary>
  public class StandardDataFormatter
    : BaseDataFormatter
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of StandardDataFormatter.
    /// </summary>
    /// <param name="dataReader">
    /// Data reader with data and parameters
    /// </param>
    public StandardDataFormatter(BaseDataReader dataReader)
      : base(dataReader)
    {
      // Nop
    }

    #endregion

    #region Member Methods

    /// <summary>
    /// Write end of file object, if any.
    /// Done AFTER all records have been written.
    /// </summary>
    public override void WriteEnd()
    {
      // A trailing line break is written only when at least one record was output.
      if (0 < DataReader.RecordCount)
      {
        _textWriter.WriteLine();
      } // End if
    }

    /// <summary>
    /// Write an individual data object.
    /// </summary>
    /// <param name="dataFormatterParameters">
    /// Data formatter parameters
    /// </param>
    /// <param name="data">
    /// Object to format and write with text writer
    /// </param>
    /// <param name="level">Indicates presentation level</param>
    /// <param name="recordIndex">
    /// Record index, starting at '1', as used for user visiable purposes.
    /// </param>
    /// <param name="isOnlyRecord">
    /// If 'true' this is the only record in the collection
    /// </param>
    /// <param name="isFirstRecord">
    /// If 'true' this is the first record of a collection.
    /// This is used to omit the pre-separator after record '1'
    /// (by design).
    /// </param>
    public override void WriteOutput(
      BaseDataFormatterParameters dataFormatterParameters
    , Object data
    , Int32 level
    , Int64 recordIndex
    , Boolean isOnlyRecord
    , Boolean isFirstRecord
    )
    {
      int iCountProperties = dataFormatterParameters.CountProperties;
      int iIndex = 0;
      int iMaxPropertyNameLength = dataFormatterParameters.MaxPropertyNameLength;
      String nameProperty;
      Object objectProperty;
      String postPadding = String.Empty;
      String prePadding = GetPrePadding(level);
      Object propertyValue;

      // Nested objects and every record after the first start on a new line; the first top-level
      // record does not.
      if ((0 < level) || !isFirstRecord)
      {
        _textWriter.WriteLine();
      } // End if

      if (0 < level)
      {
        _textWriter.Write(prePadding);
      } // End if
      // A lone record omits its index, e.g. "[" instead of "[3:".
      if (!isOnlyRecord)
      {
        _textWriter.WriteLine("[{0}:", recordIndex);
      }
      else
      {
        _textWriter.WriteLine("[");
      } // End if
      while (iIndex < iCountProperties)
      {
        nameProperty
          = dataFormatterParameters.GetNameByIndex(iIndex);
        // The index is incremented here, so from the second property on it exceeds 1 and a
        // separator line is written.
        objectProperty
          = dataFormatterParameters.GetPropertyByIndex(iIndex++);
        //
        // Add separator when not the first property
        //
        if (1 < iIndex)
        {
          _textWriter.WriteLine();
        } // End if
        //
        // Write pre-padding and member name.
        //
        _textWriter.Write(prePadding + "  ");
        _textWriter.Write(nameProperty);
        // Pads names to the longest name plus one space. Example: width 8 and name "Id" give 7
        // spaces.
        postPadding
          = new String(' ', 1 + iMaxPropertyNameLength - nameProperty.Length);
        //
        // Get value of this property
        //
        propertyValue = GetPropertyValue(objectProperty, data);
        //
        // Write value plus any pre-padding
        //
        WriteValue(propertyValue, level, postPadding);
      } // End while
      // Closes the record on its own line at the same indentation as the record.
      _textWriter.WriteLine();
      _textWriter.Write(prePadding + "]");
    } // End WriteOutput

    /// <summary>
    /// Write something that acts like null for standard data.
    /// </summary>
    /// <param name="indexRecord">Record index, starting at 1</param>
    /// <param name="postPadding">String after value</param>
    protected override void WritePostGenericType(Int32 indexRecord, String postPadding)
    {
      // Only the first record writes "null"; later records write nothing.
      if (1 == indexRecord)
      {
        _textWriter.Write(postPadding);
        _textWriter.Write("null");
      } // End if
    } // End WritePostGenericType
    #endregion
  } // End StandardDataFormatter
} // End Namespace
