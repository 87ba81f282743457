#region Using

using System;

using MivoRia.Common.Core.IO;

#endregion

namespace MivoRia.Common.Data
{
  /// <summary>
  /// Provides a meta data file that uses a text file.
  /// </summary>
  public class TextMetaDataFile
    : MetaDataFile
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of TextMetaDataFile.
    /// </summary>
    public TextMetaDataFile()
    {
      // FileObject is the base's handle to the same text file used for reads and writes.
      _textFile = new TextFile();
      FileObject = _textFile;
    } // End TextMetaDataFile

    /// <summary>
    /// Initializes a new instance of TextMetaDataFile.
    /// </summary>
    /// <param name="name">Name of text file</param>
    public TextMetaDataFile(string name)
    {
      _textFile = new TextFile(name);
      FileObject = _textFile;
    } // End TextMetaDataFile

    #endregion

    #region Member Methods

    /// <summary>
    /// Read record abstraction
    /// </summary>
    /// <param name="record">Record to read</param>
    protected override bool ReadRecord(DataRecord record)
    {
      // The record must implement ITextReader or the cast throws.
      return _textFile.ReadData((ITextReader)record);
    } // End ReadRecord

    /// <summary>
    /// Write record abstraction
    /// </summary>
    /// <param name="record">Record to write</param>
    protected override void WriteRecord(DataRecord record)
    {
      // The record must implement ITextWriter or the cast throws.
      _textFile.WriteData((ITextWriter)record);
    } // End WriteRecord

    #endregion

    #region Member Variables

    /// <summary>
    /// Text file object used to read data.
    /// </summary>
    private TextFile _textFile;

    #endregion

    #region Properties

    /// <summary>
    /// Character used to escape FieldSeparator, if not blank
    /// Must have IsCharSeparatorMember = true
    /// </summary>
    public char FieldEscaper
    {
      get
      {
        return _textFile.FieldEscaper;
      } // End get
      set
      {
        _textFile.FieldEscaper = value;
      } // End set
    } // End FieldEscaper

    /// <summary>
    /// Character string used as field/column separator in CSV format
    /// Must !IsByteSeparatorMemeber
    /// </summary>
    public char FieldSeparator
    {
      get
      {
        return _textFile.FieldSeparator;
      } // End get
      set
      {
        _textFile.FieldSeparator = value;
      } // End set
    } // End FieldSeparator

    /// <summary>
    /// Character string used as record/line separator in CSV format
    /// </summary>
    public String RecordSeparator
    {
      get
      {
        return _textFile.RecordSeparator;
      } // End get
      set
      {
        _textFile.RecordSeparator = value;
      } // End set
    } // End RecordSeparator

    /// <summary>
    /// Provides copy/read-only access to the text file object.
    /// </summary>
    public TextFile TextFileObject
    {
      get
      {
        return _textFile;
      } // End get
    } // End TextFileObject

    #endregion
  } // End TextMetaDataFile
} // End Namespace
