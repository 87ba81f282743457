/*
 * Reads records from an input data file, optionally filters each one through a logic tree, and
 * writes the records it keeps to an output file as standard text, delimited text, JSON or binary.
 * ReadFile drives a run in a fixed order. PrepareInput calls the subclass's Load, then opens the
 * input and seeks or skips to the start position. ValidateLogic makes a trial logic call,
 * PrepareOutput opens the output and picks a formatter, and OutputHeader writes the header before
 * the record loop starts. The finally block records the input position and closes both files.
 * Settings made through the properties before ReadFile are shared by all these steps, and each
 * formatter is handed this reader instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Shared;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Data
{
	/// <summary>
	/// Subclasses supply Load, which must set DataFileInput, and ApplyRecordToLogic, which is
	/// called before each Logic.IsTrue() test and once more during validation.
	/// </summary>
	public abstract class BaseDataReader : IDisposable
	{
		/// <summary>
		/// Appended to the input name when no output name is given, so "data.bin" becomes
		/// "data.bin.out".
		/// </summary>
		public const string DefaultOutputFileExtension = ".out";

		/// <summary>
		/// The matching setters pass new values through these limits.
		/// </summary>
		public static readonly ConfigParameterIntegerLimits FilePositionStartLimits = new ConfigParameterIntegerLimits(0, 0, Int64.MaxValue);
		/// <summary>
		/// An end index of 0 means no upper bound: ReadFile only stops early when the end is
		/// non-zero.
		/// </summary>
		public static readonly ConfigParameterIntegerLimits RecordIndexEndLimits = new ConfigParameterIntegerLimits(0, 0, Int32.MaxValue);
		/// <summary>
		/// Record indexes are 1-based: the first record read gets index 1.
		/// </summary>
		public static readonly ConfigParameterIntegerLimits RecordIndexStartLimits = new ConfigParameterIntegerLimits(1, 1, Int32.MaxValue);
		public static readonly ConfigParameterIntegerLimits TextRecordPositionStartLimits = new ConfigParameterIntegerLimits(0, 0, Int32.MaxValue);

		const bool _isBinaryDefault = true;
		const bool _isCompressedInputDefault = false;
		const bool _isCompressedOutputDefault = false;
		const char _outputDelimiterDefault = ',';
		const char _outputEscaperDefault = '"';
		const bool _skipHeaderOutputDefault = false;
		const bool _sortPropertiesDefault = false;
		const byte _recordSeparatorBinaryDefault = 0x0A;
		const string _recordSeparatorTextDefault = "\n";
		const int _recordIndexEndDefault = 0;
		const int _recordIndexStartDefault = 1;

		BaseDataFile _dataFileInput;
		BaseDataFormatter _formatter;
		BaseDataFormatter.OutputFormat _outputFormat;
		BaseFile _fileOutput;

		bool _includeSelectedProperties = true;
		bool _isBinary = _isBinaryDefault;
		bool _isCompressedInput = _isCompressedInputDefault;
		bool _isCompressedOutput = _isCompressedOutputDefault;
		bool _isDisposed;
		bool _skipHeaderOutput = _skipHeaderOutputDefault;
		bool _sortProperties = _sortPropertiesDefault;
		bool _useMemoryStreamInput = false;
		bool _useMemoryStreamOutput = false;
		bool _writeToStandardOutput = false;
		byte _recordSeparatorBinary = _recordSeparatorBinaryDefault;

		char _textFieldEscaper = _outputEscaperDefault;
		char _textFieldSeparator = _outputDelimiterDefault;
		/// <summary>
		/// Nesting level passed to the formatter; reset to 0 per run, then taken from the
		/// formatter's DefaultLevel in PrepareOutput.
		/// </summary>
		int _level;
		int _maxLevel = BaseDataFormatter.ParameterMaxLevelLimits.DefaultInt;
		int _memoryStreamInitialCapacityInput = BaseFile.MemoryStreamInitialCapacityLimits.DefaultInt;
		int _memoryStreamInitialCapacityOutput = BaseFile.MemoryStreamInitialCapacityLimits.DefaultInt;
		/// <summary>
		/// Counts records actually written, not records read; a zero value also tells the formatter
		/// that the record it is given is the first one written.
		/// </summary>
		int _recordCount;
		int _recordIndexEnd = _recordIndexEndDefault;
		int _recordIndexStart = _recordIndexStartDefault;
		/// <summary>
		/// Counts text records consumed, including ones skipped at the start, ones before
		/// RecordIndexStart and ones rejected by the logic.
		/// </summary>
		int _textRecordPosition;
		int _textRecordPositionStart;

		/// <summary>
		/// Byte offset of the input, taken after the initial seek and again when the run ends; left
		/// at 0 for compressed input.
		/// </summary>
		long _filePosition;
		long _filePositionStart;

		Logger _log;

		MemoryStream _memoryStreamInput;
		MemoryStream _memoryStreamOutput;

		string _fileNameInput;
		string _fileNameOutput;
		string _recordSeparatorText = _recordSeparatorTextDefault;

		protected LogicNode _logic;

		TextWriter _textWriter;

		byte _dataVersion = 1;

		Dictionary<string,bool> _hashSelectedProperties = new Dictionary<string, bool>();

		public BaseDataFile DataFileInput
		{
			get
			{
				return _dataFileInput ;
			}
			protected set
			{
				_dataFileInput = value;
			}
		}

		/// <summary>
		/// Delegates to the input file object, so reading it before Load has set DataFileInput
		/// throws a NullReferenceException.
		/// </summary>
		public BaseDataFormatterParameters DataFormatterParameters
		{
			get
			{
				return _dataFileInput.DataFormatterParameters ;
			}
			protected set
			{
				_dataFileInput.DataFormatterParameters = value;
			}
		}

		public byte DataVersion
		{
			get
			{
				return _dataVersion;
			}

			set
			{
				_dataVersion = BaseVersionedData.VersionLimits.Validate(value);
			}
		}

		public Object Data
		{
			get
			{
				return _dataFileInput.Data ;
			}
			protected set
			{
				_dataFileInput.Data = value;
			}
		}

		public string FileNameInput
		{
			get
			{
				return _fileNameInput;
			}
			set
			{
				_fileNameInput = value;
			}
		}

		public string FileNameOutput
		{
			get
			{
				return _fileNameOutput;
			}
			set
			{
				_fileNameOutput = value;
			}
		}

		public BaseFile FileOutput
		{
			get
			{
				return _fileOutput;
			}
		}

		public long FilePosition
		{
			get
			{
				return _filePosition;
			}
		}

		public long FilePositionStart
		{
			get
			{
				return _filePositionStart;
			}

			set
			{
				// Only used when the input is not compressed, because PrepareInput seeks by bytes.
				_filePositionStart = FilePositionStartLimits.Validate(value);
			}
		}

		public Object Header
		{
			get
			{
				return _dataFileInput.Header;
			}
			protected set
			{
				_dataFileInput.Header = value;
			}
		}

		public BaseDataFormatterParameters HeaderFormatterParameters
		{
			get
			{
				return _dataFileInput.HeaderFormatterParameters;
			}
			protected set
			{
				_dataFileInput.HeaderFormatterParameters = value;
			}
		}

		public bool IncludeSelectedProperties
		{
			get
			{
				return _includeSelectedProperties;
			}

			set
			{
				_includeSelectedProperties = value;
			}
		}

		public bool IsBinary
		{
			get
			{
				return _isBinary;
			}
			set
			{
				_isBinary = value;
			}
		}

		public bool IsCompressedInput
		{
			get
			{
				return _isCompressedInput;
			}
			set
			{
				_isCompressedInput = value;
			}
		}

		public bool IsCompressedOutput
		{
			get
			{
				return _isCompressedOutput;
			}
			set
			{
				_isCompressedOutput = value;
			}
		}

		public Logger Log
		{
			get
			{
				return _log;
			}
			set
			{
				_log = value;
			}
		}

		public LogicNode Logic
		{
			get
			{
				return _logic;
			}
			set
			{
				_logic = value;
			}
		}

		public int MaxLevel
		{
			get
			{
				return _maxLevel;
			}

			set
			{
				_maxLevel = BaseDataFormatter.ParameterMaxLevelLimits.Validate(value);
			}
		}

		public MemoryStream MemoryStreamInput
		{
			get
			{
				return _memoryStreamInput ;
			}
			set
			{
				_memoryStreamInput = value;
			}
		}

		public MemoryStream MemoryStreamOutput
		{
			get
			{
				return _memoryStreamOutput ;
			}
			set
			{
				_memoryStreamOutput = value;
			}
		}

		public int MemoryStreamInitialCapacityInput
		{
			get
			{
				return _memoryStreamInitialCapacityInput;
			}

			set
			{
				_memoryStreamInitialCapacityInput = BaseFile.MemoryStreamInitialCapacityLimits.Validate(value);
			}
		}

		public int MemoryStreamInitialCapacityOutput
		{
			get
			{
				return _memoryStreamInitialCapacityOutput;
			}

			set
			{
				_memoryStreamInitialCapacityOutput = BaseFile.MemoryStreamInitialCapacityLimits.Validate(value);
			}
		}

		public BaseDataFormatter.OutputFormat OutputFormat
		{
			get
			{
				return _outputFormat;
			}
			set
			{
				_outputFormat = value;
			}
		}

		public int RecordCount
		{
			get
			{
				return _recordCount;
			}
		}

		public int RecordIndexEnd
		{
			get
			{
				return _recordIndexEnd;
			}
			set
			{
				_recordIndexEnd = RecordIndexEndLimits.Validate(value);
			}
		}

		public int RecordIndexStart
		{
			get
			{
				return _recordIndexStart;
			}
			set
			{
				_recordIndexStart = RecordIndexStartLimits.Validate(value);
			}
		}

		public byte RecordSeparatorBinary
		{
			get
			{
				return _recordSeparatorBinary;
			}

			set
			{
				_recordSeparatorBinary = value;
			}
		}

		public string RecordSeparatorText
		{
			get
			{
				return _recordSeparatorText;
			}

			set
			{
				_recordSeparatorText = value;
			}
		}

		/// <summary>
		/// Returns the live dictionary, not a copy; names added through the Add methods map to
		/// true.
		/// </summary>
		public Dictionary<string, bool> SelectedProperties
		{
			get
			{
				return _hashSelectedProperties ;
			}
		}

		public bool SkipHeaderOutput
		{
			get
			{
				return _skipHeaderOutput;
			}
			set
			{
				_skipHeaderOutput = value;
			}
		}

		public bool SortProperties
		{
			get
			{
				return _sortProperties;
			}

			set
			{
				_sortProperties = value;
			}
		}

		public char TextFieldEscaper
		{
			get
			{
				return _textFieldEscaper;
			}
			set
			{
				_textFieldEscaper = value;
			}
		}

		public char TextFieldSeparator
		{
			get
			{
				return _textFieldSeparator;
			}
			set
			{
				_textFieldSeparator = value;
			}
		}

		public int TextRecordPosition
		{
			get
			{
				return _textRecordPosition;
			}
		}

		public int TextRecordPositionStart
		{
			get
			{
				return _textRecordPositionStart;
			}

			set
			{
				_textRecordPositionStart = TextRecordPositionStartLimits.Validate(value);
			}
		}

		internal BinaryFile BinaryFileOutput
		{
			get
			{
				return _fileOutput as BinaryFile;
			}
		}

		/// <summary>
		/// Null when there is no output yet or the output is binary.
		/// </summary>
		internal TextFile TextFileObject
		{
			get
			{
				if (_fileOutput == null)
				{
					return null;
				}

				return _fileOutput as TextFile;
			}
		}

		/// <summary>
		/// Assigned in PrepareOutput only when the output is a text file.
		/// </summary>
		internal TextWriter TextWriterObject
		{
			get
			{
				return _textWriter;
			}
		}

		public bool UseMemoryStreamInput
		{
			get
			{
				return _useMemoryStreamInput;
			}

			set
			{
				_useMemoryStreamInput = value;
			}
		}

		public bool UseMemoryStreamOutput
		{
			get
			{
				return _useMemoryStreamOutput;
			}

			set
			{
				_useMemoryStreamOutput = value;
			}
		}

		public bool WriteToStandardOutput
		{
			get
			{
				return _writeToStandardOutput;
			}

			set
			{
				_writeToStandardOutput = value;
			}
		}

		protected BaseDataReader()
		{
		}

		/// <summary>
		/// Runs Dispose(false), which marks the reader disposed without touching the file objects.
		/// </summary>
		~BaseDataReader()
		{
			Dispose(false);
		}

		/// <summary>
		/// PrepareInput dereferences DataFileInput straight after this call, so an implementation
		/// must create it here.
		/// </summary>
		public abstract void Load();

		public abstract void ApplyRecordToLogic();

		public void Dispose()
		{
			Dispose(true);
			
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// A byte seek is used only for uncompressed input with a positive FilePositionStart.
		/// Otherwise a positive TextRecordPositionStart makes it read and discard that many text
		/// records. For example, a start of 3 on a two-record file counts 2 and stops once IsEOF
		/// reports true after a read, because that read is not counted.
		/// </summary>
		protected virtual void PrepareInput()
		{
			Load();

			_dataFileInput.Name = _fileNameInput;
			_dataFileInput.Log = Log;
			_dataFileInput.OpenRead();
			
			if (false == _isCompressedInput && 0 < _filePositionStart)
			{
				// FilePosition takes the offset Seek returns.
				_filePosition = _dataFileInput.FileObject.ReaderStream.Seek(_filePositionStart, SeekOrigin.Begin);
			}
			else if (0 < _textRecordPositionStart)
			{
				TextFile file = _dataFileInput.FileObject as TextFile;
				if (file != null)
				{
					for (int i=0; i<_textRecordPositionStart; i++)
					{
						file.ReadNextRecord();
						if (file.IsEOF)
						{
							break;
						}
						_textRecordPosition++;
					}
				}
			}
		}

		/// <summary>
		/// WriteStart is always called, even when the header is null or skipped. In JSON the header
		/// goes under a "Header" key followed by a comma, so the "Data" key written by ReadFile can
		/// follow. Delimited and binary output get no extra separators.
		/// </summary>
		protected virtual void OutputHeader()
		{
			_formatter.WriteStart();

			Object header = Header;
			BaseDataFormatterParameters hfp = HeaderFormatterParameters;

			if (null != header && false == _skipHeaderOutput)
			{
				switch (_outputFormat)
				{
					case BaseDataFormatter.OutputFormat.Json:
						_textWriter.Write("  \"Header\" :");
						_formatter.WriteOutput(hfp, header,  _level, 1, true, true);
						_textWriter.WriteLine(",");
						break;
					case BaseDataFormatter.OutputFormat.Standard:
						_formatter.WriteOutput(hfp, header,  _level, 1, true, true);
						_textWriter.WriteLine();
						break;
					case BaseDataFormatter.OutputFormat.Delimited:
					case BaseDataFormatter.OutputFormat.Binary:
						_formatter.WriteOutput(hfp, header,  _level, 1, true, true);
						break;
				}
			}
		}

		/// <summary>
		/// The output name is always reset to the input name plus ".out", replacing any earlier
		/// output name.
		/// </summary>
		public void ReadFile(string fileNameInput)
		{
			_fileNameInput  = fileNameInput;
			_fileNameOutput = fileNameInput + DefaultOutputFileExtension;

			ReadFile();
		}
		
		public void ReadFile(string fileNameInput, string fileNameOutput)
		{
			_fileNameInput  = fileNameInput;
			_fileNameOutput = fileNameOutput;

			ReadFile();
		}

		/// <summary>
		/// Requires FileNameInput; a missing output name defaults to the input name plus ".out".
		/// Every record read raises recordIndex, and only records from RecordIndexStart to
		/// RecordIndexEnd are tested and written. For example, with start 3 and end 5, records 1
		/// and 2 are skipped, 3 to 5 are processed, and the loop breaks on reading record 6.
		/// </summary>
		public void ReadFile()
		{
			BaseDataFormatterParameters dfp = null;
			Logger log = Log;
			int recordIndex = 0;
			Object data = null;

			if (null == _fileNameInput)
			{
				throw new BaseDataReaderException("No 'FileNameInput' was specified.");
			}

			if (null == _fileNameOutput)
			{
				_fileNameOutput = _fileNameInput + DefaultOutputFileExtension;
			}

			// Clears per-run state so one reader can run ReadFile more than once.
			_recordCount = 0;
			_filePosition = 0;
			_formatter = null;
			_level = 0;
			_textRecordPosition = 0;

			try
			{
				PrepareInput();

				ValidateLogic();

				PrepareOutput();

				OutputHeader();

				if (BaseDataFormatter.OutputFormat.Json == _outputFormat)
				{
					_textWriter.Write("  \"Data\" :");
				}

				// Fetched once before the loop, so the same Data object reference goes to the
				// formatter for every record.
				dfp = DataFormatterParameters;
				data = Data;

				while (_dataFileInput.ReadRecord())
				{
					if (_recordIndexStart <= ++recordIndex)
					{
						if ((0 != _recordIndexEnd) && (recordIndex > _recordIndexEnd))
						{
							break;
						}

						if (false == _isBinary)
						{
							_textRecordPosition++;
						}

						if (null != _logic)
						{
							ApplyRecordToLogic();
							// A rejected record is not written and not counted in RecordCount, but
							// it still uses up an index and a text position.
							if (false == _logic.IsTrue())
							{
								continue;
							}
						}

						_formatter.WriteOutput(dfp, data, _level, recordIndex, false, 0 == _recordCount);

						_recordCount++;
					}
					else if (false == _isBinary)
					{
						_textRecordPosition++;
					}
				}

				// The JSON "Data" value is closed with a bracket only if some record was written;
				// otherwise it is written as null.
				if (BaseDataFormatter.OutputFormat.Json == _outputFormat)
				{
					if (0 < _recordCount)
					{
						_textWriter.WriteLine("]");
					}
					else
					{
						_textWriter.WriteLine(" null");
					}
				}

				_formatter.WriteEnd();

				return;
			}
			catch (LogicNodeException)
			{
				throw;
			}
			catch (Exception ex)
			{
				if (null != log)
				{
					log.Exception(ex);
				}

				throw;
			}
			finally
			{
				if (null != _dataFileInput)
				{
					// The final position is read before Close, and only for uncompressed input.
					if (false == _isCompressedInput && null != _dataFileInput.FileObject && null != _dataFileInput.FileObject.ReaderStream)
					{
						_filePosition = _dataFileInput.FileObject.ReaderStream.Position;
					}

					_dataFileInput.Close();
				}

				if (null != _fileOutput)
				{
					// The output learns the written-record count before it is closed.
					_fileOutput.CountRecords = _recordCount;
					_fileOutput.Close();
				}
			}
		}

		/// <summary>
		/// A null name throws; adding a name again just keeps it mapped to true.
		/// </summary>
		public void AddSelectedProperty(String name)
		{
			if (null == name)
			{
				throw new ArgumentNullException("name");
			}

			if (null == _hashSelectedProperties)
			{
				_hashSelectedProperties = new Dictionary<string, bool>();
			}

			_hashSelectedProperties[name] = true;
		}

		/// <summary>
		/// A null or empty array does nothing; a null element makes the dictionary indexer throw
		/// after the earlier names have been added.
		/// </summary>
		public void AddSelectedProperties(String[] names)
		{
			if ((null == names) || (0 == names.Length))
			{
				return;
			}

			if (_hashSelectedProperties == null)
			{
				_hashSelectedProperties = new Dictionary<string, bool>();
			}

			foreach (String name in names)
			{
				_hashSelectedProperties[name] = true;
			}
		}

		/// <summary>
		/// Removing a name that is absent does nothing.
		/// </summary>
		public void RemoveSelectedProperty(String name)
		{
			if (null != _hashSelectedProperties)
			{
				_hashSelectedProperties.Remove(name);
			}
		}

		public void RemoveSelectedPropertyAll()
		{
			if (null != _hashSelectedProperties)
			{
				_hashSelectedProperties.Clear();
			}
		}

		/// <summary>
		/// Calls ApplyRecordToLogic once before any record is read, so a failure shows up before
		/// output is created. Any exception is wrapped in a LogicNodeException.
		/// </summary>
		private void ValidateLogic()
		{
			if (null != _logic)
			{
				try
				{
					ApplyRecordToLogic();					
				}
				catch (Exception ex)
				{
					throw new LogicNodeException("An invalid variable-name was found in the 'LogicNode'.", ex);
				}
			}
		}

		/// <summary>
		/// Only the Binary format gets a binary file; every other format writes text. The output
		/// options are copied onto the file before OpenWrite. The formatter is created after the
		/// file is open, and its DefaultLevel becomes the starting level for the header and the
		/// records.
		/// </summary>
		private void PrepareOutput()
		{
			if (BaseDataFormatter.OutputFormat.Binary == _outputFormat)
			{
				_fileOutput = new BinaryFile(_fileNameOutput, _isCompressedOutput);
			}
			else
			{
				_fileOutput = new TextFile(_fileNameOutput, _isCompressedOutput);
			}

			_fileOutput.Log = Log;
			_fileOutput.UseMemoryStream = _useMemoryStreamOutput;
			_fileOutput.MemoryStreamObject = _memoryStreamOutput;
			_fileOutput.WriteToStandardOutput = _writeToStandardOutput;
			
			_fileOutput.OpenWrite();

			TextFile textFileOutput = _fileOutput as TextFile;
			if (null != textFileOutput)
			{
				_textWriter = textFileOutput.Writer;
			}

			_formatter = GetFormatter();
			_formatter.MaxLevel = _maxLevel;
			_level = _formatter.DefaultLevel;
		}

		/// <summary>
		/// Standard, and any value not listed, falls back to StandardDataFormatter.
		/// </summary>
		private BaseDataFormatter GetFormatter()
		{
			switch (_outputFormat)
			{
				case BaseDataFormatter.OutputFormat.Delimited:
					return new DelimitedDataFormatter(this);
				case BaseDataFormatter.OutputFormat.Json:
					return new JsonDataFormatter(this);
				case BaseDataFormatter.OutputFormat.Binary:
					return new BinaryDataFormatter(this);
			}

			return new StandardDataFormatter(this);
		}

		/// <summary>
		/// The file objects are disposed only when called from Dispose(); the flag makes later
		/// calls do nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				if (disposing)
				{
					if (_dataFileInput != null)
						_dataFileInput.Dispose();

					if (_fileOutput != null)
						_fileOutput.Dispose();
				}

				_isDisposed = true;
			}
		}
	}
}
