/*
 * Reads and writes delimited text records, optionally through GZip: fields split by a
 * one-character separator and optionally wrapped in an escape character with inner escapers
 * doubled, records ended by a separator string. Hook overrides build a StreamReader or
 * StreamWriter over TopStreamObject, and ITextReader and ITextWriter objects call back into
 * ReadNextField, ReadNextRecord and WriteNextField for each record. UseReadLine picks a line mode,
 * which loads one record into _readLineData and cuts fields with IndexOf, or a scan mode that
 * walks _textBuffer; both refill through CheckTextBuffer, which turns end of file into
 * EndOfStreamException or TextFileException. Static Serialize and Deserialize wrap open, record
 * loop and close.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// Every configuration setter below throws TextFileException while IsOpen is true, so the
    /// separators, the escaper, the buffer size and the read mode stay fixed for the whole time one
    /// file is open.
    /// </summary>
    public class TextFile : BaseFile
    {
        public const char DefaultFieldSeparator = ',';
        public const char DefaultFieldEscaper = '"';
        /// <summary>
        /// The Serialize overloads without explicit separators write with this two-character
        /// separator, while the Deserialize defaults read with the single newline; read that way, a
        /// '\r' stays in the raw line, and the line-mode reader drops it only because it trims each
        /// segment.
        /// </summary>
        public const string DefaultRecordSeparatorWindows = "\r\n";
        public const string DefaultRecordSeparator = "\n";

        /// <summary>
        /// Only DefaultInt is read in this class, as the starting value of _textBufferSize and so
        /// the initial character capacity of _textBuffer.
        /// </summary>
        internal static readonly ConfigParameterIntegerLimits TextBufferSizeLimits =
            new ConfigParameterIntegerLimits(65535L, 1024L, 4194304L);

        /// <summary>
        /// Chooses the path taken by ReadNextField and ReadNextFieldJsonObject; true selects the
        /// line mode that works on _readLineData.
        /// </summary>
        private bool _useReadLine = true;
        private int _textBufferSize = TextBufferSizeLimits.DefaultInt;
        private char _fieldEscaper;
        private char _fieldSeparator;
        /// <summary>
        /// Chunk of decoded characters filled by CheckTextBuffer; the unread part runs from
        /// _textBufferCharsIndex up to _textBufferChars.
        /// </summary>
        private char[] _textBuffer;

        // These members are used when reading data and looking for field separators.
        private StringBuilder _text = new StringBuilder();
        /// <summary>
        /// Position in _readLineData where the next field starts; the out-parameter line reader
        /// also treats 0 as the signal to load a new line.
        /// </summary>
        private int _readLineIndex;
        private int _readLineLen;

        /// <summary>
        /// Count of valid characters in _textBuffer; setting it to 0 makes the next CheckTextBuffer
        /// call read from the stream again.
        /// </summary>
        private int _textBufferChars;
        private int _textBufferCharsIndex;
        private ITextReaderWriter _textData;
        private ITextReaderWriter _textHeader;
        /// <summary>
        /// In overwrite mode this reader and _streamWriter wrap the same underlying stream.
        /// </summary>
        private StreamReader _streamReader;
        private StreamWriter _streamWriter;
        /// <summary>
        /// One-character and doubled forms of the escaper, used to double escapers when writing and
        /// to collapse them when reading.
        /// </summary>
        private string _fieldEscaperString;
        private string _fieldEscaperStringEscaped;
        private string _fieldSeparatorString;
        /// <summary>
        /// Text of the current record without its record separator, as set by ReadNextLine.
        /// </summary>
        private string _readLineData;
        private string _recordSeparator = DefaultRecordSeparator;

        public char FieldEscaper
        {
            get => _fieldEscaper;

            set
            {
                if (!IsOpen)
                {
                    _fieldEscaper = value;
                    // With '"' as escaper the two strings are one quote and two quotes; a quote
                    // inside an escaped field is stored as the pair.
                    _fieldEscaperString = new string(_fieldEscaper, 1);
                    _fieldEscaperStringEscaped = new string(_fieldEscaper, 2);
                }
                else
                {
                    throw new TextFileException(string.Format(
                        CultureInfo.InvariantCulture,
                        FormatInvalidPropertyModification,
                        "TextFile.FieldEscaper"));
                }
            }
        }

        public char FieldSeparator
        {
            get => _fieldSeparator;

            set
            {
                if (!IsOpen)
                {
                    _fieldSeparator = value;
                    // This one-character string is what WriteNextField appends after a non-final
                    // field and what the scan-mode readers compare against.
                    _fieldSeparatorString = new string(_fieldSeparator, 1);
                }
                else
                {
                    throw new TextFileException(string.Format(
                        CultureInfo.InvariantCulture,
                        FormatInvalidPropertyModification,
                        "TextFile.FieldSeparator"));
                }
            }
        }

        /// <summary>
        /// Raw text of the last line read in line mode, still holding separators and escapers.
        /// </summary>
        public string ReadLineData => _readLineData;
        public int ReadLineLength => _readLineLen;

        public string RecordSeparator
        {
            get => _recordSeparator;

            set
            {
                if (!IsOpen)
                {
                    // This method throws a 'ConfigException'.
                    ConfigParameter.SetMember(
                        ref _recordSeparator,
                        value,
                        8,
                        "TextFile.RecordSeparator",
                        ConfigParameter.SetMemberOptions.Log |
                        ConfigParameter.SetMemberOptions.PreventNullOrEmptyString |
                        ConfigParameter.SetMemberOptions.NoTrim |
                        ConfigParameter.SetMemberOptions.ThrowExceptionOnNullOrEmptyOnly);
                }
                else
                {
                    throw new TextFileException(string.Format(
                        CultureInfo.InvariantCulture,
                        FormatInvalidPropertyModification,
                        "TextFile.RecordSeparator"));
                }
            }
        }

        /// <summary>
        /// Takes effect at the next open, because CreateReader allocates _textBuffer with this many
        /// characters.
        /// </summary>
        public int TextBufferSize
        {
            get => _textBufferSize;

            set
            {
                if (!IsOpen)
                {
                    _textBufferSize = value;
                }
                else
                {
                    throw new TextFileException(string.Format(
                        CultureInfo.InvariantCulture,
                        FormatInvalidPropertyModification,
                        "TextFile.TextBufferSize"));
                }
            }
        }

        public StreamReader Reader => _streamReader;
        public StreamWriter Writer => _streamWriter;
        
        /// <summary>
        /// Fixed while open because the two modes keep their read position in different fields
        /// (_readLineIndex and _readLineData versus _textBufferCharsIndex), so switching mid-file
        /// would lose data already buffered.
        /// </summary>
        public bool UseReadLine
        {
            get => _useReadLine;

            set
            {
                if (!IsOpen)
                {
                    _useReadLine = value;
                }
                else
                {
                    throw new TextFileException(string.Format(
                        CultureInfo.InvariantCulture,
                        FormatInvalidPropertyModification,
                        "TextFile.UseReadLine"));
                }
            }
        }

        public override Object Data
        {
            get => _textData;

            set
            {
                // Only an ITextReaderWriter or null is accepted, so ReadData and WriteData can
                // call _textData without another type check.
                if (value != null)
                {
                    if (value is ITextReaderWriter textData)
                    {
                        _textData = textData;
                    }
                    else
                    {
                        throw new TextFileException(
                            "The 'TextFile.Data' property must be set to a 'ITextReaderWriter' object.");
                    }
                }
                else
                {
                    _textData = null;
                }
            }
        }

        public override Object Header
        {
            get => _textHeader;

            set
            {
                // Same rule as Data; ReadHeader and WriteHeader skip the header when it is null.
                if (value != null)
                {
                    if (value is ITextReaderWriter textHeader)
                    {
                        _textHeader = textHeader;
                    }
                    else
                    {
                        throw new TextFileException(
                            "The 'TextFile.Header' property must be set to a 'ITextReaderWriter' object.");
                    }
                }
                else
                {
                    _textHeader = null;
                }
            }
        }

        public TextFile() : this(null, false, null, null, DefaultRecordSeparator, DefaultFieldSeparator, DefaultFieldEscaper) {}

        public TextFile(string name)
            : this(name, false, null, null, DefaultRecordSeparator, DefaultFieldSeparator, DefaultFieldEscaper)
        {
        }

        public TextFile(string name, bool isCompressed)
            : this(name, isCompressed, null, null, DefaultRecordSeparator, DefaultFieldSeparator, DefaultFieldEscaper)
        {
        }

        public TextFile(string name, bool isCompressed, ITextReaderWriter data)
            : this(name, isCompressed, data, null, DefaultRecordSeparator, DefaultFieldSeparator, DefaultFieldEscaper)
        {
        }

        public TextFile(string name, bool isCompressed, ITextReaderWriter data, ITextReaderWriter header)
            : this(name, isCompressed, data, header, DefaultRecordSeparator, DefaultFieldSeparator, DefaultFieldEscaper)
        {
        }

        public TextFile(
            string name, bool isCompressed, ITextReaderWriter data, string recordSeparator,
            char fieldSeparator, char fieldEscaper)
            : this(name, isCompressed, data, null, recordSeparator, fieldSeparator, fieldEscaper)
        {
        }

        /// <summary>
        /// All other constructors funnel here with the default separators and escaper unless given.
        /// </summary>
        public TextFile(
            string name, bool isCompressed, ITextReaderWriter data, ITextReaderWriter header,
            string recordSeparator, char fieldSeparator, char fieldEscaper)
            : base(name, isCompressed, data, header)
        {
            // Assigned through the setters rather than the fields so the one- and two-character
            // strings derived from the escaper and separator get built; each setter throws if
            // IsOpen is already true.
            RecordSeparator = recordSeparator;
            FieldEscaper = fieldEscaper;
            FieldSeparator = fieldSeparator;
        }

        /// <summary>
        /// Uses the Windows record separator, comma, double quote, and keeps a backup of the
        /// previous file.
        /// </summary>
        public static void Serialize<T>(string fileOutput, IEnumerable<T> collection, bool isCompressed, ILogger log)
            where T : class, ITextWriter
        {
            Serialize(fileOutput, collection, isCompressed, true, DefaultRecordSeparatorWindows, DefaultFieldSeparator, DefaultFieldEscaper, log);
        }

        public static void Serialize<T>(string fileOutput, IEnumerable<T> collection, bool isCompressed, bool backupPreviousFile, ILogger log)
            where T : class, ITextWriter
        {
            Serialize(fileOutput, collection, isCompressed, backupPreviousFile, DefaultRecordSeparatorWindows, DefaultFieldSeparator, DefaultFieldEscaper, log);
        }

        public static void Serialize<T>(
            string fileOutput, IEnumerable<T> collection, bool isCompressed,
            string recordSeparator, char fieldSeparator, char fieldEscaper, ILogger log)
            where T : class, ITextWriter
        {
            Serialize(fileOutput, collection, isCompressed, true, recordSeparator, fieldSeparator, fieldEscaper, log);
        }

        public static void Serialize<T>(
            string fileOutput, IEnumerable<T> collection, bool isCompressed, bool backupPreviousFile,
            string recordSeparator, char fieldSeparator, char fieldEscaper, ILogger log)
            where T : class, ITextWriter
        {
            // Stays 0 for compressed output or a file that does not exist yet, in which case no
            // length is applied after opening.
            long fileSize = 0;

            // The file size is needed for determining what size the file truncated.
            if (!isCompressed)
            {
                FileInfo info = new FileInfo(fileOutput);

                if (info.Exists)
                {
                    fileSize = info.Length;
                }
            }

            TextFile textFile = new TextFile(fileOutput, isCompressed, null, recordSeparator, fieldSeparator, fieldEscaper)
            {
                BackupPreviousFileWhenWriting = backupPreviousFile,
                Log = log
            };

            // The existing file length was read before this open, so it reflects the old content
            // rather than anything this call writes.
            textFile.OpenWrite();

            // Holds the writer stream at the old file length while writing; CloseWrite later
            // shortens it to the bytes actually written when that is less, so an existing
            // 1000-byte file rewritten with 600 bytes ends at 600.
            if (0 < fileSize)
            {
                textFile.SetLength(fileSize);
            }

            // Each element writes its own record through WriteNextField callbacks, and WriteData
            // bumps the record counter after each one.
            foreach (T data in collection)
            {
                textFile.WriteData(data);
            }

            textFile.Close();
        }

        /// <summary>
        /// The whole content comes from one Write call on dataCollection, so records are counted
        /// only if that object does so itself.
        /// </summary>
        public static void Serialize(
            string fileOutput, ITextWriter dataCollection, bool isCompressed, bool backupPreviousFile,
            string recordSeparator, char fieldSeparator, char fieldEscaper, ILogger log)
        {
            long fileSize = 0;

            // The file size is needed for determining what size the file truncated.
            if (!isCompressed)
            {
                FileInfo info = new FileInfo(fileOutput);

                if (info.Exists)
                {
                    fileSize = info.Length;
                }
            }

            TextFile textFile = new TextFile(fileOutput, isCompressed, null, recordSeparator, fieldSeparator, fieldEscaper)
            {
                BackupPreviousFileWhenWriting = backupPreviousFile,
                Log = log
            };

            textFile.OpenWrite();

            if (0 < fileSize)
            {
                textFile.SetLength(fileSize);
            }

            // The open TextFile is handed over, and dataCollection drives every WriteNextField
            // call.
            dataCollection.Write(textFile);

            textFile.Close();
        }

        public static void Deserialize<T>(
            string fileInput, IList<T> list, bool isCompressed, ILogger log, int sleepMSecWhenAnotherProcessControlsFile = 0)
            where T : class, ITextReader, new()
        {
            // Reads with the single newline record separator, comma and double quote.
            Deserialize(fileInput, list, isCompressed, DefaultRecordSeparator, DefaultFieldSeparator, DefaultFieldEscaper, log, sleepMSecWhenAnotherProcessControlsFile);
        }

        public static void Deserialize<T>(
            string fileInput, IList<T> list, bool isCompressed, string recordSeparator,
            char fieldSeparator, char fieldEscaper, ILogger log, int sleepMSecWhenAnotherProcessControlsFile = 0)
            where T : class, ITextReader, new()
        {
            // Data stays null, so records are read only through T.Read and never through
            // ReadData().
            TextFile textFile = new TextFile(fileInput, isCompressed, null, recordSeparator, fieldSeparator, fieldEscaper)
            {
                Log = log
            };

            // The file is opened through OpenReadResilient with the caller's sleep value before
            // the read loop starts.
            OpenReadResilient(textFile, sleepMSecWhenAnotherProcessControlsFile);

            try
            {
                // This loop ends only through an exception; a normal end of file is expected to
                // surface as EndOfStreamException, which the field readers throw when data runs
                // out at the first field of a record.
                while (true)
                {
                    // A fresh instance per record; because Add runs after Read, an instance whose
                    // Read threw is never added.
                    T data = new T();
                    data.Read(textFile);
                    list.Add(data);
                }
            }
            catch (Exception e)
            {
                // Any other exception, such as a TextFileException for a record cut off mid-field,
                // leaves the method after the finally block has closed the file.
                if (!(e is EndOfStreamException))
                {
                    throw;
                }
            }
            finally
            {
                // The list's Count includes any elements that were in it before this call, so
                // CountRecords is the total, not just the records read here.
                textFile.CountRecords = list.Count;
                textFile.Close();
            }
        }

        public static void Deserialize<T>(
            string fileInput, IDictionary<T, T> dictionary, bool isCompressed, ILogger log, int sleepMSecWhenAnotherProcessControlsFile = 0)
            where T : class, ITextReader, IEquatable<T>, new()
        {
            Deserialize(fileInput, dictionary, isCompressed, DefaultRecordSeparator, DefaultFieldSeparator, DefaultFieldEscaper, log, sleepMSecWhenAnotherProcessControlsFile);
        }

        public static void Deserialize<T>(
            string fileInput, IDictionary<T, T> dictionary, bool isCompressed, string recordSeparator,
            char fieldSeparator, char fieldEscaper, ILogger log, int sleepMSecWhenAnotherProcessControlsFile = 0)
            where T : class, ITextReader, IEquatable<T>, new()
        {
            TextFile textFile = new TextFile(fileInput, isCompressed, null, recordSeparator, fieldSeparator, fieldEscaper)
            {
                Log = log
            };

            OpenReadResilient(textFile, sleepMSecWhenAnotherProcessControlsFile);

            try
            {
                while (true)
                {
                    T data = new T();
                    data.Read(textFile);
                    // Each record is both key and value, so T's equality decides duplicates;
                    // IDictionary.Add throws ArgumentException on a duplicate key, which is not
                    // EndOfStreamException and so ends the read with that error.
                    dictionary.Add(data, data);
                }
            }
            catch (Exception e)
            {
                if (!(e is EndOfStreamException))
                {
                    throw;
                }
            }
            finally
            {
                // Duplicates never reach the dictionary, so this count can be lower than the
                // number of records in the file.
                textFile.CountRecords = dictionary.Count;
                textFile.Close();
            }
        }

        public static void Deserialize(
            string fileInput, ITextReader dataCollection, bool isCompressed, bool backupPreviousFile,
            string recordSeparator, char fieldSeparator, char fieldEscaper, ILogger log, int sleepMSecWhenAnotherProcessControlsFile = 0)
        {
            TextFile textFile = new TextFile(fileInput, isCompressed, null, recordSeparator, fieldSeparator, fieldEscaper)
            {
                BackupPreviousFileWhenWriting = backupPreviousFile,
                Log = log
            };

            OpenReadResilient(textFile, sleepMSecWhenAnotherProcessControlsFile);
            // No EndOfStreamException handling here: dataCollection.Read gets the open file and
            // must stop at the end of data on its own.
            dataCollection.Read(textFile);
            textFile.Close();
        }

        public static string EscapeString(string data, char separator, char escaper)
        {
            // Both helpers pass straight through to StringUtility with the given separator and
            // escaper characters.
            return StringUtility.Escape(data, separator, escaper);
        }

        public static string UnescapeString(string data, char escaper)
        {
            return StringUtility.Unescape(data, escaper);
        }

        public override bool ReadData()
        {
            bool ret = true;

            try
            {
                // The counter is bumped only after a complete record, so a read that hits end of
                // file leaves CountRecords unchanged.
                _textData.Read(this);
                IncrementCounter();
            }
            catch (EndOfStreamException)
            {
                // Only EndOfStreamException is turned into a false return; TextFileException and
                // any other error from the reader object propagate.
                IsEOF = true;
                ret = false;
            }

            return ret;
        }

        public virtual bool ReadData(ITextReader data)
        {
            bool ret = true;

            try
            {
                // Same contract as ReadData(), but for a caller-supplied object, leaving the Data
                // property untouched.
                data.Read(this);
                IncrementCounter();
            }
            catch (EndOfStreamException)
            {
                IsEOF = true;
                ret = false;
            }

            return ret;
        }

        public override void WriteData()
        {
            // Throws if Data was never set, because _textData is used without a null check.
            _textData.Write(this);
            IncrementCounter();
        }

        public virtual void WriteData(ITextWriter data)
        {
            data.Write(this);
            IncrementCounter();
        }

        public override long Seek(long filePosition, SeekOrigin seekOrigin)
        {
            // Zeroing the count makes the next CheckTextBuffer call read from the new position
            // instead of serving characters decoded before the seek.
            _textBufferChars = 0;

            if (IsReading)
            {
                // StreamReader keeps its own decoded buffer; without discarding it, reads after
                // the seek would continue from the old position.
                _streamReader.DiscardBufferedData();
            }

            return base.Seek(filePosition, seekOrigin);
        }

        public override void Flush()
        {
            // GZipStream reports CanSeek as false, so compressed output is not flushed here.
            if (_streamWriter != null && WriterStream.CanSeek)
            {
                _streamWriter.Flush();
            }
        }

        protected override void CloseRead()
        {
            if (_streamReader != null)
            {
                // With UseMemoryStream set the reader is released without Close, because
                // StreamReader.Close also closes the stream beneath it.
                if (!UseMemoryStream)
                {
                    _streamReader.Close();
                }

                _streamReader = null;
            }

            // Buffer state is reset so a later open starts with an empty buffer and fresh indexes.
            ReaderStream = null;
            _textBuffer = null;
            _text.Length = 0;
            _textBufferChars = 0;
            _textBufferCharsIndex = 0;
        }

        /// <summary>
        /// CloseWrite
        /// Since the stream is kept as large as the file originally was in order to replicate the original file,
        /// the (last) set length method is used to write an 'end stream character'.
        /// </summary>
        protected override void CloseWrite()
        {
            // In overwrite mode the reader built in OpenWriteInitialize wraps the writer's stream,
            // so it is only dropped here and never closed on its own.
            if (AllowOverwrite)
            {
                ReaderStream = null;
                _streamReader = null;
            }

            // Byte counting and trimming apply only to uncompressed seekable output, since
            // GZipStream can neither seek nor be resized.
            if (!IsCompressed && WriterStream.CanSeek)
            {
                // The position at this point is taken as the number of bytes written and stored in
                // CountBytes.
                long filePosition = WriterStream.Position;
                CountBytes = filePosition;
                
                // SetWriterLengthValue holds the length applied while writing, such as the old
                // file size from Serialize; a shorter write has stale bytes past this position to
                // cut off.
                if (filePosition < SetWriterLengthValue)
                {
                    SetLength(filePosition);
                }

                // Cleared so a later open of the same object does not trim against the old length.
                ResetSetWriterLengthValue();
            }

            // As in CloseRead, UseMemoryStream skips the Close that would also close the
            // underlying stream.
            if (!UseMemoryStream)
            {
                _streamWriter.Close();
            }

            _streamWriter = null;

            WriterStream = null;
        }

        protected override void OpenReadInitialize()
        {
            Stream stream = TopStreamObject;

            // Compressed files are decompressed on the fly by layering a GZipStream over
            // TopStreamObject before the reader is built.
            if (IsCompressed)
            {
                GZipStreamObject = new GZipStream(TopStreamObject, CompressionMode.Decompress);
                stream = GZipStreamObject;
            }

            CreateReader(stream);
        }

        private void CreateReader(Stream stream)
        {
            // ReaderStream is taken from the reader, so for compressed files it is the GZipStream
            // rather than the file stream.
            _streamReader = new StreamReader(stream, EncodingObject);
            ReaderStream = _streamReader.BaseStream;
            // Both indexes start at 0, so the first CheckTextBuffer call finds the buffer empty
            // and reads from the stream.
            _textBuffer = new char[_textBufferSize];
            _textBufferChars = 0;
            _textBufferCharsIndex = 0;
        }

        protected override void OpenWriteInitialize()
        {
            Stream stream = TopStreamObject;

            // Compressed output gets no reader; uncompressed output in overwrite mode also gets a
            // reader over the same stream, so reads and writes share one position.
            if (IsCompressed)
            {
                GZipStreamObject = new GZipStream(TopStreamObject, CompressionMode.Compress);
                stream = GZipStreamObject;
            }
            else if (AllowOverwrite)
            {
                // Since we're overwriting, we'll need to read data so get a reader.
                CreateReader(stream);
            }

            // WriterStream becomes the writer's base stream, which is the GZipStream when
            // compressing; Flush and CloseWrite test its CanSeek.
            _streamWriter = new StreamWriter(stream, EncodingObject);
            WriterStream = _streamWriter.BaseStream;
        }

        protected override void ReadHeader()
        {
            // Does nothing when no header object is set.
            _textHeader?.Read(this);
        }

        protected override void WriteHeader()
        {
            _textHeader?.Write(this);
        }

        public string ReadNextField(int indexField, int maxFields)
        {
            // Escape checking is on by default; pass false to read escapers as ordinary
            // characters.
            return ReadNextField(indexField, maxFields, true);
        }

        public string ReadNextField(int indexField, int maxFields, bool doEscapeCheck)
        {
            // Line mode ignores maxFields and uses indexField only to decide when to load a new
            // line; scan mode uses both to pick the terminator and the end-of-file rule in
            // CheckTextBuffer.
            return _useReadLine ?
                ReadNextFieldUsingReadLine(indexField, doEscapeCheck) :
                ReadNextFieldWithoutUsingReadLine(indexField, maxFields, doEscapeCheck);
        }

        /// <summary>
        /// The next field of the current record (whether it ends the record is not reported).
        /// </summary>
        public string ReadNextField()
        {
            // The end-of-record flag is discarded, so callers using this overload must know the
            // field count themselves.
            return ReadNextField(out _, true);
        }

        public string ReadNextField(out bool isEndOfRecord)
        {
            return ReadNextField(out isEndOfRecord, true);
        }

        public string ReadNextField(out bool isEndOfRecord, bool doEscapeCheck)
        {
            // These variants need no field count: isEndOfRecord turns true when the returned field
            // was the last one of its record.
            return _useReadLine ?
                ReadNextFieldUsingReadLine(out isEndOfRecord, doEscapeCheck) :
                ReadNextFieldWithoutUsingReadLine(out isEndOfRecord, doEscapeCheck);
        }

        public JsonObject ReadNextFieldJsonObject(int indexField, int maxFields)
        {
            // Both JSON readers throw TextFileException when the data runs out before a JsonObject
            // could be parsed.
            return _useReadLine ?
                ReadNextFieldJsonObjectUsingReadLine(indexField) :
                ReadNextFieldJsonObjectWithoutUsingReadLine(indexField, maxFields);
        }

        public string ReadNextRecord()
        {
            char charData = '\0';
            int indexRecordSeparator = 0;
            // Reads the rest of a record as one string, with no field splitting or escape
            // handling.
            int recordSeparatorLength = _recordSeparator.Length;

            // For example, with "\r\n" as separator and "ab\r\ncd" ahead, the loop appends 'a' and
            // 'b', matches '\r' then '\n', and returns "ab", leaving "cd" in the buffer.
            _text.Length = 0;

            // Read characters from the buffer until EOL is found.
            while (CheckTextBuffer(1, 2))
            {
                // The arguments 1 and 2 make CheckTextBuffer treat this as the last field, so at
                // end of file it returns false rather than throwing and the partial text gathered
                // so far is returned.
                charData = _textBuffer[_textBufferCharsIndex++];

                // If more data should be appended, then append it with any separator character as needed.
                if (!charData.Equals(_recordSeparator[indexRecordSeparator]))
                {
                    if (0 < indexRecordSeparator)
                    {
                        // A partial separator match that failed was real data, so the matched
                        // characters are restored before the current one; "a\rb" with "\r\n"
                        // yields "a\rb".
                        _text.Append(_recordSeparator, 0, indexRecordSeparator);
                        indexRecordSeparator = 0;
                    }

                    _text.Append(charData);
                }

                // Else, see if the end if the field has been reached(because EOL was found).
                else if (!(++indexRecordSeparator < recordSeparatorLength))
                {
                    break;
                }
            }

            return _text.ToString();
        }

        public void WriteNextField(string data)
        {
            WriteNextField(data, false, false);
        }

        public void WriteNextField(string data, bool useRecordSeparator)
        {
            WriteNextField(data, useRecordSeparator, false);
        }

        public void WriteNextField(string data, bool useRecordSeparator, bool checkForEscape)
        {
            // If checkForEscape is false then this method runs faster because we skip all the escaping checks.
            if (!checkForEscape || -1 == data.IndexOf(_fieldSeparator))
            {
                // Without checking, data is written as is, so a field containing the separator
                // would split into extra fields when read back.
                _streamWriter.Write(data);
            }
            else if (-1 == data.IndexOf(_fieldEscaper))
            {
                // Only wrapping is needed when the data holds the separator but no escaper, e.g.
                // a,b becomes "a,b".
                _streamWriter.Write(string.Format(CultureInfo.InvariantCulture, "{0}{1}{0}", _fieldEscaper, data));
            }
            else
            {
                // Inner escapers are doubled before wrapping, so a,"b" becomes "a,""b""", which
                // IsDoneWithField and the scan readers collapse back.
                _streamWriter.Write(string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}{1}{0}",
                    _fieldEscaper,
                    data.Replace(_fieldEscaperString, _fieldEscaperStringEscaped)
                    ));
            }

            // The caller marks the last field of a record with useRecordSeparator, which writes
            // the record separator instead of the field separator.
            _streamWriter.Write(!useRecordSeparator ? _fieldSeparatorString : _recordSeparator);
        }

        /// <summary>
        /// ReadNextFieldUsingReadLine
        /// 1) If first field read from the record, read the first line.
        /// 2) Read the next field within the current line. 
        /// 3) If we're not done with the current field, repeat step #2.
        /// </summary>
        private string ReadNextFieldUsingReadLine(int indexField, bool doEscapeCheck)
        {
            // data stays empty when the line is already used up, as for the trailing empty field
            // of "A,B,C,".
            string data = string.Empty;
            string fieldData = string.Empty;

            // The first field of a record triggers a new line and resets _readLineIndex to 0, so
            // later fields continue in the same line.
            if (indexField == 0)
            {
                ReadNextLine(true);
            }

            // This loop continues until one of the following occurs:
            // 1) The field has been fully read.
            // 2) We do not move to the next physical line, no data
            //    is returned in the field, and the read index is past
            //    the end of the 'line'.  This will happen if the last field
            //    of a record ends with a FieldSeparator ','.  For example:
            //    "A,B,C,", contains four "physical" fields but the last
            //    one (index==3) is empty (""), you do not move to the next
            //    line on it's ReadNextField() method.
            //
            while (_readLineIndex < _readLineLen)
            {
                // IndexOf splits on every separator, including ones inside an escaped field; such
                // pieces are joined back by IsDoneWithField.
                int indexOfSeparator = _readLineData.IndexOf(_fieldSeparator, _readLineIndex);

                // See if more data needs to be read on the current line.
                if (0 <= indexOfSeparator)
                {
                    // Each piece is trimmed before it is joined, so spaces next to a separator are
                    // dropped even inside escaped text.
                    fieldData += _readLineData.Substring(_readLineIndex, indexOfSeparator - _readLineIndex).Trim();
                    _readLineIndex = indexOfSeparator + 1;
                }
                else if (-1 == indexOfSeparator)
                {
                    fieldData += _readLineData.Substring(_readLineIndex).Trim();
                    // Marks the line as used up, so any further field of this record returns empty
                    // without reading a new line.
                    _readLineIndex = _readLineLen;
                }

                // Example with ',' and '"': for "a,b",c the first piece "a is not finished and
                // gets a comma appended; the next piece b" completes "a,b", which is stripped to
                // a,b.
                if (IsDoneWithField(ref fieldData, doEscapeCheck, !(-1 == indexOfSeparator)))
                {
                    data = fieldData;
                    break;
                }
            }

            return data;
        }
        
        /// <summary>
        /// ReadNextFieldWithoutUsingReadLine
        /// ${return}&lt;-Buffer[' Test ',' 23 '][0..i];i++].Trim().
        /// 1) If first field read from the record, read 'textBufferSize' number of bytes to the buffer(textBuffer).
        /// 2) Read the next field within the buffer until separator is found. 
        /// </summary>
        private string ReadNextFieldWithoutUsingReadLine(int indexField, int maxFields, bool doEscapeCheck)
        {
            // isEscaped marks a field whose first character is the escaper; isEscapeOn means an
            // escaper inside such a field is pending, either the closing one or the first of a
            // doubled pair.
            bool isEscaped = false;
            bool isEscapeOn = false;
            bool isFieldEscaper;
            char charData = '\0';
            // Non-final fields end at the field separator and the last one at the record
            // separator; with maxFields 3, fields 0 and 1 stop at ',' and field 2 at the record
            // separator.
            string recordSeparator = indexField + 1 < maxFields ? _fieldSeparatorString : _recordSeparator;
            // Counts characters taken into the field, so the escaper test can tell the opening
            // escaper at position 0 from later ones.
            int indexIncrement = 0;
            // Number of terminator characters matched so far; it matters only for multi-character
            // record separators such as "\r\n".
            int indexRecordSeparator = 0;
            int recordSeparatorLength = recordSeparator.Length;

            // FieldStart
            //
            _text.Length = 0;

            // CheckTextBuffer throws EndOfStreamException when data runs out at field 0, and
            // TextFileException when it runs out before the last field.
            while (CheckTextBuffer(indexField, maxFields))
            {
                charData = _textBuffer[_textBufferCharsIndex++];
                isFieldEscaper = doEscapeCheck && charData.Equals(_fieldEscaper);

                // A pending partial terminator is checked even against an escaper, so a broken
                // match is flushed before the escaper is handled.
                if (0 < indexRecordSeparator || !isFieldEscaper)
                {
                    // A partially matched separator is appended to the result text.
                    //
                    if (!charData.Equals(recordSeparator[indexRecordSeparator]))
                    {
                        if (0 < indexRecordSeparator)
                        {
                            // An escaper pending before the broken match was a literal, so it is
                            // restored ahead of the matched characters.
                            if (isEscapeOn)
                            {
                                _text.Append(_fieldEscaper);
                                isEscapeOn = false;
                            }

                            _text.Append(recordSeparator, 0, indexRecordSeparator);
                            indexRecordSeparator = 0;
                        }
                    }

                    // Else, see if the end if the field has been reached(because field separator or EOL is found).
                    else if (!(++indexRecordSeparator < recordSeparatorLength))
                    {
                        // Inside an escaped field a complete terminator ends the field only right
                        // after a closing escaper; otherwise it is data.
                        if (!isEscaped || isEscapeOn)
                        {
                            indexRecordSeparator = 0;
                            break;
                        }

                        // A case where we found 'EscapedEscapedNonEscape",' at the end of file.
                        if (1 < indexRecordSeparator)
                        {
                            // Inside an escaped field only the characters before the last one are
                            // added here; the last terminator character is appended below as an
                            // ordinary character, so "\r\n" is kept whole.
                            _text.Append(recordSeparator, 0, indexRecordSeparator - 1);
                        }

                        indexRecordSeparator = 0;
                    }
                    else
                    {
                        // Mid-match characters are held back, and indexIncrement is not advanced,
                        // until the terminator is completed or broken.
                        continue;
                    }
                }

                if (!isFieldEscaper)
                {
                    // A pending escaper followed by an ordinary character was a literal escaper,
                    // so it is added before that character.
                    if (isEscapeOn)
                    {
                        _text.Append(_fieldEscaper);
                        isEscapeOn = false;
                    }

                    _text.Append(charData);
                }
                else if (0 < indexIncrement)
                {
                    // Outside an escaped field an escaper after the first position is plain data.
                    if (!isEscaped)
                    {
                        _text.Append(charData);
                    }
                    else
                    {
                        if (isEscapeOn)
                        {
                            _text.Append(charData);
                        }

                        // Escapers inside an escaped field toggle: the first of a pair is held
                        // back and the second is appended, so "a""b" yields a"b.
                        isEscapeOn = !isEscapeOn;
                    }
                }
                else
                {
                    // An escaper as the first character opens an escaped field and is not added to
                    // the text.
                    isEscaped = true;
                }

                indexIncrement++;
            }

            // A terminator partly matched when the data ended is kept as field text.
            if (0 < indexRecordSeparator)
            {
                _text.Append(recordSeparator, 0, indexRecordSeparator);
            }

            if (isEscaped && !isEscapeOn)
            {
                // An escaped field that never closed keeps its opening escaper, and clearing
                // isEscaped lets it be trimmed like unescaped text.
                _text.Insert(0, _fieldEscaper);
                isEscaped = false;
            }

            // Properly escaped fields keep their spacing, while unescaped fields are trimmed.
            return isEscaped ? _text.ToString() : _text.ToString().Trim();
        }

        // See description above.
        private string ReadNextFieldUsingReadLine(out bool isEndOfRecord, bool doEscapeCheck)
        {
            string data = string.Empty;
            string fieldData = string.Empty;

            // Here _readLineIndex 0 means the previous field ended its record, so a new line is
            // loaded.
            isEndOfRecord = false;

            if (_readLineIndex == 0)
            {
                ReadNextLine(false);
            }

            // An empty line, or one used up by a trailing separator, yields an empty last field;
            // for "A,B," the fourth call returns "" with isEndOfRecord true.
            if (_readLineIndex < _readLineLen)
            {
                while (_readLineIndex < _readLineLen)
                {
                    int indexOfSeparator = _readLineData.IndexOf(_fieldSeparator, _readLineIndex);

                    // See if more data needs to be read on the current line.
                    if (0 <= indexOfSeparator)
                    {
                        fieldData += _readLineData.Substring(_readLineIndex, indexOfSeparator - _readLineIndex).Trim();
                        _readLineIndex = indexOfSeparator + 1;
                    }
                    else if (-1 == indexOfSeparator)
                    {
                        fieldData += _readLineData.Substring(_readLineIndex).Trim();
                        // Resetting the index to 0 makes the next call load the following line.
                        _readLineIndex = 0;
                        isEndOfRecord = true;
                    }

                    if (IsDoneWithField(ref fieldData, doEscapeCheck, !(-1 == indexOfSeparator)))
                    {
                        data = fieldData;
                        break;
                    }
                }
            }
            else
            {
                _readLineIndex = 0;
                isEndOfRecord = true;
            }

            return data;
        }

        private bool IsDoneWithField(ref string fieldData, bool doEscapeCheck, bool isMoreDataToReadOnLine)
        {
            // An empty piece counts as a finished, empty field.
            if (string.IsNullOrEmpty(fieldData))
            {
                return true;
            }

            bool isFieldDone = true;
            int indexOfLastChar = fieldData.Length;

            // Only fields starting with the escaper need joining or unescaping; other fields are
            // just trimmed.
            if (doEscapeCheck && fieldData[0].Equals(_fieldEscaper))
            {
                if (indexOfLastChar > 1 && fieldData[indexOfLastChar - 1].Equals(_fieldEscaper))
                {
                    // Count all the 'Escaped' at end of the field,
                    // but do not count the last one which is the 'EscapeN't'.
                    if (isMoreDataToReadOnLine)
                    {
                        // Counts escapers before the final one, stopping above index 0 so the
                        // opening escaper is not counted; an odd count means the final escaper
                        // belongs to a doubled pair.
                        for (int i = indexOfLastChar - 2; 0 < i; i--)
                        {
                            if (fieldData[i].Equals(_fieldEscaper))
                            {
                                isFieldDone = !isFieldDone;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }

                    if (isFieldDone)
                    {
                        // For example, "a""" gives an even count: the field is done, and stripping
                        // the outer escapers leaves a"" before collapsing.
                        fieldData = fieldData.Substring(1, indexOfLastChar - 2);
                    }
                }
                else if (isMoreDataToReadOnLine)
                {
                    // Starting with an escaper without ending with one means the separator just
                    // cut the field, so more pieces are needed.
                    isFieldDone = false;
                }

                if (isFieldDone)
                {
                    if (0 < fieldData.Length)
                    {
                        // Doubled escapers collapse to one, so a"" becomes a".
                        fieldData = fieldData.Replace(_fieldEscaperStringEscaped, _fieldEscaperString).Trim();
                    }
                }
                else
                {
                    // Restores the separator that the split removed, so the next piece joins back
                    // in its place.
                    fieldData = fieldData + _fieldSeparatorString;
                }
            }
            else
            {
                fieldData = fieldData.Trim();
            }

            return isFieldDone;
        }
        
        /// <summary>
        /// Watches for both the field separator and the record separator at once, so it needs no
        /// field count.
        /// </summary>
        private string ReadNextFieldWithoutUsingReadLine(out bool isEndOfRecord, bool doEscapeCheck)
        {
            bool isEscaped = false;
            bool isEscapeOn = false;
            char charData = '\0';
            int indexIncrement = 0;
            int indexFieldSeparator = 0;
            int indexRecordSeparator = 0;
            bool isFieldSeparator;
            bool isRecordSeparator;

            _text.Length = 0;
            isEndOfRecord = false;

            // Field index 0 makes CheckTextBuffer throw EndOfStreamException whenever data runs
            // out here, so a record is expected to end with the record separator.
            while (CheckTextBuffer(0, 1))
            {
                charData = _textBuffer[_textBufferCharsIndex++];

                // Are we looking for an end of field character(or also, an escape character)?
                if (!(doEscapeCheck && 0 >= indexFieldSeparator && 0 >= indexRecordSeparator) || !charData.Equals(_fieldEscaper))
                {
                    // The field separator is tested first, so a character that is both separators
                    // counts as a field separator.
                    isFieldSeparator = charData.Equals(_fieldSeparatorString[indexFieldSeparator]);
                    isRecordSeparator = !isFieldSeparator && charData.Equals(_recordSeparator[indexRecordSeparator]);

                    if (!(isFieldSeparator || isRecordSeparator))
                    {
                        if (0 < indexFieldSeparator)
                        {
                            _text.Append(_fieldSeparatorString, 0, indexFieldSeparator);
                            indexFieldSeparator = 0;
                        }
                        else if (0 < indexRecordSeparator)
                        {
                            _text.Append(_recordSeparator, 0, indexRecordSeparator);
                            indexRecordSeparator = 0;
                        }

                        // An ordinary character is appended; an escaper is appended only outside
                        // an escaped field or as the second of a pair, and appending ends any
                        // pending escaper.
                        if ((!(doEscapeCheck && charData.Equals(_fieldEscaper)) || !isEscaped) || isEscapeOn)
                        {
                            _text.Append(charData);
                            isEscapeOn = false;
                        }
                    }
                    else
                    {
                        if (isFieldSeparator && !(++indexFieldSeparator < _fieldSeparatorString.Length))
                        {
                            indexFieldSeparator = 0;
                            // Inside an escaped field a separator not preceded by a closing
                            // escaper is data and is appended.
                            if (!isEscaped || isEscapeOn)
                            {
                                break;
                            }

                            _text.Append(_fieldSeparatorString);
                        }
                        else if (!(++indexRecordSeparator < _recordSeparator.Length))
                        {
                            // A complete record separator ends the field and the record whatever
                            // the escape state.
                            indexRecordSeparator = 0;
                            isEndOfRecord = true;
                            break;
                        }
                    }
                }

                // This is going to turn into a "End of Field" mode if we're not already in a "Escape Mode".
                else if (0 < indexIncrement)
                {
                    // Escapers inside an escaped field toggle, so a doubled pair adds one escaper.
                    if (isEscaped)
                    {
                        if (isEscapeOn)
                        {
                            isEscapeOn = false;
                            _text.Append(charData);
                        }
                        else
                        {
                            isEscapeOn = true;
                        }
                    }
                    else
                    {
                        _text.Append(charData);
                    }
                }
                else
                {
                    // An escaper as the first character opens an escaped field and is not added to
                    // the text.
                    isEscaped = true;
                }

                indexIncrement++;
            }

            if (0 < indexFieldSeparator)
                _text.Append(_fieldSeparatorString, 0, indexFieldSeparator);
            else if (0 < indexRecordSeparator)
                _text.Append(_recordSeparator, 0, indexRecordSeparator);

            // An escaped field that never closed keeps its opening escaper; unlike the counted
            // variant, this result is not trimmed.
            if (isEscaped && !isEscapeOn)
                _text.Insert(0, _fieldEscaper);

            return _text.ToString();
        }

        // ${return}&lt;-Buffer[' 'J','s','o','n','O','b','j','e','c','t',' ';](00 01 ... 27).Parse();
        private JsonObject ReadNextFieldJsonObjectUsingReadLine(int indexField)
        {
            JsonObject data = new JsonObject();
            string fieldData = string.Empty;
            int indexOfSeparator;
            JsonObjectException exception = null;

            // As in the string line reader, the first field loads a new line and later ones
            // continue in it.
            if (indexField == 0)
            {
                ReadNextLine(true);
            }

            // This loop continues until one of the following occurs:
            // 1) The field has been fully read.
            // 2) We do not move to the next physical line, no data
            //    is returned in the field, and the read index is past
            //    the end of the 'line'.  This will happen if the last field
            //    of a record ends with a FieldSeparator ','.  For example:
            //    "A,B,C,", contains four "physical" fields but the last
            //    one (index==3) is empty (""), you do not move to the next
            //    line on it's ReadNextField() method.

            // Keep adding to 'fieldData' new text data(until success of a parse) while the JsonObject
            // parser stopped in the middle(exception because the end of parsable data not reached).
            while (true)
            {
                indexOfSeparator = _readLineData.IndexOf(_fieldSeparator, _readLineIndex);

                // See if more data needs to be read on the current line.
                if (0 <= indexOfSeparator)
                {
                    // Pieces are not trimmed here, so the text given to the parser keeps its
                    // original spacing.
                    fieldData += _readLineData.Substring(_readLineIndex, indexOfSeparator - _readLineIndex);
                    _readLineIndex = indexOfSeparator + 1;
                }
                else if (-1 == indexOfSeparator)
                {
                    fieldData += _readLineData.Substring(_readLineIndex);
                    _readLineIndex = _readLineLen;
                }

                try
                {
                    // If a separator inside the JSON cut the text, Parse throws and the loop
                    // appends the separator and the next piece, then retries.
                    data.Parse(fieldData, JsonObject.StringType.Any, false);
                    exception = null;
                }
                catch (JsonObjectException e)
                {
                    exception = e;
                    // Once the line is used up a failed parse stops the loop; the error is wrapped
                    // below.
                    if (_readLineIndex >= _readLineLen)
                    {
                        break;
                    }

                    fieldData += _fieldSeparatorString;
                    continue;
                }

                break;
            }

            // The exception is still set only when the line ran out before the JsonObject could be
            // parsed.
            if (exception != null)
            {
                throw new TextFileException(string.Format(
                    CultureInfo.InvariantCulture, "Invalid JsonObject found at field #{0}.", indexField), exception);
            }

            return data;
        }

        // """Intelligently"" read 'textBufferSize' number of bytes to the buffer(textBuffer) and
        // create a JsonObject from the buffer.
        // textBuffer[' '{J,s,o,n,O,b,j,e,c,t},' '](00 01 ... 27).Parse();
        public JsonObject ReadNextFieldJsonObjectWithoutUsingReadLine(int indexField, int maxFields)
        {
            JsonObject data = new JsonObject();
            char charData = '\0';
            // As in the scan reader, the last field ends at the record separator and other fields
            // at the field separator.
            string recordSeparator = indexField + 1 < maxFields ? _fieldSeparatorString : _recordSeparator;
            int indexRecordSeparator = 0;
            int recordSeparatorLength = recordSeparator.Length;
            JsonObjectException exception = null;

            _text.Length = 0;

            while (CheckTextBuffer(indexField, maxFields))
            {
                // Characters already held in _text from earlier buffers, needed to work out how
                // far into the current buffer the parse reached.
                int textLength = _text.Length;
                // All unread buffer characters go to the parser, since the JSON may end anywhere
                // in them.
                _text.Append(_textBuffer, _textBufferCharsIndex, _textBufferChars - _textBufferCharsIndex);

                try
                {
                    // The code treats Parse's return as an offset into _text; subtracting the
                    // earlier length gives the step in this buffer, e.g. 100 earlier characters
                    // and a return of 120 advance the index by 20.
                    _textBufferCharsIndex += data.Parse(_text.ToString(), JsonObject.StringType.Any, false) - textLength;
                    exception = null;
                }
                catch (JsonObjectException e)
                {
                    exception = e;
                    // A failed parse consumes the whole buffer so CheckTextBuffer loads more and
                    // the next try sees the longer text.
                    _textBufferCharsIndex = _textBufferChars;
                    continue;
                }

                break;
            }

            // The exception is still set only when the file ran out before the JsonObject could be
            // parsed.
            if (exception != null)
            {
                throw new TextFileException(string.Format(
                    CultureInfo.InvariantCulture, "Invalid JsonObject found at field #{0}.", indexField), exception);
            }

            // After the JSON only the terminator may follow; at end of file on the last field
            // CheckTextBuffer returns false, so a missing record separator there is accepted.
            while (CheckTextBuffer(indexField, maxFields))
            {
                charData = _textBuffer[_textBufferCharsIndex++];

                // The index is advanced on every comparison, so each character must match the next
                // terminator character in turn.
                if (charData.Equals(recordSeparator[indexRecordSeparator++]))
                {
                    if (!(indexRecordSeparator < recordSeparatorLength))
                    {
                        break;
                    }
                }
                else
                {
                    // Error, the separator must follow the successfully parsed JsonObject.
                    throw new TextFileException(string.Format(CultureInfo.InvariantCulture,
                        "Separator '{0}' not found at end of 'JsonObject' data.", recordSeparator));
                }
            }

            return data;
        }

        // Check to see it the current text buffer needs data read from file.
        private bool CheckTextBuffer(int indexField, int maxFields)
        {
            if (_textBufferCharsIndex >= _textBufferChars)
            {
                bool isField = true;

                _textBufferCharsIndex = 0;
                // Refills from the start of the buffer; a count of 0 means the reader has no more
                // data.
                _textBufferChars = _streamReader.Read(_textBuffer, 0, _textBuffer.Length);

                if (_textBufferChars == 0)
                {
                    IsEOF = true;

                    // Running out at the first field means the file ended on a record boundary,
                    // which callers treat as a normal end.
                    if (indexField == 0)
                    {
                        // If at beginning of reading a field, and EOF is found, files ends on a record bounndary.
                        throw new EndOfStreamException(string.Format(CultureInfo.InvariantCulture,
                            "An expected end-of-file was found (record_index={0}) for the file '{1}'.", CountRecords, Name));
                    }

                    // Running out at the last field ends that field without error; at any field in
                    // between the record is incomplete.
                    if (indexField == maxFields - 1)
                    {
                        // If the last field is read and EOF is found.
                        isField = false;
                    }
                    else
                    {
                        // If the last field of the record is not found, then the file ends in in invalid state.
                        throw new TextFileException(string.Format(CultureInfo.InvariantCulture,
                            "An unexpected end-of-file was found (record_index={0}) for the file '{1}'.", CountRecords, Name));
                    }
                }

                return isField;
            }

            return true;
        }

        private void ReadNextLine(bool resetReadLineIndex)
        {
            char charData;
            int indexRecordSeparator = 0;

            _text.Length = 0;

            // Passing field index 1 once any text is gathered lets a final line without a
            // separator be returned, while running out with no text throws EndOfStreamException.
            while (CheckTextBuffer(0 < _text.Length ? 1 : 0, 2))
            {
                charData = _textBuffer[_textBufferCharsIndex++];

                if (charData.Equals(_recordSeparator[indexRecordSeparator]))
                {
                    if (!(++indexRecordSeparator < _recordSeparator.Length))
                    {
                        break;
                    }
                }
                else
                {
                    // When a partial separator match breaks, the matched separator characters are
                    // added to the line before the current character.
                    if (0 < indexRecordSeparator)
                    {
                        do
                        {
                            _text.Append(_recordSeparator[--indexRecordSeparator]);
                        }
                        while (0 < indexRecordSeparator);
                    }

                    _text.Append(charData);
                }
            }

            // The line is stored without its separator, and _readLineLen lets the field readers
            // tell when it is used up.
            _readLineData = _text.ToString();
            _readLineLen = _text.Length;

            if (resetReadLineIndex)
            {
                _readLineIndex = 0;
            }
        }
    }
}
