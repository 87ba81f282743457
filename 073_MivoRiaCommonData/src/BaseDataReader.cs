/*
 * Reads an input data file record by record and writes the selected records through a formatter to
 * an output file as standard text, delimited text, JSON or binary. ReadFile drives the run: it
 * resets the counters, then calls PrepareInput (subclass Load, open, then seek or skip),
 * ValidateLogic, PrepareOutput and OutputHeader in that order. It then filters records by index
 * range and by the optional LogicNode, writes the closing text, and finally closes both files.
 * Subclasses supply Load, which must leave DataFileInput set because PrepareInput uses it right
 * away, and ApplyRecordToLogic. Each formatter is given the reader itself and takes its writer,
 * separators and settings from it.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// Abstract base for readers; it owns the input data file and the output file, and releases
    /// both through the dispose pattern below.
    /// </summary>
    public abstract class BaseDataReader : IDisposable
    {
        /// <summary>
        /// Appended to the input name when no output name is given, so "a.dat" is written to
        /// "a.dat.out".
        /// </summary>
        public const string DefaultOutputFileExtension = ".out";

        /// <summary>
        /// Each limits object is used by the matching setter to validate values assigned to the
        /// start and end settings.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits FilePositionStartLimits = new ConfigParameterIntegerLimits(0, 0, long.MaxValue);
        /// <summary>
        /// ReadFile treats an end index of 0 as having no upper bound, so reading continues to the
        /// end of the file.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits RecordIndexEndLimits = new ConfigParameterIntegerLimits(0, 0, int.MaxValue);
        /// <summary>
        /// Record indexes are 1-based because ReadFile increments its counter before comparing, so
        /// a start of 1 begins at the first record.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits RecordIndexStartLimits = new ConfigParameterIntegerLimits(1, 1, int.MaxValue);
        public static readonly ConfigParameterIntegerLimits TextRecordPositionStartLimits = new ConfigParameterIntegerLimits(0, 0, int.MaxValue);

        protected BaseDataReader()
        {
        }

        /// <summary>
        /// Calls Dispose(false), so during finalization the input and output files are not touched.
        /// </summary>
        ~BaseDataReader()
        {
            Dispose(false);
        }

        private BaseDataFile _dataFileInput = null;
        private BaseDataFormatter _formatter = null;
        private BaseDataFormatter.OutputFormat _outputFormat = BaseDataFormatter.OutputFormat.Standard;
        private BaseFile _fileOutput = null;
        private bool _includeSelectedProperties = true;
        private bool _isBinary = true;
        private bool _isCompressedInput = false;
        private bool _isCompressedOutput = false;
        private bool _isDisposed = false;
        private bool _skipHeaderOutput = false;
        private bool _sortProperties = false;
        private bool _useMemoryStreamInput = false;
        private bool _useMemoryStreamOutput = false;
        private bool _writeToStandardOutput = false;
        /// <summary>
        /// Marker written after each binary record; BinaryDataFormatter copies it in its
        /// constructor.
        /// </summary>
        private byte _recordSeparatorBinary = (byte)'\n';
        private char _textFieldEscaper = (char)'\"';
        private char _textFieldSeparator = ',';
        /// <summary>
        /// Property names chosen for output; the Add methods only ever store true as the value.
        /// </summary>
        private Dictionary<string, bool> _hashSelectedProperties = new Dictionary<string, bool>();
        /// <summary>
        /// Nesting level handed to the formatter; PrepareOutput replaces it with the formatter's
        /// DefaultLevel.
        /// </summary>
        private int _level = 0;
        private int _maxLevel = BaseDataFormatter.ParameterMaxLevelLimits.DefaultInt;
        private int _memoryStreamInitialCapacityInput = BaseFile.MemoryStreamInitialCapacityLimits.DefaultInt;
        private int _memoryStreamInitialCapacityOutput = BaseFile.MemoryStreamInitialCapacityLimits.DefaultInt;
        /// <summary>
        /// Number of records actually written in the last ReadFile, which excludes records skipped
        /// by index or rejected by the logic.
        /// </summary>
        private int _recordCount = 0;
        private int _recordIndexEnd = 0;
        private int _recordIndexStart = 1;
        /// <summary>
        /// Number of text records consumed so far, including records skipped by index, filtered out
        /// by logic, or passed over in PrepareInput.
        /// </summary>
        private int _textRecordPosition = 0;
        private int _textRecordPositionStart = 0;
        private byte _dataVersion = 1;
        private Logger _log = null;
        protected LogicNode _logic = null;
        /// <summary>
        /// Holds the byte offset reached by the initial seek, and after ReadFile the reader
        /// stream's final position for uncompressed input.
        /// </summary>
        private long _filePosition = 0;
        private long _filePositionStart = 0;
        private MemoryStream _memoryStreamInput = null;
        private MemoryStream _memoryStreamOutput = null;
        private string _fileNameInput = null;
        private string _fileNameOutput = null;
        private string _recordSeparatorText = "\n";
        /// <summary>
        /// Writer of the text output file; it is only assigned when the output is a TextFile, so
        /// binary output never sets it.
        /// </summary>
        private TextWriter _textWriter = null;

        /// <summary>
        /// Implemented by subclasses to set DataFileInput together with its data, header and
        /// formatter parameters before the file is opened.
        /// </summary>
        public abstract void Load();

        /// <summary>
        /// Implemented by subclasses to copy the current record's values into Logic; ValidateLogic
        /// also calls it once before any record is read.
        /// </summary>
        public abstract void ApplyRecordToLogic();

        /// <summary>
        /// Null when the output is a text file.
        /// </summary>
        internal BinaryFile BinaryFileOutput
        {
            get { return _fileOutput as BinaryFile; }
        }

        /// <summary>
        /// Forwards to the input data file, so it is usable only after Load has set DataFileInput.
        /// </summary>
        public object Data
        {
            get { return _dataFileInput.Data; }
            protected set { _dataFileInput.Data = value; }
        }

        public BaseDataFile DataFileInput
        {
            get { return _dataFileInput; }
            protected set { _dataFileInput = value; }
        }

        public BaseDataFormatterParameters DataFormatterParameters
        {
            get { return _dataFileInput.DataFormatterParameters; }
            protected set { _dataFileInput.DataFormatterParameters = value; }
        }

        public byte DataVersion
        {
            get { return this._dataVersion; }
            set { this._dataVersion = BaseVersionedData.VersionLimits.Validate(value); }
        }

        public string FileNameInput
        {
            get { return this._fileNameInput; }
            set { this._fileNameInput = value; }
        }

        public string FileNameOutput
        {
            get { return this._fileNameOutput; }
            set { this._fileNameOutput = value; }
        }

        public BaseFile FileOutput
        {
            get { return _fileOutput; }
        }

        /// <summary>
        /// Read-only; it is set by the seek in PrepareInput and by the finally block of ReadFile.
        /// </summary>
        public long FilePosition
        {
            get { return _filePosition; }
        }

        public long FilePositionStart
        {
            get { return this._filePositionStart; }
            set { this._filePositionStart = FilePositionStartLimits.Validate(value); }
        }

        public object Header
        {
            get { return _dataFileInput.Header; }
            protected set { _dataFileInput.Header = value; }
        }

        public BaseDataFormatterParameters HeaderFormatterParameters
        {
            get { return _dataFileInput.HeaderFormatterParameters; }
            protected set { _dataFileInput.HeaderFormatterParameters = value; }
        }

        public bool IsBinary
        {
            get { return this._isBinary; }
            set { this._isBinary = value; }
        }

        public bool IsCompressedInput
        {
            get { return this._isCompressedInput; }
            set { this._isCompressedInput = value; }
        }

        public bool IsCompressedOutput
        {
            get { return this._isCompressedOutput; }
            set { this._isCompressedOutput = value; }
        }

        public bool IncludeSelectedProperties
        {
            get { return this._includeSelectedProperties; }
            set { this._includeSelectedProperties = value; }
        }

        public Logger Log
        {
            get { return this._log; }
            set { this._log = value; }
        }

        public LogicNode Logic
        {
            get { return this._logic; }
            set { this._logic = value; }
        }

        public int MaxLevel
        {
            get { return this._maxLevel; }
            set { this._maxLevel = BaseDataFormatter.ParameterMaxLevelLimits.Validate(value); }
        }

        public MemoryStream MemoryStreamInput
        {
            get { return this._memoryStreamInput; }
            set { this._memoryStreamInput = value; }
        }

        public MemoryStream MemoryStreamOutput
        {
            get { return this._memoryStreamOutput; }
            set { this._memoryStreamOutput = value; }
        }

        public int MemoryStreamInitialCapacityInput
        {
            get { return this._memoryStreamInitialCapacityInput; }
            set { this._memoryStreamInitialCapacityInput = BaseFile.MemoryStreamInitialCapacityLimits.Validate(value); }
        }

        public int MemoryStreamInitialCapacityOutput
        {
            get { return this._memoryStreamInitialCapacityOutput; }
            set { this._memoryStreamInitialCapacityOutput = BaseFile.MemoryStreamInitialCapacityLimits.Validate(value); }
        }

        public BaseDataFormatter.OutputFormat OutputFormat
        {
            get { return this._outputFormat; }
            set { this._outputFormat = value; }
        }

        /// <summary>
        /// Count from the most recent ReadFile; it is reset to 0 at the start of each run.
        /// </summary>
        public int RecordCount
        {
            get { return this._recordCount; }
        }

        public int RecordIndexEnd
        {
            get { return this._recordIndexEnd; }
            set { this._recordIndexEnd = RecordIndexEndLimits.Validate(value); }
        }

        public int RecordIndexStart
        {
            get { return this._recordIndexStart; }
            set { this._recordIndexStart = RecordIndexStartLimits.Validate(value); }
        }

        public byte RecordSeparatorBinary
        {
            get { return this._recordSeparatorBinary; }
            set { this._recordSeparatorBinary = (byte)value; }
        }

        public string RecordSeparatorText
        {
            get { return this._recordSeparatorText; }
            set { this._recordSeparatorText = value; }
        }

        /// <summary>
        /// Returns the live dictionary, so callers who change it change what the formatters see.
        /// </summary>
        public Dictionary<string, bool> SelectedProperties
        {
            get { return this._hashSelectedProperties; }
        }

        public bool SkipHeaderOutput
        {
            get { return this._skipHeaderOutput; }
            set { this._skipHeaderOutput = value; }
        }

        public bool SortProperties
        {
            get { return this._sortProperties; }
            set { this._sortProperties = value; }
        }

        public char TextFieldEscaper
        {
            get { return this._textFieldEscaper; }
            set { this._textFieldEscaper = value; }
        }

        public char TextFieldSeparator
        {
            get { return this._textFieldSeparator; }
            set { this._textFieldSeparator = value; }
        }

        /// <summary>
        /// Read-only; it is advanced by PrepareInput and by the record loop for text input.
        /// </summary>
        public int TextRecordPosition
        {
            get { return this._textRecordPosition; }
        }

        public int TextRecordPositionStart
        {
            get { return this._textRecordPositionStart; }
            set { this._textRecordPositionStart = TextRecordPositionStartLimits.Validate(value); }
        }

        internal TextFile TextFileObject
        {
            // Null when no output file exists yet or when the output is binary.
            get { return (_fileOutput != null) ? _fileOutput as TextFile : null; }
        }

        internal TextWriter TextWriterObject
        {
            get { return this._textWriter; }
        }

        public bool UseMemoryStreamInput
        {
            get { return this._useMemoryStreamInput; }
            set { this._useMemoryStreamInput = value; }
        }

        public bool UseMemoryStreamOutput
        {
            get { return this._useMemoryStreamOutput; }
            set { this._useMemoryStreamOutput = value; }
        }

        public bool WriteToStandardOutput
        {
            get { return this._writeToStandardOutput; }
            set { this._writeToStandardOutput = value; }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Opens the input after Load, then positions it either by byte offset or by text record
        /// count.
        /// </summary>
        protected virtual void PrepareInput()
        {
            this.Load();

            this._dataFileInput.Name = this._fileNameInput;
            this._dataFileInput.Log = this.Log;
            this._dataFileInput.OpenRead();

            // A byte offset is applied only to uncompressed input and takes precedence; otherwise
            // a text start position, if set, is reached by reading and discarding records.
            if (!this._isCompressedInput && 0 < this._filePositionStart)
            {
                this._filePosition = this._dataFileInput.FileObject.ReaderStream.Seek(this._filePositionStart, SeekOrigin.Begin);
            }
            else if (0 < this._textRecordPositionStart)
            {
                TextFile textFile = this._dataFileInput.FileObject as TextFile;
                if (null != textFile)
                {
                    // With a start of 5 on a file of two records, reads 1 and 2 advance the
                    // position to 2, then the third read hits EOF and the loop stops.
                    for (int recordCount = 0; recordCount < this._textRecordPositionStart; recordCount++)
                    {
                        textFile.ReadNextRecord();
                        if (!textFile.IsEOF)
                            this._textRecordPosition++;
                        else
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Starts the output through the formatter; WriteStart is called even when the header is
        /// null or SkipHeaderOutput is set.
        /// </summary>
        protected virtual void OutputHeader()
        {
            this._formatter.WriteStart();

            object header = this.Header;
            BaseDataFormatterParameters formatterParameters = this.HeaderFormatterParameters;

            if (null != header && !this._skipHeaderOutput)
            {
                // Each format writes the header as a single record with index 1; Standard adds a
                // blank line after it, and Json wraps it in a "Header" key followed by a comma.
                switch (this._outputFormat)
                {
                    case BaseDataFormatter.OutputFormat.Delimited:
                    case BaseDataFormatter.OutputFormat.Binary:
                        this._formatter.WriteOutput(formatterParameters, header, this._level, 1, true, true);
                        break;
                    case BaseDataFormatter.OutputFormat.Standard:
                        this._formatter.WriteOutput(formatterParameters, header, this._level, 1, true, true);
                        this._textWriter.WriteLine();
                        break;
                    case BaseDataFormatter.OutputFormat.Json:
                        this._textWriter.Write("  \"Header\" :");
                        this._formatter.WriteOutput(formatterParameters, header, this._level, 1, true, true);
                        this._textWriter.WriteLine(",");
                        break;
                }
            }
        }

        /// <summary>
        /// The output name is always derived from the input name here, and any earlier
        /// FileNameOutput is overwritten.
        /// </summary>
        public void ReadFile(string fileNameInput)
        {
            this._fileNameInput = fileNameInput;
            this._fileNameOutput = fileNameInput + DefaultOutputFileExtension;
            this.ReadFile();
        }

        public void ReadFile(string fileNameInput, string fileNameOutput)
        {
            this._fileNameInput = fileNameInput;
            this._fileNameOutput = fileNameOutput;
            this.ReadFile();
        }

        /// <summary>
        /// Runs the complete read using the current settings; calling it again starts over because
        /// the counters are reset.
        /// </summary>
        public void ReadFile()
        {
            BaseDataFormatterParameters formatterParameters = null;
            Logger logger = this.Log;
            int recordIndex = 0;
            object data = null;

            // An input name is required; a missing output name is derived from it instead.
            if (null == this._fileNameInput)
                throw new BaseDataReaderException("No 'FileNameInput' was specified.");

            if (null == this._fileNameOutput)
                this._fileNameOutput = this._fileNameInput + DefaultOutputFileExtension;

            // Clears the state left by a previous run so that counts and positions describe this
            // run only.
            this._recordCount = 0;
            this._filePosition = 0;
            this._formatter = null;
            this._level = 0;
            this._textRecordPosition = 0;

            try
            {
                this.PrepareInput();
                this.ValidateLogic();
                this.PrepareOutput();
                this.OutputHeader();

                // In JSON the records follow a "Data" key written here, and the closing is written
                // after the loop.
                if (BaseDataFormatter.OutputFormat.Json == this._outputFormat)
                    this._textWriter.Write("  \"Data\" :");

                // Both values are fetched once, and the loop passes the same data reference on
                // every pass, so each record is written from whatever ReadRecord left in that
                // object.
                formatterParameters = this.DataFormatterParameters;
                data = this.Data;

                while (this._dataFileInput.ReadRecord())
                {
                    // With start 3 and end 5, records 1 and 2 are skipped, 3 to 5 are considered,
                    // and at record 6 the loop breaks without reading further.
                    if (this._recordIndexStart <= ++recordIndex)
                    {
                        if (0 == this._recordIndexEnd || recordIndex <= this._recordIndexEnd)
                        {
                            // The text position is counted before the logic test, so records
                            // rejected by the logic still advance it.
                            if (!this._isBinary) this._textRecordPosition++;

                            if (null != this._logic)
                            {
                                this.ApplyRecordToLogic();
                                // A rejected record is neither written nor counted in RecordCount.
                                if (!this._logic.IsTrue()) continue;
                            }

                            // recordIndex is the record's position in the input, not in the
                            // output; isFirstRecord is true until the first record has been
                            // written.
                            this._formatter.WriteOutput(formatterParameters, data, this._level, recordIndex, false, 0 == this._recordCount);
                            this._recordCount++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        if (!this._isBinary) this._textRecordPosition++;
                    }
                }

                if (BaseDataFormatter.OutputFormat.Json == this._outputFormat)
                    this._textWriter.WriteLine((0 < this._recordCount) ? "]" : " null");

                this._formatter.WriteEnd();
            }
            catch (LogicNodeException)
            {
                throw;
            }
            catch (Exception ex)
            {
                if (null != logger) logger.Exception(ex);
                throw;
            }
            finally
            {
                // Runs on success and on failure alike: it keeps the final stream position for
                // uncompressed input, closes the input, and gives the output its record count
                // before closing it.
                if (null != this._dataFileInput)
                {
                    if (!this._isCompressedInput && null != this._dataFileInput.FileObject.ReaderStream) this._filePosition = this._dataFileInput.FileObject.ReaderStream.Position;
                    this._dataFileInput.Close();
                }

                if (null != this._fileOutput)
                {
                    this._fileOutput.CountRecords = this._recordCount;
                    this._fileOutput.Close();
                }
            }
        }

        /// <summary>
        /// Adding a name that is already present just sets it to true again, so no duplicate entry
        /// is created.
        /// </summary>
        public void AddSelectedProperty(string name)
        {
            if (null == name) throw new ArgumentNullException("name");
            if (null == this._hashSelectedProperties) this._hashSelectedProperties = new Dictionary<string, bool>();

            this._hashSelectedProperties[name] = true;
        }

        /// <summary>
        /// A null or empty array does nothing; a null name inside the array makes the dictionary
        /// indexer throw ArgumentNullException.
        /// </summary>
        public void AddSelectedProperties(string[] names)
        {
            if (names == null || names.Length == 0)
                return;

            if (null == this._hashSelectedProperties) this._hashSelectedProperties = new Dictionary<string, bool>();

            foreach (string name in names) { this._hashSelectedProperties[name] = true; }
        }

        public void RemoveSelectedProperty(string name)
        {
            this._hashSelectedProperties?.Remove(name);
        }

        public void RemoveSelectedPropertyAll()
        {
            this._hashSelectedProperties?.Clear();
        }

        /// <summary>
        /// Applies the logic once before any record is read, so a bad variable name fails early as
        /// a LogicNodeException, which ReadFile rethrows without logging.
        /// </summary>
        private void ValidateLogic()
        {
            if (null != this._logic)
            {
                try
                {
                    this.ApplyRecordToLogic();
                }
                catch (Exception ex)
                {
                    throw new LogicNodeException("An invalid variable-name was found in the 'LogicNode'.", ex);
                }
            }
        }

        /// <summary>
        /// Picks a BinaryFile for Binary output and a TextFile for every other format, copies the
        /// settings onto it before OpenWrite, and only then builds the formatter, because the
        /// formatter constructors read the open writer from this reader.
        /// </summary>
        private void PrepareOutput()
        {
            if (this._outputFormat != BaseDataFormatter.OutputFormat.Binary)
                this._fileOutput = new TextFile(this._fileNameOutput, this._isCompressedOutput);
            else
                this._fileOutput = new BinaryFile(this._fileNameOutput, this._isCompressedOutput);

            this._fileOutput.Log = this.Log;
            this._fileOutput.UseMemoryStream = this._useMemoryStreamOutput;
            this._fileOutput.MemoryStreamObject = this._memoryStreamOutput;
            this._fileOutput.WriteToStandardOutput = this._writeToStandardOutput;

            this._fileOutput.OpenWrite();

            TextFile textFile = this._fileOutput as TextFile;
            if (null != textFile) this._textWriter = textFile.Writer;

            this._formatter = this.GetFormatter();
            this._formatter.MaxLevel = this._maxLevel;

            // The formatter decides the starting nesting level that is passed on every WriteOutput
            // call.
            this._level = this._formatter.DefaultLevel;
        }

        /// <summary>
        /// Disposes the files only when called from Dispose(); the flag makes repeated calls do
        /// nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this._isDisposed)
            {
                if (disposing)
                {
                    this._dataFileInput?.Dispose();
                    this._fileOutput?.Dispose();
                }

                this._isDisposed = true;
            }
        }

        /// <summary>
        /// Maps the output format to its formatter; any unlisted value falls back to the Standard
        /// formatter.
        /// </summary>
        private BaseDataFormatter GetFormatter()
        {
            switch (this._outputFormat)
            {
                case BaseDataFormatter.OutputFormat.Delimited:
                    return new DelimitedDataFormatter(this);
                case BaseDataFormatter.OutputFormat.Json:
                    return new JsonDataFormatter(this);
                case BaseDataFormatter.OutputFormat.Binary:
                    return new BinaryDataFormatter(this);
                case BaseDataFormatter.OutputFormat.Standard:
                default:
                    return new StandardDataFormatter(this);
            }
        }
    }

    /// <summary>
    /// Thrown by ReadFile when no input file name has been set.
    /// </summary>
    [Serializable()]
    public class BaseDataReaderException : Exception
    {
        public BaseDataReaderException() : base() { }
        public BaseDataReaderException(string msg) : base(msg) { }
        public BaseDataReaderException(string msg, Exception innerEx) : base(msg, innerEx) { }
    }
}
