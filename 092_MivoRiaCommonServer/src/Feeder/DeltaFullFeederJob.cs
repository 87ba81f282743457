/*
 * Runs a feeder job in one of two modes chosen by UseConnection, around timestamped full and delta
 * files named from FileName. Without a connection it copies new files from the input directory
 * into the working directory and picks the newest full file plus newer, unread deltas. It then
 * passes them to the derived class through DoWorkReadingFull and DoWorkReadingDelta, raising
 * events before and after. With a connection it decides whether a full or delta write is due from
 * the run frequencies and last feed times, names the output file from CurrentFeedTimeUtc, and
 * calls DoWorkWriting. Both modes record metrics in separate delta and full caches and delete aged
 * files. FileName must be set before any of this, because every search pattern and regex is
 * derived from the first non-null value it receives.
 */
#region using

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Data;
using MivoRia.Common.Core.Extension;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Runtime;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

#endregion

namespace MivoRia.Common.Server.Feeder
{
	/// <summary>
	/// This abstract class provides common functionality
	/// to distinct feeder job threads that can overwrite
	/// the definitions of potentially unique class-specific abstract methods.
	/// </summary>
	public abstract class DeltaFullFeederJob: FeederJob
	{
		public const string ClassName = nameof(DeltaFullFeederJob);
		/// <summary>
		/// These labels go between the base file name and the timestamp, so "orders.csv" yields
		/// "orders_delta_&lt;stamp&gt;.csv" and "orders_full_&lt;stamp&gt;.csv".
		/// </summary>
		protected const string LabelDelta = "delta";
		protected const string LabelFull = "full";
		/// <summary>_lightweight</summary>
		protected const string LabelLightweight = "_lightweight";
		/// <summary>_Pop</summary>
		protected const string LabelPopulation = "_Pop";
		protected readonly static DateTime ChangeDateMin = new DateTime(2008, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		/// <summary>
		/// Default and minimum are both ChangeDateMin; the maximum is DateTime.UtcNow taken once,
		/// when the type is initialized, and does not move forward while the process runs.
		/// </summary>
		protected readonly static ConfigParameterDateTimeLimits ChangeDateLimits = new ConfigParameterDateTimeLimits(ChangeDateMin, ChangeDateMin, DateTime.UtcNow);

		#region parameters

		// hard coded here for now:
		protected static readonly ConfigParameterIntegerLimits RunFreqSecFullLimits			= new ConfigParameterIntegerLimits(DefaultSec_Full_24Hour,	RunFreqSec_Full_Min_1Hour,     RunFreqSec_Full_Max_1Week);
		// more limited options for now:
		protected static readonly ConfigParameterIntegerLimits RunFreqSecDeltaLimits		= new ConfigParameterIntegerLimits(DefaultSec_Delta_5Minute,RunFreqSec_Delta_Min_1Minute, RunFreqSec_Delta_Max_1Hour);
		/// <summary>
		/// Same range as RunFreqSecDeltaLimits but with a shorter default.
		/// </summary>
		protected static readonly ConfigParameterIntegerLimits RunFreqSecDeltaLimitsHighPriority = new ConfigParameterIntegerLimits(DefaultSec_Delta_2Minute, RunFreqSec_Delta_Min_1Minute, RunFreqSec_Delta_Max_1Hour);
		/// <summary>
		/// The same constant serves as both default and minimum, so a read frequency cannot be set
		/// below its default.
		/// </summary>
		protected static readonly ConfigParameterIntegerLimits RunFreqSecReadLimitsHighPriority  = new ConfigParameterIntegerLimits(DefaultSec_Read_15Seconds, DefaultSec_Read_15Seconds, RunFreqSec_Delta_Max_1Hour);

		/// <summary>
		/// Subfolder created beside a rejected file, under that file's own directory;
		/// DeleteOldFilesReadRejected cleans it in the working directory.
		/// </summary>
		protected const string RejectedFolder								= "rejected";
		/// <summary>
		/// Age in days, measured by last write time, after which DeleteOldFilesReadRejected removes
		/// a rejected file.
		/// </summary>
		protected const int	   MaxDaysToKeepRejectedFiles					= 90;

		/// <summary>
		/// Parameter-name templates; string.Format fills {0} with a per-job label, e.g.
		/// "RunFreqSecDelta{0}" with "Orders" gives "RunFreqSecDeltaOrders".
		/// </summary>
		protected const string ParameterLastDeltaFeedUtcFormat				= "LastDeltaFeed{0}Utc";
		protected const string ParameterLastFullFeedUtcFormat				= "LastFullFeed{0}Utc";
		protected const string ParameterRunFreqSecDeltaFormat				= "RunFreqSecDelta{0}";
		protected const string ParameterRunFreqSecFullFormat				= "RunFreqSecFull{0}";
		protected const string ParameterRunFreqSecReadFormat				= "RunFreqSecRead{0}";
		protected const string ParameterMaxChangeDatePrevUtcFormat			= "MaxChangeDatePrev{0}Utc";

		/// <summary>
		/// Description templates paired one-to-one with the name templates above.
		/// </summary>
		protected const string ParameterLastDeltaFeedUtcFormatDescription	= "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.";
		protected const string ParameterLastFullFeedUtcFormatDescription	= "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.";
		protected const string ParameterRunFreqSecDeltaFormatDescription	= "Specifies the frequency for running the delta feed for the {0}.";
		protected const string ParameterRunFreqSecReadFormatDescription		= "Specifies the frequency for running the read feed for the {0}.";
		protected const string ParameterRunFreqSecFullFormatDescription		= "Specifies the frequency for running the full feed for the {0}.";
		protected const string ParameterMaxChangeDatePrevUtcFormatDescription =
				"Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.";
		#endregion

		#region @Feeds parameters 

		private const string ParameterBackwardsBufferSec				= "DeltaFullFeederJobBackwardsBufferSec";
		private const string ParameterBackwardsBufferSecDescription		= "Specifies the number of seconds to look backwards from the previous max change date during delta writes";
		/// <summary>
		/// Default 5, minimum 1, maximum 60 seconds, in the same default/min/max order as the
		/// run-frequency limits.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterBackwardsBufferSecLimits = new ConfigParameterIntegerLimits(5, 1, 60);
		/// <summary>
		/// Static, so a value set through AddParameters applies to every delta/full job in the
		/// process at once.
		/// </summary>
		private static int _deltaFeedBackwardsBufferSec					= ParameterBackwardsBufferSecLimits.DefaultInt;
		
		private const string ParameterFutureBufferSec					= "DeltaFullFeederJobFutureBufferSec";
		private const string ParameterFutureBufferSecDescription		= "Specifies the number of seconds in the future from the previous max change date during delta writes";
		/// <summary>
		/// Default 7200 seconds (two hours), allowed from 300 up to 86400 seconds (one day).
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterFutureBufferSecLimits = new ConfigParameterIntegerLimits(7200, 300, 86400);
		private static int _deltaFeedFutureBufferSec					= ParameterFutureBufferSecLimits.DefaultInt;
		
		private const string ParameterAssociatedObjectsOptimizedQueryEnabled = "DeltaFullFeederJobAssociatedObjectsOptimizedQueryEnabled";
		private const string ParameterAssociatedObjectsOptimizedQueryEnabledDescription = "Specifies whether to use optimized associated object queryies.";
		private const bool ParameterAssociatedObjectsOptimizedQueryEnabledDefault = true;
		/// <summary>
		/// Static like the buffer fields; only read back through
		/// AssociatedObjectsOptimizedQueryEnabled.
		/// </summary>
		private static bool _associatedObjectsOptimizedQueryEnabled		= ParameterAssociatedObjectsOptimizedQueryEnabledDefault;

		#endregion

		#region runtime members

		/// <summary>
		/// True while the current run handles a delta rather than a full feed. It selects the
		/// metric list in AddCachedMetric and the name format in UpdateFileName. DoWork and
		/// DoWorkReading assign the field directly, which skips the UpdateFileName call in the
		/// CurrentIsDelta setter.
		/// </summary>
		private bool _currentIsDelta;
		/// <summary>
		/// Delta metrics are kept apart from the full metrics held in the base _cachedMetrics; both
		/// are built in CreateCachedMetrics and must exist before Initialize or Terminate run.
		/// </summary>
		protected ListJob<FeederMetric> _cachedMetricsDelta;
		private DateTime _lastFullFeedUtc;
		private DateTime _lastDeltaFeedUtc;
		/// <summary>
		/// DateTime.MinValue means no previous change date is known, which alone makes
		/// IsReadyForFullWrite true.
		/// </summary>
		private DateTime _maxChangeDatePrevUtc;
		/// <summary>
		/// Newest timestamp among the files chosen by MoveFromInputToWorking, including deltas
		/// already read; it is reset to MinValue on every call and stored in the read metric.
		/// </summary>
		private DateTime _maxNewFeederTimeUtc;
		private int _runFreqSecDelta					= RunFreqSecDeltaLimits.DefaultInt;
		private int _runFreqSecFull						= RunFreqSecFullLimits.DefaultInt;
		/// <summary>
		/// Captures the 14-digit timestamp of this job's delta files; built once in the FileName
		/// setter.
		/// </summary>
		private Regex _regexFilePatternDelta;
		private Regex _regexFilePatternFull;
		/// <summary>
		/// Path of the last full file read successfully; MoveFromInputToWorking uses it to avoid
		/// loading the same full file twice.
		/// </summary>
		private string _currentFileFull;
		/// <summary>
		/// Path of the last delta file that DoWorkReadingDelta accepted.
		/// </summary>
		private string _currentFileDelta;
		
		private string _fileFormatDelta;				// delta file output format
		private string _fileFormatFull;					// full file output format
		private string _filePatternDelta;				// delta file read search pattern
		private string _filePatternFull;				// full file read search pattern
		private string _filePatternDeltaLightweight;	// delta file read search pattern - 'lightweight' files are 'helper' files that contain a snapshot of populated keys to an associated data object
		private string _filePatternFullLightweight;		// full file read search pattern  - 'lightweight' files are 'helper' files that contain a snapshot of populated keys to an associated data object
		private string _filePatternDeltaPopulation;		// delta file read search pattern - population files
		private string _filePatternFullPopulation;		// full file read search pattern  - population files
		/// <summary>
		/// Set by MoveFromInputToWorking, consumed and cleared by DoWorkReading; null means this
		/// run has no full file.
		/// </summary>
		private string _newWorkingFullFile;				// the latest full file that should be read
		/// <summary>
		/// Filled by MoveFromInputToWorking and cleared by both MoveFromInputToWorking and
		/// DoWorkReading once processed.
		/// </summary>
		private List<string> _listNewWorkingDeltaFiles	= new List<string>();				// a collection of delta files that should be read
		/// <summary>
		/// Guards _lastFullFeedUtc only when accessed through LastFullFeedUtc; direct reads of the
		/// field skip it.
		/// </summary>
		private object _lockLastFullFeed				= new object();
		/// <summary>
		/// Keyed by the timestamp parsed from the name, not by path, so two delta files with the
		/// same stamp count as one. It is cleared only when a new full file is chosen, because
		/// deltas are tracked relative to the current full base.
		/// </summary>
		private HashSet<DateTime> SetReadDeltaFiles { get; set; } = new HashSet<DateTime>();// the set of delta files already read
		// Counts number of bytes in this iteration.
		private long _newFileBytes;

		#endregion

		#region constructors and destructors

		protected DeltaFullFeederJob(bool useConnection, string fileName)
		:this(useConnection, false, fileName, null)
		{
		}

		protected DeltaFullFeederJob(bool useConnection, string fileName, string dirName)
		:this(useConnection, false, fileName, dirName)
		{
		}

		protected DeltaFullFeederJob(bool useConnection, bool useConnectionWithDictionary, string fileName)
		:this(useConnection, useConnectionWithDictionary, fileName, null)
		{
		}

		/// <summary>
		/// Every other constructor chains here, defaulting useConnectionWithDictionary to false and
		/// dirName to null.
		/// </summary>
		protected DeltaFullFeederJob(bool useConnection, bool useConnectionWithDictionary, string fileName, string dirName)
		:base(useConnection, useConnectionWithDictionary, fileName, dirName)
		{
		}

		#endregion

		#region abstract methods

		/// <summary>
		/// Reads NewWorkingFullFile. Returning false or throwing marks the read as failed, and a
		/// throw also moves the file to the rejected folder.
		/// </summary>
		protected abstract bool DoWorkReadingFull();

		/// <summary>
		/// Called once for each new delta path, in the order GetMostRecentFiles returned them. A
		/// false return fails the run without rejecting the file.
		/// </summary>
		protected abstract bool DoWorkReadingDelta(string deltaWorkingFile);

		#endregion

		#region statics, delta feed parameters

		/// <summary>
		/// Registers the '@Feeds' parameters shared by all delta/full feeder jobs.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters)
		{
			// The callbacks write the static fields, so the settings take effect for all jobs as
			// soon as the container applies them.
			parameters.Add(new IntConfigParameter(ParameterBackwardsBufferSec, ParameterBackwardsBufferSecDescription, ParameterBackwardsBufferSecLimits, (value) => { _deltaFeedBackwardsBufferSec = value; } ));
			parameters.Add(new IntConfigParameter(ParameterFutureBufferSec, ParameterFutureBufferSecDescription, ParameterFutureBufferSecLimits, (value) => { _deltaFeedFutureBufferSec = value; } ));

			parameters.Add(new BoolConfigParameter(ParameterAssociatedObjectsOptimizedQueryEnabled, ParameterAssociatedObjectsOptimizedQueryEnabledDescription, ParameterAssociatedObjectsOptimizedQueryEnabledDefault, (value) => { _associatedObjectsOptimizedQueryEnabled = value; } ));
		}

		#endregion

		#region statics

		/// <summary>
		/// Takes a FileName and converts it into a feeder file name (either delta or full)
		/// </summary>
		public static string GetFileFormat(string fileName, bool isDelta)
		{
			// E.g. "orders.csv" with isDelta true gives "orders_delta_{0}.csv". The escaped {{0}}
			// survives as a placeholder that GetFeederFileName fills with the timestamp. The name
			// splits at the first '.', so a name without one makes Substring(0, -1) throw
			// ArgumentOutOfRangeException.
			return GetFormat(fileName, isDelta, "{0}_{1}_{{0}}{2}");
		}

		/// <summary>
		/// Takes a FileName and converts it into a
		/// feeder file name (either delta or full) search pattern
		/// </summary>
		public static string GetFilePattern(string fileName, bool isDelta)
		{
			// Fourteen '?' wildcards stand for the timestamp, e.g.
			// "orders_full_??????????????.csv" for Directory.GetFiles.
			return GetFormat(fileName, isDelta, "{0}_{1}_??????????????{2}");
		}

		public static string GetLightweightFilePattern(string fileName, bool isDelta)
		{
			string filePattern = GetFilePattern(fileName, isDelta);
			int pos = filePattern.IndexOf('.');
			// Inserts "_lightweight" before the first '.', e.g.
			// "orders_delta_??????????????_lightweight.csv".
			return filePattern.Substring(0, pos) + LabelLightweight + filePattern.Substring(pos);
		}

		/// <summary>
		/// A special-case of 'lightweight' files
		/// </summary>
		public static string GetPopulationFilePattern(string fileName, bool isDelta)
		{
			string filePattern = GetFilePattern(fileName, isDelta);
			int pos = filePattern.IndexOf('.');
			// Adds "_Pop" plus a '*' wildcard before the first '.', e.g.
			// "orders_full_??????????????_Pop*.csv", so any population suffix matches.
			return filePattern.Substring(0, pos) + LabelPopulation + '*' + filePattern.Substring(pos);
		}

		public static Regex GetRegexFilePattern(string fileName, bool isDelta)
		{
			int pos			= fileName.IndexOf('.');
			// Group 1 captures exactly 14 digits. The base name and extension are inserted without
			// escaping, so the '.' of ".csv" is a regex wildcard here. The leading ".*" lets full
			// paths match.
			Regex regex		= new Regex(
				string.Format(CultureInfo.InvariantCulture, @"^.*{0}_{1}_(\d{{14}}){2}", fileName.Substring(0, pos), isDelta ? LabelDelta : LabelFull, fileName.Substring(pos)),
				RegexOptions.IgnoreCase);
			return regex;
		}

		public static DateTime GetDateTimeFromDeltaFullFileName(string fileName)
		{
			DateTime result	= DateTime.MinValue;
			// Unlike the per-job regexes, this shared pattern accepts either label and 14 to 17
			// digits. DateTime.MinValue is returned when nothing matches.
			Match match		= RegexFeederFilePattern.Match(fileName);
			if (match.Success)
			{
				result = DateTimeUtility.ConvertStringToDateTimeUtc(match.Groups[1].ToString(), false);
			}
			return result;
		}

		private static string GetFormat(string fileName, bool isDelta, string format)
		{
			int pos = fileName.IndexOf('.');
			string result = string.Format(CultureInfo.InvariantCulture,
				format,
				fileName.Substring(0, pos),
				isDelta ? LabelDelta : LabelFull,
				fileName.Substring(pos));
			return result;
		}

		/// <summary>
		/// Compiled once and shared by all jobs. It needs a '.' right after the digits, so
		/// lightweight and population names such as "_delta_&lt;stamp&gt;_lightweight.csv" do not
		/// match.
		/// </summary>
		protected static readonly Regex RegexFeederFilePattern = new Regex("^.*_(?:delta|full)_(\\d{14,17})\\..*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		#endregion

		#region public events

		/// <summary>
		/// This event is raised right after this job has successfully
		/// completed reading input data, which is specific to each
		/// derived feed class, guaranteed to run on the same thread worker.
		/// <remarks>
		/// This can be used by other objects to reclaim memory from
		/// this job right after this job has finished using most of it.
		/// (ideally right before OutOfMemoryException potentially occurs)
		/// </remarks>
		/// </summary>
		public event EventHandler<EventArgs> OnAfterDoWorkReading;

		/// <summary>
		/// This event is raised just before this feed will parse input data,
		/// which is specific to each derived feed class, guaranteed to run
		/// on the same thread worker that will be parsing the data.
		/// <remarks>
		/// This can be used by other objects to free-up memory in case the job
		/// is about to suck down an exceptionally large amount of memory
		/// in order to prevent an OutOfMemoryException from
		/// being thrown by the worker thread.
		/// </remarks>
		/// </summary>
		public event EventHandler<EventArgs> OnBeforeDoWorkReading;

		#endregion

		#region public properties

		public bool CurrentIsDelta
		{
			get { return _currentIsDelta; }
			// UpdateFileName runs only on a real change, so setting the same value keeps the
			// current timestamped FileName.
			protected set
			{
				if (_currentIsDelta != value)
				{
					_currentIsDelta = value;
					UpdateFileName();
				}
			}
		}

		public string CurrentFileDelta
		{
			get { return _currentFileDelta; }
			protected set { _currentFileDelta = value; }
		}

		public string CurrentFileFull
		{
			get { return _currentFileFull; }
			protected set { _currentFileFull = value; }
		}

		public string FileFormatDelta
		{
			get { return _fileFormatDelta; }
		}

		public string FilePatternDelta
		{
			get { return _filePatternDelta; }
		}

		public Regex RegexFilePatternDelta
		{
			get { return _regexFilePatternDelta; }
		}

		public string FileFormatFull
		{
			get { return _fileFormatFull; }
		}

		public string FilePatternFull
		{
			get { return _filePatternFull; }
		}

		/// <summary>
		/// Protected accessors let derived readers see the working full file and delta list that
		/// MoveFromInputToWorking selected.
		/// </summary>
		protected string NewWorkingFullFile
		{
			get { return _newWorkingFullFile; }
			set { _newWorkingFullFile = value; }
		}

		protected List<string> ListNewWorkingDeltaFiles
		{
			get { return _listNewWorkingDeltaFiles; }
			set { _listNewWorkingDeltaFiles = value; }
		}

		public DateTime LastDeltaFeedUtc
		{
			get { return _lastDeltaFeedUtc; }
			protected set { _lastDeltaFeedUtc = value; }
		}

		public DateTime LastFullFeedUtc
		{
			get
			{
				lock (_lockLastFullFeed)
				{
					return _lastFullFeedUtc;
				}
			}
			set
			{
				lock (_lockLastFullFeed)
				{
					_lastFullFeedUtc = value;
				}
			}
		}

		public DateTime MaxChangeDatePrevUtc
		{
			get { return _maxChangeDatePrevUtc; }
			protected set { _maxChangeDatePrevUtc = value; }
		}

		public Regex RegexFilePatternFull
		{
			get { return _regexFilePatternFull; }
		}

		public int RunFreqSecDelta
		{
			get { return _runFreqSecDelta; }
			// The value goes through RunFreqSecDeltaLimits.Validate;
			// ResetRunFrequenciesForUnitTest writes the field without it.
			protected set
			{
				_runFreqSecDelta = RunFreqSecDeltaLimits.Validate(value);
			}
		}

		public int RunFreqSecFull
		{
			get { return _runFreqSecFull; }
			protected set
			{
				_runFreqSecFull = RunFreqSecFullLimits.Validate(value);
			}
		}

		/// <summary>
		/// Working directory plus the current FileName, which UpdateFileName has set to the
		/// timestamped output name.
		/// </summary>
		public override string DirectoryOutputFileName
		{
			get
			{
				return FileUtility.ConcatenateDirectoryAndFile(DirectoryWorking, FileName);
			}
		}

		public override string FileName
		{
			get { return base.FileName; }
			protected set
			{
				base.FileName = value;
				string fileName = base.FileName;
				// The formats, patterns and regexes are derived only once, from the first non-null
				// name. Later assignments from UpdateFileName carry a timestamp and must not be
				// used as the base, or the patterns would embed that timestamp.
				if (null != fileName
				&& null == _fileFormatDelta)
				{
					_fileFormatDelta = GetFileFormat(fileName, true);
					_fileFormatFull = GetFileFormat(fileName, false);
					_filePatternDelta = GetFilePattern(fileName, true);
					_filePatternFull = GetFilePattern(fileName, false);
					_filePatternFullLightweight = GetLightweightFilePattern(fileName, true);
					_filePatternDeltaLightweight = GetLightweightFilePattern(fileName, false);
					_filePatternFullPopulation = GetPopulationFilePattern(fileName, false);
					_filePatternDeltaPopulation = GetPopulationFilePattern(fileName, true);
					_regexFilePatternDelta = GetRegexFilePattern(fileName, true);
					_regexFilePatternFull = GetRegexFilePattern(fileName, false);
				}
			}
		}

		public override bool IsReadyForProcessing
		{
			// The reader is ready when files newer than LastFullFeedUtc wait in the input
			// directory. On the first read iteration any full or delta file in the working or
			// input directory counts. The writer is ready when a write is due or a dictionary
			// still needs priming.
			get
			{
				bool isReady = false;

				if (false == UseConnection)
				{
					if (false == IsFirstReadIteration)
					{
						// GetMostRecentFiles with fromWorkingDir false looks in the input
						// directory.
						string[] deltaFilesToLoad = GetMostRecentFiles(false, true, LastFullFeedUtc);
						string[] fullFilesToLoad = GetMostRecentFiles(false, false, LastFullFeedUtc);
						isReady = 0 < deltaFilesToLoad.Length || 0 < fullFilesToLoad.Length;
					}
					else
					{
						// Checks run from working full, input full, working delta, to input delta,
						// and the first file found ends the search.
						string mostRecentFullFile = GetMostRecentFile(true, false);
						isReady = null != mostRecentFullFile;
						if (false == isReady)
						{
							mostRecentFullFile = GetMostRecentFile(false, false);
							isReady = null != mostRecentFullFile;
							if (false == isReady)
							{
								string mostRecentDeltaFile = GetMostRecentFile(true, true);
								isReady = null != mostRecentDeltaFile;
								if (false == isReady)
								{
									mostRecentDeltaFile = GetMostRecentFile(false, true);
									isReady = null != mostRecentDeltaFile;
								}
							}
						}
					}
				}
				else
				{
					if (IsReadyForDeltaWrite
						|| IsReadyForFullWrite
						|| (UseConnectionWithDictionary && IsFirstReadIteration))
					{
						isReady = true;
					}
				}
				return isReady;
			}
		}

		public virtual bool IsReadyForDeltaWrite
		{
			get
			{
				// E.g. 300 seconds becomes five minutes. While _lastDeltaFeedUtc is still
				// DateTime.MinValue the sum lies far in the past, so the first check is always
				// ready.
				TimeSpan runFreqDelta		= new TimeSpan(0, 0, _runFreqSecDelta);	// to ticks
				DateTime lastFeedNeededUtc	= _lastDeltaFeedUtc + runFreqDelta;
				DateTime utcNow				= DateTime.UtcNow;
				return utcNow >= lastFeedNeededUtc;
			}
		}

		public virtual bool IsReadyForFullWrite
		{
			get
			{
				TimeSpan runFreqFull		= new TimeSpan(0, 0, _runFreqSecFull);	// ticks
				// E.g. with 86400 seconds and a last full feed at 10:00, a full write is due from
				// 10:00 the next day. It is also due in dictionary mode with zero items, or while
				// no previous max change date is known. ForceFullFeed makes it due at once.
				DateTime lastFeedNeededUtc	= LastFullFeedUtc + runFreqFull;
				DateTime utcNow				= DateTime.UtcNow;
				return	utcNow >= lastFeedNeededUtc
				?		true : 
						((0 == Count) && UseConnectionWithDictionary) ? true : _maxChangeDatePrevUtc.Equals(DateTime.MinValue);
			}
		}

		/// <summary>
		/// # of seconds to look backwards from the previous max change date
		/// during delta writes
		/// </summary>
		public static int DeltaFeedBackwardsBufferSec
		{
			get{ return _deltaFeedBackwardsBufferSec; }
		}
		
		/// <summary>
		/// # of seconds in the future from the previous max change date
		/// during delta writes
		/// </summary>
		public static int DeltaFeedFutureBufferSec
		{
			get{ return _deltaFeedFutureBufferSec; }
		}
		
		public static bool AssociatedObjectsOptimizedQueryEnabled
		{
			get{ return _associatedObjectsOptimizedQueryEnabled; }
		}

		#endregion

		#region public methods

		public override bool DoWork()
		{
			bool result		= true;

			ILogger logger	= Log;
			TimeSpan feedDuration = TimeSpan.Zero;
			DateTime feedStartTimeUtc = DateTime.MinValue;

			if (IsReadyForProcessing)
			{
				// Reader path: select and copy files, read them, record a metric, then clean up.
				if (false == UseConnection)
				{
					result = MoveFromInputToWorking();
					if (result)
					{
						feedStartTimeUtc = DateTime.UtcNow;

						try
						{
							// Copying the delegate to a local before invoking keeps a concurrent
							// unsubscribe from leaving a null between the check and the call.
							EventHandler<EventArgs> handler = OnBeforeDoWorkReading;
							handler?.Invoke(this, EventArgs.Empty);

							result = DoWorkReading();
							if (result)
							{
								EventHandler<EventArgs> handler1 = OnAfterDoWorkReading;
								// Raised only when reading succeeded and no exception escaped.
								handler1?.Invoke(this, EventArgs.Empty);
							}
						}
						catch (Exception e)
						{
							result = false;
							logger?.Exception(e);
						}

						// The measured duration includes both event handlers and the derived read.
						feedDuration = DateTime.UtcNow - feedStartTimeUtc;

						try
						{
							// AddCachedMetric routes this by _currentIsDelta, which DoWorkReading
							// left false whenever a full file was part of the run. Failures here
							// are only warned.
							AddCachedMetric(new FeederMetric(
								feedStartTimeUtc,
								result,
								Count,
							   feedDuration,
								_newFileBytes,
								_maxNewFeederTimeUtc));
						}
						catch (Exception e)
						{
							logger?.Exception(e, LoggerOptions.None, LoggerLevel.Warn);
						}

						//Ensure things are kept cleaned-up:
						if (result)
						{
							// Aged files are removed only after a successful read.
							DeleteOldFiles();
						}
					}
				}
				else
				{
					//Only for the first read iteration,
					//try to prime a cache with the latest from 
					//the latest full file only
					if (UseConnectionWithDictionary && IsFirstReadIteration)
					{
						_currentIsDelta = false;
						if (MoveFromInputToWorking())
						{
							try
							{
								// The result is ignored and exceptions are only logged, so a
								// failed priming still goes on to the write below.
								DoWorkReading();
							}
							catch (Exception e)
							{
								logger?.Exception(e);
							}

							if (0 < Count)
							{
								// A delta write is possible only if priming loaded items;
								// otherwise _currentIsDelta stays false and a full write follows.
								_currentIsDelta = ! IsReadyForFullWrite;
							}
						}
						// Cleared whether or not priming found anything, so priming is attempted
						// at most once.
						IsFirstReadIteration = false;
					}
					else
					{
						_currentIsDelta = ! IsReadyForFullWrite;
					}

					DeleteOldFiles();

					// Taken before UpdateFileName so the file name, the metric and the last-feed
					// time all share one timestamp.
					CurrentFeedTimeUtc = DateTime.UtcNow;

					UpdateFileName();
					try
					{
						result = DoWorkWriting();
						// condition the above flag that it did return true if we hadn't thrown a SqlException. 
						_sqlTimeoutErrorCount = 0;
					}
					catch (Exception e)
					{
						result = false;
						HandleException(logger, e);
						// In unit-test mode the exception is rethrown after HandleException, so
						// tests see it.
						if (IsInUnitTestMode)
						{
							throw;
						}
					}
					
					//grab it now just to get accurate size and not touch the file system yet again:
					FileInfo fileInfo = new FileInfo(DirectoryOutputFileName);

					feedDuration = DateTime.UtcNow - CurrentFeedTimeUtc;
					try
					{
						AddCachedMetric(new FeederMetric(
							CurrentFeedTimeUtc,
							result,
							Count,
							feedDuration,
							fileInfo));
					}
					catch(Exception e)
					{
						logger?.Exception(e, LoggerOptions.None, LoggerLevel.Warn);
					}

					// Last-feed times advance only for a successful write with items. An empty or
					// failed run leaves them unchanged, so the same kind of write stays due on the
					// next call.
					if (result && 0 < Count)
					{
						if (_currentIsDelta)
						{
							_lastDeltaFeedUtc = CurrentFeedTimeUtc;
						}
						else
						{
							LastFullFeedUtc = CurrentFeedTimeUtc;
						}
					}
				}

				if (false == IsFirstFeedComplete)
				{
					// A run that failed but still holds items also completes the first feed.
					if (result || 0 < Count)
					{
						IsFirstFeedComplete = true;
					}
				}
			}

			return result;
		}

		public override void ForceFullFeed(bool doResume)
		{
			// DateTime.MinValue makes a full write due at once and lets the reader accept any full
			// file. The same path as _currentFileFull is still not reloaded.
			LastFullFeedUtc = DateTime.MinValue;
			if (doResume)
			{
				Resume();
			}
		}

		#endregion

		#region protected methods

		protected override void Initialize()
		{
			ILogger logger = Log;
			logger?.Debug("DeltaFullFeederJob.Initialize(BEGIN):  {0}", GetType().Name);

			if (UseConnection)
			{
				// since this should run close to the faster of the 2 when used for DB applications, let's set the base time to whichever is lower:
				RunFrequencySec = Math.Min(_runFreqSecDelta, _runFreqSecFull);
			}

			try
			{
				// Errors from ReadWrite or Sort on the delta metrics are only warned, so a damaged
				// metrics cache never stops initialization.
				_cachedMetricsDelta.ReadWrite(true);
				_cachedMetricsDelta.Sort();
			}
			catch (Exception e)
			{
				logger?.Warn(Logger.GetExceptionMessageWithAdditionalInfoClassName(e, this, true, true));
			}

			base.Initialize();

			logger?.Debug("DeltaFullFeederJob.Initialize(END):    {0}", GetType().Name);
		}

		protected override void Terminate()
		{
			try
			{
				// Errors are only warned, so base.Terminate always runs.
				_cachedMetricsDelta.ReadWrite(false);
			}
			catch (Exception e)
			{
				Log?.Warn(Logger.GetExceptionMessageWithAdditionalInfoClassName(e, this, true, true));
			}

			base.Terminate();
		}

		/// <summary>
		/// Called from DoWork, that first relocates files from the
		/// input directory to the processing directory,
		/// before reading those files.
		/// Returns true if DoWorkReading needs to be called.
		/// </summary>
		protected override bool MoveFromInputToWorking()
		{
			bool result						= false;
			bool useConnection				= UseConnection;
			// Read through the locked property; lastFullFeedUtc below starts equal but rises to
			// the chosen full file's stamp and becomes the lower bound for deltas.
			DateTime originalLastFullFeed	= LastFullFeedUtc;
			DateTime lastFullFeedUtc		= _lastFullFeedUtc; // threadsafe bump of what we feed off of. Staying in close proximity to the selection of the list of file because "what happens if a file comes between these select statements?"
			// Both lists come from the input directory and already exclude stamps at or before the
			// last full feed.
			string[] alreadyRunDeltaFiles	= (useConnection) ? null : GetMostRecentFiles(false, true, _lastFullFeedUtc);// only get delta files after this minimum time-- most recent delta files that are already
			string[] alreadyRunFullFiles	= (useConnection) ? null : GetMostRecentFiles(false, false, originalLastFullFeed); // only get full files after this minimum time-- more recent full files that are already
			string dirWork					= DirectoryWorking;
			ILogger logger					= Log;
			Regex regex						= RegexFeederFilePattern;

			// Per-call state is reset first, so stale selections from an earlier call are never
			// read.
			_listNewWorkingDeltaFiles.Clear();
			_maxNewFeederTimeUtc	= DateTime.MinValue;
			_newFileBytes			= 0; 	// The total number of bytes that constitutes all the new (and selected) files.
			_newWorkingFullFile		= null;

			//Check for files that have already completed:
			if (false == useConnection)
			{
				// Input files newer than the last full feed have already been filtered in. So a
				// delta reaches the delete branch only when its stamp is already in
				// SetReadDeltaFiles, and is then dropped from the input instead of copied.
				if (0 < alreadyRunDeltaFiles.Length)
				{
					foreach (string eachDelta in alreadyRunDeltaFiles)
					{
						// Both the job-specific regex in GetMostRecentFiles and this shared
						// pattern must match; names failing this one are left in the input
						// directory untouched.
						Match match = regex.Match(eachDelta);
						if (match.Success)
						{
							DateTime feedTime = DateTimeUtility.ConvertStringToDateTimeUtc(match.Groups[1].ToString(), false);
							if (false == SetReadDeltaFiles.Contains(feedTime)
							&&	feedTime > originalLastFullFeed)
							{
								try
								{
									if (false == FileUtility.CopyToDirectory(eachDelta, dirWork, false == FileUtility.IsFileOnNetworkDrive(eachDelta), false, logger))
									{
										// COPY failed, and it could due it because SOURCE is not complete, lets DELETE it
										FileUtility.DeleteSafe(eachDelta, logger, LoggerLevel.Warn);
									}
								}
								catch (IOException e)
								{
									logger?.Exception(e, LoggerOptions.None, LoggerLevel.Warn); // SS-1629 For now making this non-error in case file is gone.
								}
							}
							else
							{
								FileUtility.DeleteSafe(eachDelta, logger, LoggerLevel.Warn);
							}
						}
					}
				}
				// Full files get the same copy-or-delete handling but without the
				// SetReadDeltaFiles check.
				if (0 < alreadyRunFullFiles.Length)
				{
					foreach (string eachFull in alreadyRunFullFiles)
					{
						Match match = regex.Match(eachFull);
						if (match.Success)
						{
							DateTime feedTime = DateTimeUtility.ConvertStringToDateTimeUtc(match.Groups[1].ToString(), false);
							if (feedTime > originalLastFullFeed)
							{
								try
								{
									if (false == FileUtility.CopyToDirectory(eachFull, dirWork, false == FileUtility.IsFileOnNetworkDrive(eachFull), false, logger))
									{
										// COPY failed, and it could due it because SOURCE is not complete, lets DELETE it
										FileUtility.DeleteSafe(eachFull, logger, LoggerLevel.Warn);
									}
								}
								catch(IOException e)
								{
									logger?.Exception(e, LoggerOptions.None, LoggerLevel.Warn);
								}
							}
							else
							{
								FileUtility.DeleteSafe(eachFull, logger, LoggerLevel.Warn);
							}
						}
					}
				}
			}

			// Only the newest full file in the working directory is considered, and it is skipped
			// when it is the very path last read successfully.
			string fullFileToLoad = GetMostRecentFile(true, false);
			if (null != fullFileToLoad
			&&  _currentFileFull?.Equals(fullFileToLoad) != true)
			{
				Match match = regex.Match(fullFileToLoad);
				if (match.Success)
				{
					DateTime feedTime = DateTimeUtility.ConvertStringToDateTimeUtc(match.Groups[1].ToString(), false);

					FileInfo fileInfo = new FileInfo(fullFileToLoad);
					if (fileInfo.Exists)
					{
						// On the first read iteration the file is loaded even if its stamp is not
						// after LastFullFeedUtc.
						if (IsFirstReadIteration				// For first read iterations, we should load,
						||	feedTime >  originalLastFullFeed)	// but for subsequent iterations, only newer files.
						{
							_newWorkingFullFile = fullFileToLoad;
							_newFileBytes = fileInfo.Length;

							_maxNewFeederTimeUtc = feedTime;
							// Raising the bound means deltas must be newer than this full file.
							// E.g. with the last full at 12:00 and a new full stamped 13:00, only
							// deltas after 13:00 are queued.
							lastFullFeedUtc = feedTime;

							SetReadDeltaFiles.Clear();

							result = true;
						}
					}
				}
			}

			// Working-directory deltas newer than the current full base, whether the previous last
			// full or the one just chosen.
			string[] filesToLoad = GetMostRecentFiles(true, true, lastFullFeedUtc);
			if (0 < filesToLoad.Length)
			{
				foreach (string eachFile in filesToLoad)
				{
					Match match = regex.Match(eachFile);
					if (match.Success)
					{
						FileInfo fileInfo = new FileInfo(eachFile);
						if (fileInfo.Exists)
						{
							DateTime feedTime = DateTimeUtility.ConvertStringToDateTimeUtc(match.Groups[1].ToString(), false);
							// This tracks every matching delta, even one already read, so the
							// metric's newest time can come from a skipped file.
							if (feedTime > _maxNewFeederTimeUtc)
							{
								_maxNewFeederTimeUtc = feedTime;
							}

							if (false == SetReadDeltaFiles.Contains(feedTime))
							{
								_newFileBytes += fileInfo.Length;

								_listNewWorkingDeltaFiles.Add(eachFile);
								SetReadDeltaFiles.Add(feedTime);
							}
						}
					}
				}
				// True when a full file was chosen or at least one unread delta was queued.
				if (false == result)
				{
					result = 0 < _listNewWorkingDeltaFiles.Count;
				}
			}

			// The first-iteration flag stays set until something is found, so the first-iteration
			// rules keep applying while the directory is empty.
			if (result && IsFirstReadIteration)
			{
				IsFirstReadIteration = false;
			}

			return result;
		}

		/// <summary>
		/// Called from DoWork, if 'MoveFromInputToWorking'
		/// returns true, this method does the actual work
		/// </summary>
		protected override bool DoWorkReading()
		{
			bool   result				= true;
			ILogger logger				= Log;
			// A run without a full file is a delta run; a run with one is a full run even if
			// deltas follow.
			_currentIsDelta				= (null == _newWorkingFullFile);
			if (false == _currentIsDelta)
			{
				try
				{
					// On success the path is stored so MoveFromInputToWorking will not pick the
					// same full file again.
					result = DoWorkReadingFull();
					if (result)
					{
						_currentFileFull = _newWorkingFullFile;
					}
				}
				catch (Exception e)
				{
					result = false;
					logger?.Error(
						Logger.GetExceptionMessage(
							e,
							" (class='" + GetType().Name + ", file='" + _newWorkingFullFile + "')" +
							((null == _currentFileFull) ? " - *** Manually force a full feed, since this application is lacking a full feed! ***" : string.Empty),
							true,
							true));
					// The working full file is cleared below whether reading succeeded or not.
					MoveFeederFileToRejectedDirectory(_newWorkingFullFile); // The error is logged before this move, since the move itself could throw a new Exception, obscuring the actual, useful exception.
				}
				_newWorkingFullFile = null;
			}

			// Deltas are still read after a failed full file.
			int count = _listNewWorkingDeltaFiles.Count;
			if (0 < count)
			{
				string eachFile;
				for (int i = 0; i < count; i++)
				{
					eachFile = _listNewWorkingDeltaFiles[i];
					try
					{
						if (DoWorkReadingDelta(eachFile))
						{
							_currentFileDelta = eachFile;
						}
						else
						{
							// A false return leaves the file in place, and its stamp stays in
							// SetReadDeltaFiles, so it is not queued again until a new full file
							// clears that set.
							result = false;
						}
					}
					catch (Exception e)
					{
						result = false;
						logger?.Error(
							Logger.GetExceptionMessage(
								e,
								" (class='" + GetType().Name + "', file='" + eachFile + "') - *** Manually force a full feed, since the delta feed failed to load properly! ***",
								true,
								true));
						MoveFeederFileToRejectedDirectory(eachFile); // The error is logged before this move, since the move itself could throw a new Exception, obscuring the actual, useful exception.
					}
				}
				_listNewWorkingDeltaFiles.Clear();
			}

			return result;
		}

		protected override void DeleteOldFiles()
		{
			// The patterns are null until FileName has been set, and then cleanup does nothing.
			if (null != _filePatternDelta
			&&  null != _regexFilePatternDelta
			&&  null != _filePatternFull
			&&  null != _regexFilePatternFull)
			{
				if (false == UseConnection)
				{
					DeleteOldFilesRead();
				}
				else
				{
					DeleteOldFilesWrite();
				}
			}
		}

		/// <summary>
		/// Removes working-directory files by the timestamp in their names. A file must be at least
		/// MinHoursOldToDelete hours old and also older than LastFullFeedUtc, which keeps the
		/// loaded full file and the deltas after it. Old rejected files are then pruned.
		/// </summary>
		protected virtual void DeleteOldFilesRead()
		{
			string directory = DirectoryWorking;
			if (Directory.Exists(directory) == false)
			{
				return;
			}

			ILogger logger = Log;
			LoggerTimer timer = new LoggerTimer(logger);

			string[] deltaFiles = Directory.GetFiles(directory, _filePatternDelta);
			string[] fullFiles	= Directory.GetFiles(directory, _filePatternFull);

			Match match;
			DateTime feedTime;
			DateTime utcNow					= timer.UtcStartTime;
			TimeSpan maxKeep				= new TimeSpan(MinHoursOldToDelete, 0, 0);
			DateTime maxKeepPreviousFeedUtc = utcNow - maxKeep;
			DateTime lastFullFeedUtc		= LastFullFeedUtc;
			int counter						= 0;
			if (0 < fullFiles.Length)
			{
				foreach (string eachFile in fullFiles)
				{
					match = _regexFilePatternFull.Match(eachFile);
					if (match.Success)
					{
						feedTime = DateTimeUtility.ConvertStringToDateTimeUtc(match.Groups[1].ToString(), false);
						if (feedTime <= maxKeepPreviousFeedUtc && feedTime < lastFullFeedUtc)
						{
							if (FileUtility.DeleteSafe(eachFile, logger, LoggerLevel.Warn))
							{
								counter++;
							}
						}
					}
				}
			}

			if (0 < deltaFiles.Length)
			{
				foreach (string eachFile in deltaFiles)
				{
					match = _regexFilePatternDelta.Match(eachFile);
					if (match.Success)
					{
						feedTime = DateTimeUtility.ConvertStringToDateTimeUtc(match.Groups[1].ToString(), false);
						if (feedTime <= maxKeepPreviousFeedUtc && feedTime < lastFullFeedUtc)
						{
							if (FileUtility.DeleteSafe(eachFile, logger, LoggerLevel.Warn))
							{
								counter++;
							}
						}
					}
				}
			}

			if (0 < counter)
			{
				// The timer records a count only when something was deleted.
				timer.Counter = counter;
				timer.Stop();
			}

			DeleteOldFilesReadRejected();
		}

		/// <summary>
		/// Write-side cleanup ages files by LastWriteTimeUtc rather than by name. The last full
		/// file returned by Directory.GetFiles is always kept, while every delta, lightweight and
		/// population file old enough is removed.
		/// </summary>
		protected virtual void DeleteOldFilesWrite()
		{
			string directory = DirectoryWorking;
			if (false == System.IO.Directory.Exists(directory))
			{
				return;
			}

			ILogger logger = Log;
			LoggerTimer timer = new LoggerTimer(logger);

			string[] deltaFiles		= Directory.GetFiles(directory, _filePatternDelta);
			string[] fullFiles		= Directory.GetFiles(directory, _filePatternFull);

			List<string> otherFiles = new List<string>();
			otherFiles.AddRange(Directory.GetFiles(directory, _filePatternDeltaLightweight));
			otherFiles.AddRange(Directory.GetFiles(directory, _filePatternFullLightweight));
			otherFiles.AddRange(Directory.GetFiles(directory, _filePatternDeltaPopulation));
			otherFiles.AddRange(Directory.GetFiles(directory, _filePatternFullPopulation));

			FileInfo file;
			DateTime utcNow					= timer.UtcStartTime;
			TimeSpan maxKeep				= new TimeSpan(MinHoursOldToDelete, 0, 0);
			DateTime maxKeepPreviousFeedUtc = utcNow - maxKeep;
			int counter						= 0;
			int count						= fullFiles.Length;
			string eachFile;
			if (1 < count)
			{
				// The loop stops before the last entry, so one full file survives even when all
				// are old.
				for (int i = 0; i < count - 1; i++)
				{
					eachFile = fullFiles[i];
					file = new FileInfo(eachFile);
					if (file.LastWriteTimeUtc <= maxKeepPreviousFeedUtc)
					{
						if (FileUtility.DeleteSafe(eachFile, logger, LoggerLevel.Warn))
						{
							counter++;
						}
					}
				}
			}

			count = deltaFiles.Length;
			if (0 < count)
			{
				for (int i = 0; i < count; i++)
				{
					eachFile = deltaFiles[i];
					file = new FileInfo(eachFile);
					if (file.LastWriteTimeUtc <= maxKeepPreviousFeedUtc)
					{
						if (FileUtility.DeleteSafe(eachFile, logger, LoggerLevel.Warn))
						{
							counter++;
						}
					}
				}
			}

			for (int i = 0; i < otherFiles.Count; i++)
			{
				file = new FileInfo(otherFiles[i]);
				if (file.LastWriteTimeUtc <= maxKeepPreviousFeedUtc)
				{
					if (FileUtility.DeleteSafe(otherFiles[i], logger, LoggerLevel.Warn))
					{
						counter++;
					}
				}
			}

			if (0 < counter)
			{
				timer.Counter = counter;
				timer.Stop();
			}
		}

		protected override void CreateCachedMetrics()
		{
			// E.g. "orders.csv" gives "orders_delta_cache.csv.gz" and "orders_full_cache.csv.gz".
			// ".gz" is appended only when the extension lacks it, so "orders.csv.gz" keeps its
			// extension. FileName needs a '.' here too.
			string fileName			= FileName;
			string directoryName	= DirectoryName;

			int pos					= fileName.IndexOf('.');
			string firstPart		= fileName.Substring(0, pos);
			string ext				= fileName.Substring(pos);
			if (-1 == ext.IndexOf(".gz", StringComparison.OrdinalIgnoreCase))
			{
				ext += ".gz";
			}

			string fileNameDelta	= string.Format(CultureInfo.InvariantCulture, "{0}_delta_cache{1}", firstPart, ext);
			string fileNameFull		= string.Format(CultureInfo.InvariantCulture, "{0}_full_cache{1}", firstPart, ext);

			// Falls back to a "cache" subdirectory of DirectoryName when
			// FileUtility.DirectoryCache is null.
			string directoryCache = FileUtility.DirectoryCache ?? FileUtility.ConcatenateDirectoryAndFile(directoryName, "cache");
			_cachedMetrics = new ListJob<FeederMetric>(1, fileNameFull, directoryCache, MaxCachedMetrics);
			_cachedMetricsDelta = new ListJob<FeederMetric>(1, fileNameDelta, directoryCache, MaxCachedMetrics);
		}

		protected override void AddCachedMetric(FeederMetric metric)
		{
			// Metrics for delta runs go to the delta list; full runs use the base list.
			if (_currentIsDelta)
			{
				_cachedMetricsDelta.Add(metric, true);
			}
			else
			{
				base.AddCachedMetric(metric);
			}
		}

		protected void UpdateFileName()
		{
			// Sets the timestamped output name, which the FileName setter does not use to rebuild
			// patterns. A null format, as before FileName is first set, makes string.Format throw
			// ArgumentNullException.
			FileName = GetFeederFileName(_currentIsDelta, CurrentFeedTimeUtc);
		}

		/// <summary>
		/// Returns null if no file is found.  Otherwise, returns the
		/// filename for the *most*recent* full or delta file found.
		/// </summary>
		protected string GetMostRecentFile(bool fromWorkingDir, bool isDelta)
		{
			string result		= null;
			string dirToCheck	= fromWorkingDir ? DirectoryWorking : DirectoryInput;
			if (false == Directory.Exists(dirToCheck))
			{
				return result;
			}

			string searchPattern	= isDelta ? FilePatternDelta : FilePatternFull;
			string[] arrayFiles		= DirectoryUtility.GetSortedFiles(dirToCheck, searchPattern, SearchOption.TopDirectoryOnly);
			Regex regex				= isDelta ? RegexFilePatternDelta : RegexFilePatternFull;
			if (0 < arrayFiles.Length)
			{
				string mostRecent	= arrayFiles[arrayFiles.Length - 1];
				Match match			= regex.Match(mostRecent);
				if (match.Success)
				{
					DateTime feedTime = DateTimeUtility.ConvertStringToDateTimeUtc(match.Groups[1].ToString(), false);
					if (feedTime > DateTime.MinValue)
					{
						result = mostRecent;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Keeps only files whose name stamp is strictly after previousMaxDate, e.g. a file stamped
		/// exactly at LastFullFeedUtc is excluded. A missing directory gives an empty array, never
		/// null.
		/// </summary>
		protected string[] GetMostRecentFiles(bool fromWorkingDir, bool isDelta, DateTime previousMaxDate)
		{
			List<string> filteredFiles = new List<string>();
			string dirToCheck = fromWorkingDir ? DirectoryWorking : DirectoryInput;
			if (Directory.Exists(dirToCheck))
			{
				string searchPattern	= isDelta ? FilePatternDelta : FilePatternFull;
				string[] arrayFiles		= DirectoryUtility.GetSortedFiles(dirToCheck, searchPattern, SearchOption.TopDirectoryOnly);
				Regex regex				= isDelta ? RegexFilePatternDelta : RegexFilePatternFull;
				Match match;
				DateTime feedTime;
				foreach (string eachFile in arrayFiles)
				{
					match = regex.Match(eachFile);
					if (match.Success)
					{
						feedTime = DateTimeUtility.ConvertStringToDateTimeUtc(match.Groups[1].ToString(), false);
						if (feedTime > previousMaxDate)
						{
							filteredFiles.Add(eachFile);
						}
					}
				}
			}
			return filteredFiles.ToArray();
		}

		protected void MoveFeederFileToRejectedDirectory(string file)
		{
			try
			{
				FileInfo fileInfo = new FileInfo(file);
				// The target is a "rejected" folder beside the file itself, so working-directory
				// files land under DirectoryWorking\rejected.
				FileUtility.CopyToDirectory(file, FileUtility.ConcatenatePaths(fileInfo.DirectoryName, RejectedFolder), true, true, Log);
			}
			catch (Exception e)
			{
				Log?.Warn(Logger.GetExceptionMessage(e, " (file='" + file + "')", false, false));
				// When the copy throws, the file is deleted so it is not selected again.
				FileUtility.DeleteSafe(file);
			}
		}

		protected void DeleteOldFilesReadRejected()
		{
			string dir = FileUtility.ConcatenatePaths(DirectoryWorking, RejectedFolder);
			if (Directory.Exists(dir) == false)
			{
				return;
			}

			ILogger logger = Log;
			LoggerTimer timer = new LoggerTimer(logger);

			string[] arrayFiles = Directory.GetFiles(dir);

			DateTime utcNow		= timer.UtcStartTime;
			// Rejected files last written 90 or more days ago are deleted.
			TimeSpan maxKeep	= new TimeSpan(MaxDaysToKeepRejectedFiles, 0, 0, 0);
			DateTime lowestUtc	= utcNow - maxKeep;
			int counter = 0;
			if (0 < arrayFiles.Length)
			{
				FileInfo fileInfo;
				foreach (string eachFile in arrayFiles)
				{
					fileInfo = new FileInfo(eachFile);
					if (fileInfo.LastWriteTimeUtc <= lowestUtc)
					{
						if (FileUtility.DeleteSafe(eachFile, logger, LoggerLevel.Warn))
						{
							counter++;
						}
					}
				}
			}
			if (0 < counter)
			{
				timer.Counter = counter;
				timer.Stop();
			}
		}

		public string GetFeederFileName(bool isDelta, DateTime timestampUtc)
		{
			// Fills the job's format with the stamp from DateTimeUtility's Delta format. Its
			// digits must fit the 14-digit patterns, or the written file could not be found again
			// by GetMostRecentFile.
			return string.Format(CultureInfo.InvariantCulture,
				isDelta ? _fileFormatDelta : _fileFormatFull,
				DateTimeUtility.GetString(timestampUtc, DateTimeUtility.Format.Delta));
		}

		/// <summary>
		/// Used for Unit Tests, does not restart the thread.
		/// </summary>
		public void ResetRunFrequenciesForUnitTest(int deltaSec, int fullSec)
		{
			// Writes the fields directly, skipping the Validate clamps in the RunFreqSec setters.
			_runFreqSecDelta	= deltaSec;
			_runFreqSecFull		= fullSec;
		}

		#endregion
	}
}
