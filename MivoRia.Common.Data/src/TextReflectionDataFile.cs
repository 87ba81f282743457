#region Using

using MivoRia.Common.Core.IO;
using System;

#endregion

namespace MivoRia.Common.Data
{
  /// <summary>
  /// Provides a file format for Text
  /// </summary>
  public class TextReflectionDataFile
    : ReflectionDataFile
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of TextReflectionDataFile.
    /// </summary>
    public TextReflectionDataFile()
    {
      _textFile = new TextFile();
      // Line-based reading is turned off so records are split by RecordSeparator instead of line
      // ends.
      _textFile.UseReadLine = false;
      FileObject = _textFile;
    } // End TextReflectionDataFile

    /// <summary>
    /// Initializes a new instance of TextReflectionDataFile.
    /// </summary>
    /// <param name="name">Name of text file</param>
    public TextReflectionDataFile(string name)
    {
      _textFile = new TextFile(name);
      _textFile.UseReadLine = false;
      FileObject = _textFile;
    } // End TextReflectionDataFile

    #endregion

    #region Member Methods

    /// <summary>
    /// Open file for read access
    /// </summary>
    public override void OpenRead()
    {
      // Base open must run first because it creates Data, which is checked next.
      base.OpenRead();
      _textData = Data as ITextReaderWriter;
      // Fails early at open rather than on the first read if the data type cannot read text.
      if (null == _textData)
      {
        throw new ReflectionDataFileException(
          "The reflection-data object must have an 'ITextReaderWriter' interface."
        ); // End exception
      }
    } // End OpenRead

    /// <summary>
    /// Read data file and prepare for next record.
    /// </summary>
    public override Boolean ReadRecord()
    {
      // Returns false when no further record can be read.
      return _textFile.ReadData((ITextReader)_textData);
    } // End ReadRecord

    /// <summary>
    /// Write data file and increment record index.
    /// </summary>
    public override void WriteRecord(object record)
    {
      ((ITextWriter)(ITextReaderWriter)record).Write(_textFile);
    } // End WriteRecord

    #endregion

    #region Member Variables

    /// <summary>
    /// Text data object
    /// </summary>
    private ITextReaderWriter _textData;

    /// <summary>
    /// Text file object used to read data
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
  } // End TextReflectionDataFile
}
