/*
 * Reads and writes delimited text records over the stream that BaseFile opens, optionally through
 * GZip compression. Static Serialize and Deserialize helpers build a TextFile, open it and loop
 * over ITextWriter or ITextReader objects, which call back into WriteNextField and the
 * ReadNextField family to move one field at a time. Reading runs in one of two modes chosen by
 * UseReadLine: whole lines are cut into _readLineData and split on the field separator, or
 * characters are taken straight from a shared char buffer refilled by CheckTextBuffer. End of data
 * at the first field of a record raises EndOfStreamException, which callers treat as the normal
 * end.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// Separators, escaper, buffer size and read mode may only change while the file is closed;
    /// each setter throws TextFileException once IsOpen is true, because the reader, writer and
    /// buffer are built from them when the file opens.
    /// </summary>
    public class TextFile : BaseFile
    {
        public const char DefaultFieldSeparator = ',';
        public const char DefaultFieldEscaper = '"';
        /// <summary>
        /// Serialize overloads without separator arguments write with this value, while the
        /// constructors and the Deserialize overloads without separator arguments read with
        /// DefaultRecordSeparator; in read-line mode each field is trimmed, so a trailing '\r'
        /// drops off the last field.
        /// </summary>
        public const string DefaultRecordSeparatorWindows = "\r\n";
        public const string DefaultRecordSeparator = "\n";

        /// <summary>
        /// Only DefaultInt is read in this class, as the starting value of _textBufferSize; the
        /// TextBufferSize setter does not consult these limits.
        /// </summary>
        internal static readonly ConfigParameterIntegerLimits TextBufferSizeLimits = new ConfigParameterIntegerLimits(
            65535,  // 64k
            1024,   // 1k minimum
            4096 * 1024  // 4Mb maximum
            );

        #region Constructor
        /// <summary>
        /// Every constructor chains to the seven-argument one, filling omitted arguments with no
        /// data or header object, '\n' records, ',' fields and '"' as escaper.
        /// </summary>
        public TextFile() : this(null, false, null, null, DefaultRecordSeparator, DefaultFieldSeparator, DefaultFieldEscaper) {}
        public TextFile(string name) : this(name, false, null, null, DefaultRecordSeparator, DefaultFieldSeparator, DefaultFieldEscaper) {}

        public TextFile(string name, bool isCompressed) : this(name, isCompressed, null, null, DefaultRecordSeparator, DefaultFieldSeparator, DefaultFieldEscaper) { }

        public TextFile(string name, bool isCompressed, ITextReaderWriter data) : this(name, isCompressed, data, null, DefaultRecordSeparator, DefaultFieldSeparator, DefaultFieldEscaper) {}

        public TextFile(string name, bool isCompressed, ITextReaderWriter data, ITextReaderWriter header) : this(name, isCompressed, data, header, DefaultRecordSeparator, DefaultFieldSeparator, DefaultFieldEscaper) {}

        public TextFile(string name, bool isCompressed, ITextReaderWriter data, string recordSeparator, char fieldSeparator, char fieldEscaper) : this (name, isCompressed, data, null, recordSeparator, fieldSeparator, fieldEscaper) {}

        /// <summary>
        /// Assigning through the properties rather than the fields fills the cached separator and
        /// escaper strings that the readers and WriteNextField rely on.
        /// </summary>
        public TextFile(string name, bool isCompressed, ITextReaderWriter data, ITextReaderWriter header, string recordSeparator, char fieldSeparator, char fieldEscaper) : base(name, isCompressed, data, header)
        {
            RecordSeparator = recordSeparator;
            FieldEscaper = fieldEscaper;
            FieldSeparator = fieldSeparator;
        }

        /// <summary>
        /// Writes with '\r\n' records, ',' fields, '"' as escaper and BackupPreviousFileWhenWriting
        /// set.
        /// </summary>
        public static void Serialize<T>(string fileOutput, IEnumerable<T> collection, bool isCompressed, ILogger log)
            where T : class, ITextWriter
        {
            Serialize<T>(fileOutput, collection, isCompressed, true, DefaultRecordSeparatorWindows, DefaultFieldSeparator, DefaultFieldEscaper, log);
        }

        public static void Serialize<T>(string fileOutput, IEnumerable<T> collection, bool isCompressed, bool backupPreviousFile, ILogger log)
            where T : class, ITextWriter
        {
            Serialize<T>(fileOutput, collection, isCompressed, backupPreviousFile, DefaultRecordSeparatorWindows, DefaultFieldSeparator, DefaultFieldEscaper, log);
        }

        public static void Serialize<T>(string fileOutput, IEnumerable<T> collection, bool isCompressed, string recordSeparator, char fieldSeparator, char fieldEscaper, ILogger log)
            where T : class, ITextWriter
        {
            Serialize<T>(fileOutput, collection, isCompressed, true, recordSeparator, fieldSeparator, fieldEscaper, log);
        }

        /// <summary>
        /// Opens fileOutput for writing and hands each item to WriteData, which calls the item's
        /// Write and then bumps the record counter, before closing the file.
        /// </summary>
        public static void Serialize<T>(string fileOutput, IEnumerable<T> collection, bool isCompressed, bool backupPreviousFile, string recordSeparator, char fieldSeparator, char fieldEscaper, ILogger log)
            where T : class, ITextWriter
        {
            // For an uncompressed target that already exists, its length is taken before OpenWrite
            // and passed to SetLength after opening; CloseWrite later cuts the file back to the
            // written position when that is smaller than SetWriterLengthValue. Compressed targets
            // skip both steps.
            long fileLength = 0;
            if (false == isCompressed)
            {
                FileInfo fi = new FileInfo(fileOutput);
                if (fi.Exists)
                {
                    fileLength = fi.Length;
                }
            }
            TextFile f = new TextFile(fileOutput, isCompressed, null, recordSeparator, fieldSeparator, fieldEscaper);
            f.BackupPreviousFileWhenWriting = backupPreviousFile;
            f.Log = log;
            f.OpenWrite();
            if( 0 < fileLength ) { f.SetLength(fileLength); }
            foreach (T t in collection)
            {
                f.WriteData(t);
            }
            f.Close();
        }
        /// <summary>
        /// Same open, size and close steps as the generic overload, but the single dataCollection
        /// writes all records itself through Write(f), so WriteData and its counter are not
        /// involved.
        /// </summary>
        public static void Serialize(string fileOutput, ITextWriter dataCollection, bool isCompressed, bool backupPreviousFile, string recordSeparator, char fieldSeparator, char fieldEscaper, ILogger log)
        {
            long fileLength = 0;
            if (false == isCompressed)
            {
                FileInfo fi = new FileInfo(fileOutput);
                if (fi.Exists)
                {
                    fileLength = fi.Length;
                }
            }
            TextFile f = new TextFile(fileOutput, isCompressed, null, recordSeparator, fieldSeparator, fieldEscaper);
            f.BackupPreviousFileWhenWriting = backupPreviousFile;
            f.Log = log;
            f.OpenWrite();
            if (0 < fileLength) { f.SetLength(fileLength); }
            dataCollection.Write(f);
            f.Close();
        }

        /// <summary>
        /// Reads with '\n' records, ',' fields and '"' as escaper;
        /// sleepMSecWhenAnotherProcessControlsFile goes to BaseFile.OpenReadResilient unchanged.
        /// </summary>
        public static void Deserialize<T>(string fileInput, IList<T> list, bool isCompressed, ILogger log, int sleepMSecWhenAnotherProcessControlsFile = 0)
            where T : class, ITextReader, new()
        {
            Deserialize<T>(fileInput, list, isCompressed, DefaultRecordSeparator, DefaultFieldSeparator, DefaultFieldEscaper, log, sleepMSecWhenAnotherProcessControlsFile);
        }

        /// <summary>
        /// Appends one new T per record to list until the reader reaches end of data.
        /// </summary>
        public static void Deserialize<T>(string fileInput, IList<T> list, bool isCompressed, string recordSeparator, char fieldSeparator, char fieldEscaper, ILogger log, int sleepMSecWhenAnotherProcessControlsFile = 0)
            where T : class, ITextReader, new()
        {
            TextFile f = new TextFile(fileInput, isCompressed, null, recordSeparator, fieldSeparator, fieldEscaper);
            f.Log = log;
            BaseFile.OpenReadResilient(f, sleepMSecWhenAnotherProcessControlsFile);
            try
            {
                // The loop has no exit of its own and ends only when T.Read throws. An
                // EndOfStreamException, raised by CheckTextBuffer when data runs out at a record's
                // first field, is the normal end and is swallowed; any other exception is rethrown
                // after the finally block closes the file. A T whose Read throws is never added.
                do
                {
                    T t = new T();
                    t.Read(f);
                    list.Add(t);
                }
                while (true);
            }
            catch (Exception e)
            {
                if (!(e is EndOfStreamException)) { throw; }
            }
            finally
            {
                // list.Count includes any items the list held before the call, so CountRecords can
                // exceed the number of records read.
                f.CountRecords = list.Count;
                f.Close();
            }
        }

        public static void Deserialize<T>(string fileInput, IDictionary<T,T> dictionary, bool isCompressed, ILogger log, int sleepMSecWhenAnotherProcessControlsFile = 0)
            where T : class, ITextReader, IEquatable<T>, new()
        {
            Deserialize<T>(fileInput, dictionary, isCompressed, DefaultRecordSeparator, DefaultFieldSeparator, DefaultFieldEscaper, log, sleepMSecWhenAnotherProcessControlsFile);
        }

        // Will throw an ArgumentException if there is a duplicate key when loading the files... no way to error check this (high performance)...
        public static void Deserialize<T>(string fileInput, IDictionary<T, T> dictionary, bool isCompressed, string recordSeparator, char fieldSeparator, char fieldEscaper, ILogger log, int sleepMSecWhenAnotherProcessControlsFile = 0)
            where T : class, ITextReader, IEquatable<T>, new()
        {
            // Each record becomes both key and value, so lookups rely on T's equality; the loop
            // ends as in the list overload, and any rethrown exception leaves only after finally
            // has set CountRecords and closed the file.
            TextFile f = new TextFile(fileInput, isCompressed, null, recordSeparator, fieldSeparator, fieldEscaper);
            f.Log = log;
            BaseFile.OpenReadResilient(f, sleepMSecWhenAnotherProcessControlsFile);
            try
            {
                do
                {
                    T t = new T();
                    t.Read(f);
                    dictionary.Add(t, t);
                }
                while (true);
            }
            catch (Exception e)
            {
                if (!(e is EndOfStreamException)) { throw; }
            }
            finally
            {
                f.CountRecords = dictionary.Count;
                f.Close();
            }
        }

        /// <summary>
        /// The single dataCollection drives all reading via Read(f); no EndOfStreamException is
        /// caught here, so it must stop at end of data itself or let the exception reach the
        /// caller.
        /// </summary>
        public static void Deserialize(string fileInput, ITextReader dataCollection, bool isCompressed, bool backupPreviousFile, string recordSeparator, char fieldSeparator, char fieldEscaper, ILogger log, int sleepMSecWhenAnotherProcessControlsFile = 0)
        {
            TextFile f = new TextFile(fileInput, isCompressed, null, recordSeparator, fieldSeparator, fieldEscaper);
            f.BackupPreviousFileWhenWriting = backupPreviousFile;
            f.Log = log;
            BaseFile.OpenReadResilient(f, sleepMSecWhenAnotherProcessControlsFile);
            dataCollection.Read(f);
            f.Close();
        }
        #endregion

        #region Field
        /// <summary>
        /// Selects the read path: true splits whole lines held in _readLineData, false scans
        /// _textBuffer character by character.
        /// </summary>
        private bool _useReadLine = true;
        private char _fieldEscaper;
        private char _fieldSeparator;

        /// <summary>
        /// Filled by CheckTextBuffer; _textBufferChars holds how many chars the last Read returned
        /// and _textBufferCharsIndex the next one to consume. It is allocated at open with
        /// _textBufferSize and dropped in CloseRead.
        /// </summary>
        private char[] _textBuffer;
        /// <summary>
        /// Position within _readLineData of the next unread field; used only in read-line mode.
        /// </summary>
        private int _readLineIndex;
        private int _readLineLen;
        private int _textBufferChars;
        private int _textBufferCharsIndex;
        private int _textBufferSize = (int)TextBufferSizeLimits.DefaultInt;

        private ITextReaderWriter _textData;
        private ITextReaderWriter _textHeader;
        private StreamReader _streamReader;
        private StreamWriter _streamWriter;

        /// <summary>
        /// Cached one-char escaper and its doubled form, used to apply and undo escaper doubling in
        /// quoted fields.
        /// </summary>
        private string _fieldEscaperString;
        private string _fieldEscaperStringEscaped;
        private string _fieldSeparatorString;
        private string _readLineData;
        private string _recordSeparator = DefaultRecordSeparator;
        /// <summary>
        /// Scratch builder shared by ReadNextRecord, ReadNextLine and the buffer-based field
        /// readers; each clears it before use, so its content is valid only until the next read
        /// call.
        /// </summary>
        private StringBuilder _text = new StringBuilder();
        #endregion

        #region Properties
        public char FieldEscaper
        {
            get { return _fieldEscaper; }
            set
            {
                if (false == IsOpen)
                {
                    _fieldEscaper = value;
                    // Both cached strings must follow any escaper change, since WriteNextField and
                    // IsDoneWithField pass them to Replace.
                    _fieldEscaperString = new string(_fieldEscaper, 1);
                    _fieldEscaperStringEscaped = new string(_fieldEscaper, 2);
                }
                else
                {
                    throw (new TextFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "TextFile.FieldEscaper")));
                }
            }
        }

        public char FieldSeparator
        {
            get { return _fieldSeparator; }
            set
            {
                if (false == IsOpen)
                {
                    _fieldSeparator = value;
                    _fieldSeparatorString = new string(_fieldSeparator, 1);
                }
                else
                {
                    throw (new TextFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "TextFile.FieldSeparator")));
                }
            }
        }

        /// <summary>
        /// Text of the current line without its record separator, as last read by ReadNextLine.
        /// </summary>
        public string ReadLineData
        {
            get { return _readLineData; }
        }

        public int ReadLineLength
        {
            get { return _readLineLen; }
        }

        public string RecordSeparator
        {
            get { return _recordSeparator; }
            set
            {
                if (false == IsOpen)
                {
                    // Readers index _recordSeparator from its first character, so an empty value
                    // could not be matched; the value is stored through ConfigParameter.SetMember
                    // with the options shown.
                    ConfigParameter.SetMember(ref _recordSeparator, value, 8,
                        "TextFile.RecordSeparator",
                        ConfigParameter.SetMemberOptions.Log | ConfigParameter.SetMemberOptions.PreventNullOrEmptyString | ConfigParameter.SetMemberOptions.NoTrim
                        | ConfigParameter.SetMemberOptions.ThrowExceptionOnNullOrEmptyOnly);
                }
                else
                {
                    throw (new TextFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "TextFile.RecordSeparator")));
                }
            }
        }

        /// <summary>
        /// Used only when CreateReader allocates _textBuffer, which happens at open.
        /// </summary>
        public int TextBufferSize
        {
            get { return _textBufferSize; }
            set
            {
                if (false == IsOpen)
                {
                    _textBufferSize = value;
                }
                else
                {
                    throw (new TextFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "TextFile.TextBufferSize")));
                }
            }
        }

        public StreamReader Reader
        {
            get { return _streamReader; }
        }

        public StreamWriter Writer
        {
            get { return _streamWriter; }
        }

        public bool UseReadLine
        {
            get { return _useReadLine; }
            set
            {
                if (false == IsOpen)
                {
                    _useReadLine = value;
                }
                else
                {
                    throw (new TextFileException(string.Format(CultureInfo.InvariantCulture, FormatInvalidPropertyModification, "TextFile.UseReadLine")));
                }
            }
        }

        /// <summary>
        /// Accepts null or an ITextReaderWriter, anything else throws; ReadData() and WriteData()
        /// without arguments call this object, so it must be set before them.
        /// </summary>
        public override object Data
        {
            get { return _textData; }
            set
            {
                if (null != value)
                {
                    ITextReaderWriter t = value as ITextReaderWriter;
                    if (null != t)
                    {
                        _textData = t;
                    }
                    else
                    {
                        throw (new TextFileException("The 'TextFile.Data' property must be set to a 'ITextReaderWriter' object."));
                    }
                }
                else
                {
                    _textData = null;
                }
            }
        }

        /// <summary>
        /// ReadHeader and WriteHeader call this object only when it is not null, so a file without
        /// header reads and writes nothing extra.
        /// </summary>
        public override object Header
        {
            get { return _textHeader; }
            set
            {
                if (null != value)
                {
                    ITextReaderWriter t = value as ITextReaderWriter;
                    if (null != t)
                    {
                        _textHeader = t;
                    }
                    else
                    {
                        throw (new TextFileException("The 'TextFile.Header' property must be set to a 'ITextReaderWriter' object."));
                    }
                }
                else
                {
                    _textHeader = null;
                }
            }
        }
        #endregion

        #region Public Methods
        public static string EscapeString(string data, char separator, char escaper)
        {
            return StringUtility.Escape(data, separator, escaper);
        }

        public static string UnescapeString(string data, char escaper)
        {
            return StringUtility.Unescape(data, escaper);
        }

        /// <summary>
        /// Returns false and sets IsEOF when the data object's Read ends with EndOfStreamException;
        /// the record counter moves only after a complete read, and any other exception propagates.
        /// </summary>
        public override bool ReadData()
        {
            bool dataFound = true;
            try
            {
                _textData.Read(this);
                IncrementCounter();
            }
            catch (EndOfStreamException)
            {
                IsEOF = true;
                dataFound = false;
            }
            return (dataFound);
        }

        /// <summary>
        /// Same as ReadData() but for a caller-supplied reader instead of Data.
        /// </summary>
        public virtual bool ReadData(ITextReader data)
        {
            bool dataFound = true;
            try
            {
                data.Read(this);
                IncrementCounter();
            }
            catch (EndOfStreamException)
            {
                IsEOF = true;
                dataFound = false;
            }
            return (dataFound);
        }

        public override void WriteData()
        {
            _textData.Write(this);
            IncrementCounter();
        }

        public virtual void WriteData(ITextWriter data)
        {
            data.Write(this);
            IncrementCounter();
        }

        /// <summary>
        /// Setting _textBufferChars to 0 makes the next CheckTextBuffer see an empty buffer and
        /// refill from the new position, and DiscardBufferedData drops chars the StreamReader had
        /// read ahead; without both, text from the old position would come back. Read-line state in
        /// _readLineData is left as is.
        /// </summary>
        public override long Seek(long filePosition, SeekOrigin seekOrigin)
        {
            _textBufferChars = 0;
            if (IsReading)
            {
                _streamReader.DiscardBufferedData();
            }
            return (base.Seek(filePosition, seekOrigin));
        }

        /// <summary>
        /// Flushing is skipped when the writer stream cannot seek, as with GZipStream output.
        /// </summary>
        public override void Flush()
        {
            if ((null != _streamWriter) && WriterStream.CanSeek)
            {
                _streamWriter.Flush();
            }
        }

        public string ReadNextField(int indexField, int maxFields)
        {
            return (ReadNextField(indexField, maxFields, true));
        }

        /// <summary>
        /// maxFields matters only on the buffer-based path, where it picks the terminator and
        /// end-of-data handling; in read-line mode an indexField of 0 starts a new line, so callers
        /// number fields from 0 within each record.
        /// </summary>
        public string ReadNextField(int indexField, int maxFields, bool doEscapeCheck)
        {
            if (!_useReadLine)
            {
                return (ReadNextFieldWithoutUsingReadLine(indexField, maxFields, doEscapeCheck));
            }
            else
            {
                return (ReadNextFieldUsingReadLine(indexField, doEscapeCheck));
            }
        }

        public string ReadNextField(out bool isEndOfRecord)
        {
            return (ReadNextField(out isEndOfRecord, true));
        }

        /// <summary>
        /// For readers that do not know the field count: isEndOfRecord comes back true with the
        /// last field of a record.
        /// </summary>
        public string ReadNextField(out bool isEndOfRecord, bool doEscapeCheck)
        {
            if (!_useReadLine)
            {
                return (ReadNextFieldWithoutUsingReadLine(out isEndOfRecord, doEscapeCheck));
            }
            else
            {
                return (ReadNextFieldUsingReadLine(out isEndOfRecord, doEscapeCheck));
            }
        }

        /// <summary>
        /// Parses one field as JSON, letting the value span field separators; maxFields is ignored
        /// in read-line mode.
        /// </summary>
        public JsonObject ReadNextFieldJsonObject(int indexField, int maxFields)
        {
            if (!_useReadLine)
            {
                return (ReadNextFieldJsonObjectWithoutUsingReadLine(indexField, maxFields));
            }
            else
            {
                return (ReadNextFieldJsonObjectUsingReadLine(indexField));
            }
        }

        /// <summary>
        /// Returns the raw text up to the next record separator, which is consumed but not
        /// returned; a partly matched separator that breaks off is written back into the text.
        /// CheckTextBuffer is called as for the last of two fields, so end of data never throws
        /// here: it sets IsEOF and returns what was gathered, or an empty string. With "\r\n" and
        /// buffered "ab\r\ncd", the call returns "ab" and leaves the buffer at 'c'.
        /// </summary>
        public string ReadNextRecord()
        {
            char c = '\0';
            int recordMatchingChars = 0;
            int recordSeparatorLength = _recordSeparator.Length;
            _text.Length = 0;
            while (CheckTextBuffer(1, 2))
            {
                c = _textBuffer[_textBufferCharsIndex++];
                if (!c.Equals(_recordSeparator[recordMatchingChars]))
                {
                    if (0 < recordMatchingChars)
                    {
                        _text.Append(_recordSeparator, 0, recordMatchingChars);
                        recordMatchingChars = 0;
                    }
                    _text.Append(c);
                }
                else if (++recordMatchingChars >= recordSeparatorLength)
                {
                    break;
                }
            }
            return (_text.ToString());
        }

        public void WriteNextField(string data)
        {
            WriteNextField(data, false, false);
        }

        public void WriteNextField(string data, bool useRecordSeparator)
        {
            WriteNextField(data, useRecordSeparator, false);
        }

        /// <summary>
        /// Quoting happens only when checkForEscape is set and data contains the field separator;
        /// the value is then wrapped in the escaper and any escaper inside is doubled, so with ','
        /// and '"' the text a,"b" is written as "a,""b""". Each field is followed by the field
        /// separator, or by the record separator when useRecordSeparator marks the last field.
        /// </summary>
        public void WriteNextField(string data, bool useRecordSeparator, bool checkForEscape)
        {
            if ((!checkForEscape) || (-1 == data.IndexOf(_fieldSeparator)))
            {
                _streamWriter.Write(data);
            }
            else
            {
                // If we have a lot of data... this might hurt performance... very sensitive code!!!
                if (-1 == data.IndexOf(_fieldEscaper))
                {
                    _streamWriter.Write(string.Format(CultureInfo.InvariantCulture, "{0}{1}{0}", _fieldEscaper, data));
                }
                else
                {
                    _streamWriter.Write(string.Format(CultureInfo.InvariantCulture, "{0}{1}{0}", _fieldEscaper, data.Replace(_fieldEscaperString, _fieldEscaperStringEscaped)));
                }
            }
            _streamWriter.Write(useRecordSeparator ? _recordSeparator : _fieldSeparatorString);
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// StreamReader.Close also closes the underlying stream, so it is skipped when
        /// UseMemoryStream is set; the buffer fields are cleared so a later open starts from an
        /// empty buffer.
        /// </summary>
        protected override void CloseRead()
        {
            if (null != _streamReader)
            {
                if (!base.UseMemoryStream)
                {
                    _streamReader.Close();
                }
                _streamReader = null;
            }
            ReaderStream = null;
            _textBuffer = null;
            _text.Length = 0;
            _textBufferChars = 0;
            _textBufferCharsIndex = 0;
        }

        /// <summary>
        /// With AllowOverwrite, OpenWriteInitialize created a reader on the same stream, so its
        /// references are dropped here.
        /// </summary>
        protected override void CloseWrite()
        {
            if (AllowOverwrite)
            {
                ReaderStream = null;
                _streamReader = null;
            }
            // For uncompressed, seekable output the final position becomes CountBytes, and the
            // file is cut to that position when it is shorter than SetWriterLengthValue, removing
            // bytes beyond the written text.
            if (!IsCompressed && WriterStream.CanSeek)
            {
                long filePosition = WriterStream.Position;
                CountBytes   = filePosition;
                if( filePosition < SetWriterLengthValue )
                {
                    SetLength(filePosition);
                }
                ResetSetWriterLengthValue();
            }
            // As in CloseRead, the writer is not closed over a memory stream, because closing it
            // would close that stream.
            if (!base.UseMemoryStream)
            {
                _streamWriter.Close();
            }
            _streamWriter = null;
            WriterStream = null;
        }

        /// <summary>
        /// Reads go through a GZipStream in decompress mode when IsCompressed is set, otherwise
        /// straight from TopStreamObject.
        /// </summary>
        protected override void OpenReadInitialize()
        {
            Stream stream = base.TopStreamObject;
            if (IsCompressed)
            {
                GZipStreamObject = new GZipStream(base.TopStreamObject, CompressionMode.Decompress);
                stream = GZipStreamObject;
            }
            CreateReader(stream);
        }

        /// <summary>
        /// ReaderStream is the stream the reader wraps, the GZipStream when compressed; both buffer
        /// counters start at zero so the first CheckTextBuffer call refills.
        /// </summary>
        private void CreateReader(Stream stream)
        {
            _streamReader = new StreamReader(stream, this.EncodingObject);
            ReaderStream = _streamReader.BaseStream;
            _textBuffer = new char[_textBufferSize];
            _textBufferChars = 0;
            _textBufferCharsIndex = 0;
        }

        /// <summary>
        /// AllowOverwrite on an uncompressed file also creates a reader on the same stream, so it
        /// can be read while being written; compressed output never gets one.
        /// </summary>
        protected override void OpenWriteInitialize()
        {
            Stream stream = base.TopStreamObject;
            if (IsCompressed)
            {
                GZipStreamObject = new GZipStream(base.TopStreamObject, CompressionMode.Compress);
                stream = GZipStreamObject;
            }
            else if (AllowOverwrite)
            {
                CreateReader(stream);
            }
            _streamWriter = new StreamWriter(stream, this.EncodingObject);
            WriterStream = _streamWriter.BaseStream;
        }

        protected override void ReadHeader()
        {
            _textHeader?.Read(this);
        }

        protected override void WriteHeader()
        {
            _textHeader?.Write(this);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Each pass takes the trimmed text up to the next separator, or to the line end, and asks
        /// IsDoneWithField whether a quoted value is complete; if not, that call re-adds the
        /// separator and the next segment is joined. Because each segment is trimmed, whitespace
        /// beside a separator inside quotes is dropped: with ',' and '"', the field "a, b" reads as
        /// a,b. An empty string comes back once the line has no fields left.
        /// </summary>
        private string ReadNextFieldUsingReadLine(int indexField, bool doEscapeCheck)
        {
            string fieldData = string.Empty;
            string fieldRecord = string.Empty;
            int fieldSeparatorPostion;
            if (0 == indexField)
            {
                ReadNextLine(true);
            }
            while (_readLineIndex < _readLineLen)
            {
                fieldSeparatorPostion = _readLineData.IndexOf(_fieldSeparator, _readLineIndex);
                if (0 <= fieldSeparatorPostion)
                {
                    fieldRecord += _readLineData.Substring(_readLineIndex, fieldSeparatorPostion - _readLineIndex).Trim();
                    _readLineIndex = fieldSeparatorPostion + 1;
                }
                else if (-1 == fieldSeparatorPostion)
                {
                    fieldRecord += _readLineData.Substring(_readLineIndex).Trim();
                    _readLineIndex = _readLineLen;
                }
                if (IsDoneWithField(ref fieldRecord, doEscapeCheck, (-1 != fieldSeparatorPostion)))
                {
                    fieldData = fieldRecord;
                    break;
                }
            }
            return (fieldData);
        }

        /// <summary>
        /// The terminator is the field separator unless this is the last of maxFields fields, when
        /// it is the record separator. A leading escaper opens a quoted value and is not kept;
        /// inside it a separator stays as text, two escapers give one, and an escaper followed by
        /// the terminator closes the value. With ',' and '"', the input "a,b", yields a,b
        /// untrimmed, while unquoted values are trimmed.
        /// </summary>
        private string ReadNextFieldWithoutUsingReadLine(int indexField, int maxFields, bool doEscapeCheck)
        {
            bool bracketFound = false;
            bool bracketFeasted = false;
            bool usedBracket = false;
            char c = '\0';
            string optionalSeparator = (indexField + 1 < maxFields) ? _fieldSeparatorString : _recordSeparator;
            int readCharIndex = 0;
            int optionalSeparatorMatchingChars = 0;
            int optionalSeparatorLength = optionalSeparator.Length;
            _text.Length = 0;
            while (CheckTextBuffer(indexField, maxFields))
            {
                c = _textBuffer[_textBufferCharsIndex++];
                usedBracket = doEscapeCheck && c.Equals(_fieldEscaper);
                // Escaper chars take part in separator matching only while a partial match is
                // under way; otherwise they go to the quoting logic below.
                if ((0 < optionalSeparatorMatchingChars) || !usedBracket)
                {
                    if (!c.Equals(optionalSeparator[optionalSeparatorMatchingChars]))
                    {
                        if (0 < optionalSeparatorMatchingChars)
                        {
                            if (bracketFeasted)
                            {
                                _text.Append(_fieldEscaper);
                                bracketFeasted = false;
                            }
                            _text.Append(optionalSeparator, 0, optionalSeparatorMatchingChars);
                            optionalSeparatorMatchingChars = 0;
                        }
                    }
                    else
                    {
                        if (++optionalSeparatorMatchingChars >= optionalSeparatorLength)
                        {
                            // If we have not found the bracket then we end the field because we have found the ending
                            // of it without using a bracket.
                            if (!bracketFound || bracketFeasted)
                            {
                                optionalSeparatorMatchingChars = 0;
                                break;
                            }
                            // If we have found the bracket but are waiting for the ending bracket
                            //  the triage (because we have found one of the ending characters (continue)
                            //  process all the characters of the ending string (ignore the ending characters
                            else
                            {
                                // Copy the triaged characters after (and including) the first character
                                if (1 < optionalSeparatorMatchingChars)
                                {
                                    _text.Append(optionalSeparator, 0, optionalSeparatorMatchingChars - 1);
                                }
                                optionalSeparatorMatchingChars = 0;
                                // We need to process the last character, fall through
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
                if (!usedBracket)
                {
                    // A pending escaper followed by an ordinary char did not close the value, so
                    // it is written out before the char.
                    if (bracketFeasted)
                    {
                        _text.Append(_fieldEscaper);
                        bracketFeasted = false;
                    }
                    _text.Append(c);
                }
                else
                {
                    // readCharIndex counts chars already handled in this field, so only an escaper
                    // at the first position opens a quoted value; later ones outside quotes are
                    // kept as text.
                    if (0 < readCharIndex)
                    {
                        if (bracketFound)
                        {
                            if (bracketFeasted)
                            {
                                // Need to process the last bracket, now that we have determined that this data was part of
                                // the field - text
                                _text.Append(c);
                                bracketFeasted = false;
                            }
                            else /* It is found */
                            {
                                // First escaper of a possible pair, held back until the next char
                                // shows whether it closes the value or is half of a doubled
                                // escaper.
                                bracketFeasted = true;
                            }
                        }
                        else
                        {
                            _text.Append(c);
                        }
                    }
                    else
                    {
                        bracketFound = true;
                    }
                }
                readCharIndex++;
            }
            // End of data can stop the loop in the middle of a separator; the matched chars are
            // kept as text.
            if (0 < optionalSeparatorMatchingChars)
            {
                _text.Append(optionalSeparator, 0, optionalSeparatorMatchingChars);
            }
            // A quoted value never closed gets its opening escaper back, and bracketFound is
            // cleared so the result is trimmed like unquoted text.
            if (bracketFound && !bracketFeasted)
            {
                _text.Insert(0, _fieldEscaper);
                bracketFound = false;
            }
            if (!bracketFound)
            {
                return (_text.ToString().Trim());
            }
            else
            {
                return (_text.ToString());
            }
        }

        /// <summary>
        /// A _readLineIndex of 0 means a new line is needed. When no separator is left, the rest of
        /// the line is the last field, isEndOfRecord is set and the index returns to 0 so the next
        /// call reads a new line. For the line 'a,' the calls return 'a' and then an empty string
        /// with isEndOfRecord true; an empty line gives one empty last field.
        /// </summary>
        private string ReadNextFieldUsingReadLine(out bool isEndOfRecord, bool doEscapeCheck)
        {
            string fieldData = string.Empty;
            string fieldRecord = string.Empty;
            isEndOfRecord = false;
            if (0 == _readLineIndex)
            {
                ReadNextLine(false);
            }
            if (_readLineIndex < _readLineLen)
            {
                while (_readLineIndex < _readLineLen)
                {
                    int fieldSeparatorPostion = _readLineData.IndexOf(_fieldSeparator, _readLineIndex);
                    if (0 <= fieldSeparatorPostion)
                    {
                        fieldRecord += _readLineData.Substring(_readLineIndex, fieldSeparatorPostion - _readLineIndex).Trim();
                        _readLineIndex = fieldSeparatorPostion + 1;
                    }
                    else if (-1 == fieldSeparatorPostion)
                    {
                        fieldRecord += _readLineData.Substring(_readLineIndex).Trim();
                        _readLineIndex = 0;
                        isEndOfRecord = true;
                    }
                    if (IsDoneWithField(ref fieldRecord, doEscapeCheck, (-1 != fieldSeparatorPostion)))
                    {
                        fieldData = fieldRecord;
                        break;
                    }
                }
            }
            else
            {
                _readLineIndex = 0;
                isEndOfRecord = true;
            }
            return (fieldData);
        }

        /// <summary>
        /// Unquoted or empty text is always complete and is trimmed. Quoted text is complete when
        /// the line has no more data, or when it ends in an escaper preceded by an even run of
        /// escapers; it then loses the outer escapers if it ends in one, and doubled escapers
        /// become single. Incomplete text gets the separator appended so the caller can join the
        /// next segment.
        /// </summary>
        private bool IsDoneWithField(ref string fieldData, bool doEscapeCheck, bool isMoreDataToReadOnLine)
        {
            if (string.IsNullOrEmpty(fieldData))
            {
                return (true);
            }
            bool isFieldDataFinished = true;
            int fieldDataLength = fieldData.Length;
            if ( doEscapeCheck && fieldData[0].Equals(_fieldEscaper) ) // This is an "Escaped (i.e. with quotations) field
            {
                if (fieldDataLength > 1 && fieldData[fieldDataLength - 1].Equals(_fieldEscaper)) // Is this the end of the field (ends with a quote
                {
                    // MUST CHECK FOR MORE QUOTES WHEN YOU HAVE ESCAPED DOUBLE QUOTES IN THE ESCAPED STRING INDICATED BY TWO DOUBLE QUOTES
                    // i.e. ... \"TBS \"\"url\"\" 200\" ...
                    //                   ^ ^ so here we have to search and find the odd numbered of the consequitive double quotes to see if we have skipped the end of the field
                    // ONLY TRUE IF THERE IS MORE DATA
                    // IF there is no more data, we have the end of the field !!! So do not search !!!
                    if (isMoreDataToReadOnLine)
                    {
                        // With '"', the text "x""" has two escapers before the last one, toggling
                        // twice, so it is complete and becomes x"; "x"" has one, so it is not. The
                        // loop stops at index 1, so the opening escaper is never counted.
                        for (int i = fieldDataLength - 2; 1 <= i; i--)
                        {
                            if (false == fieldData[i].Equals(_fieldEscaper))
                            {
                                break;
                            }
                            else
                            {
                                isFieldDataFinished = !isFieldDataFinished; // Toggle the even-odd
                            }
                        }
                    }
                    if (isFieldDataFinished)
                    {
                        // Remove 2: one for index to length, one for ending double quote
                        fieldData = fieldData.Substring(1, fieldDataLength - 2);
                    }
                }
                else
                {
                    // There must be no more double quotes, we have the end of the field if there is no more data (or error if there is more data)
                    if (isMoreDataToReadOnLine)
                    {
                        isFieldDataFinished = false;
                    }
                }
                if (isFieldDataFinished)
                {
                    if (0 < fieldData.Length)
                    {
                        fieldData = fieldData.Replace(_fieldEscaperStringEscaped, _fieldEscaperString).Trim();
                    }
                }
                else
                {
                    fieldData += _fieldSeparatorString;
                }
            }
            else
            {
                fieldData = fieldData.Trim();
            }
            return (isFieldDataFinished);
        }

        /// <summary>
        /// Watches for the field and the record separator at once and sets isEndOfRecord when the
        /// record separator completes. Quoting works as in the indexed variant, except that the
        /// result is not trimmed and a pending escaper followed by plain text is dropped.
        /// CheckTextBuffer(0, 1) makes any end of data throw EndOfStreamException, even mid-field,
        /// so the final record must end with the record separator to be returned.
        /// </summary>
        private string ReadNextFieldWithoutUsingReadLine(out bool isEndOfRecord, bool doEscapeCheck)
        {
            bool doubleQuoteFound = false;
            bool doubleQuoteFeasted = false;
            char c = '\0';
            int readCharIndex = 0;
            int fieldSeparatorMatchingChars = 0;
            int recordSeparatorMatchingChars = 0;
            int fieldSeparatorLength = _fieldSeparatorString.Length;
            int recordSeparatorLength = _recordSeparator.Length;
            bool fieldSeparatorFound = false;
            bool recordSeparatorFound = false;
            _text.Length = 0;
            isEndOfRecord = false;
            for (; CheckTextBuffer(0, 1); readCharIndex++)
            {
                c = _textBuffer[_textBufferCharsIndex++];
                if (!doEscapeCheck || (0 < fieldSeparatorMatchingChars) || (0 < recordSeparatorMatchingChars) || !c.Equals(_fieldEscaper))
                {
                    // Inside an open quote the field separator never matches and is kept as text;
                    // the record separator is tried only when the field separator did not match.
                    fieldSeparatorFound = !(doubleQuoteFound && !doubleQuoteFeasted) && c.Equals(_fieldSeparatorString[fieldSeparatorMatchingChars]);
                    recordSeparatorFound = !fieldSeparatorFound && c.Equals(_recordSeparator[recordSeparatorMatchingChars]);
                    if (!fieldSeparatorFound && !recordSeparatorFound)
                    {
                        if (0 < fieldSeparatorMatchingChars) { _text.Append(_fieldSeparatorString, 0, fieldSeparatorMatchingChars); fieldSeparatorMatchingChars = 0; } 
                        else if (0 < recordSeparatorMatchingChars) { _text.Append(_recordSeparator, 0, recordSeparatorMatchingChars); recordSeparatorMatchingChars = 0; }
                        if (doEscapeCheck && c.Equals(_fieldEscaper) && doubleQuoteFound && !doubleQuoteFeasted)
                        {
                            continue;                                           
                        }
                        _text.Append(c);
                        doubleQuoteFeasted = false;
                    }
                    else
                    {
                        // _fieldSeparatorString has one char, so a field separator match always
                        // completes at once and ends the field.
                        if (fieldSeparatorFound && (++fieldSeparatorMatchingChars >= fieldSeparatorLength))
                        {
                            fieldSeparatorMatchingChars = 0;
                            break;
                        }
                        // Reached only for a record separator char: a partial match waits for more
                        // chars, a full one ends both field and record.
                        if (++recordSeparatorMatchingChars < recordSeparatorLength)
                        {
                            continue;
                        }
                        else
                        {
                            recordSeparatorMatchingChars = 0;
                            isEndOfRecord = true;
                            break;
                        }
                    }
                }
                else // Not found yet, we found a quoted character
                {
                    if (0 < readCharIndex)
                    {
                        if (doubleQuoteFound)
                        {
                            if (doubleQuoteFeasted)
                            {
                                // Need to process the last double quote, now that we have determined that this data was part of the field - text
                                doubleQuoteFeasted = false;
                                _text.Append(c);
                            }
                            else /* It is found */
                            {
                                doubleQuoteFeasted = true;
                            }
                        }
                        else
                        {
                            _text.Append(c);
                        }
                    }
                    else
                    {
                        doubleQuoteFound = true;
                    }
                }
            }
            if (0 < fieldSeparatorMatchingChars) { _text.Append(_fieldSeparatorString, 0, fieldSeparatorMatchingChars); }
            else if (0 < recordSeparatorMatchingChars) { _text.Append(_recordSeparator, 0, recordSeparatorMatchingChars); }
            if (doubleQuoteFound && !doubleQuoteFeasted)
            {
                _text.Insert(0, _fieldEscaper);
            }
            return (_text.ToString());
        }

        /// <summary>
        /// Joins untrimmed segments of the line, re-adding the separator between them, until
        /// JsonObject.Parse accepts the text, so a JSON value holding the field separator can span
        /// several segments. If the line ends while Parse still throws, the last
        /// JsonObjectException is wrapped in a TextFileException naming the field.
        /// </summary>
        JsonObject ReadNextFieldJsonObjectUsingReadLine(int indexField)
        {
            JsonObject jsonObject = new JsonObject();
            string fieldRecord = string.Empty;
            int fieldSeparatorPostion;
            JsonObjectException jsonException = null;
            if (0 == indexField)
            {
                ReadNextLine(true);
            }
            do
            {
                fieldSeparatorPostion = _readLineData.IndexOf(_fieldSeparator, _readLineIndex);
                if (0 <= fieldSeparatorPostion)
                {
                    fieldRecord += _readLineData.Substring(_readLineIndex, fieldSeparatorPostion - _readLineIndex);
                    _readLineIndex = fieldSeparatorPostion + 1;
                }
                else if (-1 == fieldSeparatorPostion)
                {
                    fieldRecord += _readLineData.Substring(_readLineIndex);
                    _readLineIndex = _readLineLen;
                }
                try
                {
                    jsonObject.Parse(fieldRecord, JsonObject.StringType.Any, false);
                    jsonException = null;
                    break;
                }
                catch (JsonObjectException jex)
                {
                    jsonException = jex;
                    if (_readLineIndex >= _readLineLen)
                    {
                        break;
                    }
                    fieldRecord += _fieldSeparatorString;
                }
            }
            while (true);
            if (null != jsonException)
            {
                throw (new TextFileException(string.Format(CultureInfo.InvariantCulture, "Invalid JsonObject found at field #{0}.", indexField), jsonException));
            }
            return (jsonObject);
        }

        /// <summary>
        /// Appends the unread rest of the buffer to _text and parses it; on failure the buffer
        /// counts as used up and the next refill is appended, until Parse succeeds. The chars after
        /// the value must spell the terminator, the field separator or for the last field the
        /// record separator, else TextFileException is thrown. If the last field meets end of data
        /// before any text, an empty JsonObject is returned.
        /// </summary>
        public JsonObject ReadNextFieldJsonObjectWithoutUsingReadLine(int indexField, int maxFields)
        {
            JsonObject jsonObject = new JsonObject();
            char c = '\0';
            string optionalSeparator = (indexField + 1 < maxFields) ? _fieldSeparatorString : _recordSeparator;
            int readCharIndex = 0;
            int optionalSeparatorLength = optionalSeparator.Length;
            JsonObjectException jsonException = null;
            _text.Length = 0;
            while (CheckTextBuffer(indexField, maxFields))
            {
                // Adds the chars from the current index up to the end of the filled part of the
                // buffer.
                int appendedChars = _textBufferChars - _textBufferCharsIndex;
                _text.Append(_textBuffer, _textBufferCharsIndex, appendedChars);
                try
                {
                    // Parse counts from the start of _text, which may hold chars of earlier buffers.
                    _textBufferCharsIndex += jsonObject.Parse(_text.ToString(), JsonObject.StringType.Any, false) - (_text.Length - appendedChars);
                    jsonException = null;
                    break;
                }
                catch (JsonObjectException jex)
                {
                    jsonException = jex;
                    // Marks the buffer used up so CheckTextBuffer refills it; what end of data
                    // does then depends on the field index.
                    _textBufferCharsIndex = _textBufferChars;
                }
            }
            if (null != jsonException)
            {
                throw (new TextFileException(string.Format(CultureInfo.InvariantCulture, "Invalid JsonObject found at field #{0}.", indexField), jsonException));
            }
            while (CheckTextBuffer(indexField, maxFields))
            {
                c = _textBuffer[_textBufferCharsIndex++];
                if (!c.Equals(optionalSeparator[readCharIndex++]))
                {
                    throw (new TextFileException(string.Format(CultureInfo.InvariantCulture, "Separator '{0}' not found at end of 'JsonObject' data.", optionalSeparator)));
                }
                else
                {
                    if (readCharIndex >= optionalSeparatorLength)
                    {
                        break;
                    }
                }
            }
            return (jsonObject);
        }

        /// <summary>
        /// Ensures at least one unread char in _textBuffer, refilling from the reader when it is
        /// used up. StreamReader.Read returns 0 only at end of stream; then IsEOF is set and the
        /// field position decides: indexField 0 throws EndOfStreamException, which Deserialize and
        /// ReadData treat as the normal end, the last field returns false, and any other throws
        /// TextFileException. With maxFields 3, index 0 throws, 2 returns false, 1 throws
        /// TextFileException.
        /// </summary>
        private bool CheckTextBuffer(int indexField, int maxFields)
        {
            if (_textBufferCharsIndex < _textBufferChars)
            {
                return (true);
            }
            else
            {
                bool hasMoreData = true;
                _textBufferCharsIndex = 0;
                _textBufferChars = _streamReader.Read(_textBuffer, 0, _textBuffer.Length);
                if (0 == _textBufferChars)
                {
                    this.IsEOF = true;
                    if (0 == indexField)
                    {
                        throw (new EndOfStreamException(string.Format(CultureInfo.InvariantCulture, "An expected end-of-file was found (record_index={0}) for the file '{1}'.", CountRecords, Name)));
                    }
                    else if (indexField == (maxFields - 1))
                    {
                        hasMoreData = false;
                    }
                    else
                    {
                        throw (new TextFileException(string.Format(CultureInfo.InvariantCulture, "An unexpected end-of-file was found (record_index={0}) for the file '{1}'.", CountRecords, Name)));
                    }
                }
                return (hasMoreData);
            }
        }

        /// <summary>
        /// Reads the next line into _readLineData without its record separator. CheckTextBuffer is
        /// told field 0 only while nothing has been read, so end of data before any char throws
        /// EndOfStreamException, while end of data mid-line returns the partial line. A partial
        /// separator match that breaks off is written back before the current char. The
        /// out-parameter reader passes false because it calls this only when _readLineIndex is
        /// already 0.
        /// </summary>
        private void ReadNextLine(bool resetReadLineIndex)
        {
            char c;
            int recordMatchingChars = 0;
            _text.Length = 0;
            while (CheckTextBuffer(((0 < _text.Length) || (0 < recordMatchingChars)) ? 1 : 0, 2))
            {
                c = _textBuffer[_textBufferCharsIndex++];
                if (!c.Equals(_recordSeparator[recordMatchingChars]))
                {
                    if (0 < recordMatchingChars)
                    {
                        do
                        {
                            _text.Append(_recordSeparator[--recordMatchingChars]);
                        }
                        while (0 < recordMatchingChars);
                    }
                    _text.Append(c);
                }
                else if (++recordMatchingChars >= _recordSeparator.Length)
                {
                    break;
                }
            }
            _readLineData = _text.ToString();
            _readLineLen = _text.Length;
            if (resetReadLineIndex)
            {
                _readLineIndex = 0;
            }
        }
        #endregion
    } // class TextFile

    /// <summary>
    /// Raised by TextFile for property changes on an open file, wrong Data or Header types, end of
    /// data inside a record and fields that are not valid JSON; the constructors only forward to
    /// BaseFileException.
    /// </summary>
    [Serializable]
    public class TextFileException : BaseFileException
    {
        #region Constructor
        public TextFileException() : base()
        {
        }

        public TextFileException(string msg) : base(msg)
        {
        }

        public TextFileException(string msg, Exception innerEx) : base(msg, innerEx)
        {
        }

        protected TextFileException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
        #endregion
    } // class TextFileException
} // namespace MivoRia.Common.Core.IO
