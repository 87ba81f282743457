using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using static MivoRia.Common.Core.Log.LogFile;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	/// <summary>
	/// This class receives alert results to be consumed. This is a singleton class.<br/>
	/// The singleton class automatically creates a job to write the results to file(s) without blocking.
	/// </summary>
	public class ResultsLogFileManager : Job, IMonitorQuery
	{
		#region Public Constants

		/// <summary>Class name for Manager class.</summary>
		public const String ClassName = "ResultsLogFileManager";

		/// <summary>Time interval column name for partition-type.</summary>
		public const String TimeIntervalDivisionKey = "division";

		/// <summary>Monitor key format.</summary>
		public const String TimeIntervalMonitorKeyFormat = "monitor={0}";

		/// <summary>prefix part of the key.</summary>
		public const String TimeIntervalPartitionKey = "partition";

		#endregion

		#region Private Constants

		/// <summary>[Config] Store results in memory before writing to disk ?</summary>
		private const String ParameterDoInMemoryLogging = "ResultsLogFileManagerDoInMemoryLogging";

		/// <summary>[Config-Description] Store results in memory before writing to disk ?</summary>
		private const String ParameterDoInMemoryLoggingDescription = "If set, it'll obtain the byte-array for each 'Results' object before making the " +
			"call to log the record to disk.\r\nThe purpose of this is to reduce the bottleneck of" +
			" outputting log-server data due to CPU utlization while writing to disk normally.";

		/// <summary>[Config-Default] Store results in memory before writing to disk ?</summary>
		private const Boolean ParameterDoInMemoryLoggingDefault = true;

		/// <summary>[Config] Max cache size for logged results data.</summary>
		private const String ParameterMaxCacheSize = "ResultsLogFileManagerMaxCacheSize";

		/// <summary>[Config-Description] Max cache size for logged results data.</summary>
		private const String ParameterMaxCacheSizeDescription = "Specifies the max-#-of-results to store in cache for" +
			" asynchronous serialization of logged results data.";

		/// <summary>[Config] Maximum size of the Hawk waterfall data ?</summary>
		private const String ParameterMaxWaterfallSize = "ResultsLogFileManagerMaxWaterfallSize";

		/// <summary>[Config-Description] Maximum size of the Hawk waterfall data ?</summary>
		private const String ParameterMaxWaterfallSizeDescription = "Specifies the max-#-of-bytes that a waterfall 'Results' record" +
			" can have in memory before being rejected from processing.";

		/// <summary>[Config] Maximum size of the WPT SaaS results data ?</summary>
		private const String ParameterMaxWptResultsRecordSize = "ResultsLogFileManagerMaxWptResultsRecordSize";

		/// <summary>[Config-Description] Maximum size of the WPT SaaS results data ?</summary>
		private const String ParameterMaxWptResultsRecordSizeDescription = "Specifies the max-#-of-bytes that a WPT SaaS 'Results'" +
			" record can have in memory before being rejected from processing.";

		/// <summary>[Config] Maximum number of data elements per Glimpse JSON record.</summary>
		private const String ParameterMaxGlimpseFlexDataPerRecord = "ResultsLogFileManagerMaxGlimpseFlexDataPerRecord";

		/// <summary>[Config-Description] Maximum number of data elements per JSON record.</summary>
		private const String ParameterMaxGlimpseFlexDataPerRecordDescription = "Specifies the max-#-of-JSON dictionary objects that a Glimpse Flex" +
			" JSON record post can have before being rejected from processing.";

		/// <summary>[Config] Max size of Glimpse Flex JSON message.</summary>
		private const String ParameterMaxGlimpseFlexRecordSize = "ResultsLogFileManagerMaxGlimpseFlexRecordSize";

		/// <summary>[Config-Description] Max size of Glimpse Flex JSON message.</summary>
		private const String ParameterMaxGlimpseFlexRecordSizeDescription = "Specifies the max-#-of-characters that a Glimpse Flex JSON record" +
			" can have before being rejected from processing.";

		/// <summary>[Config] Max size of Glimpse Endpoint and Desktop App JSON message.</summary>
		private const String ParameterMaxGlimpseEndpointDesktopAppRecordSize = "ResultsLogFileManagerMaxGlimpseEndpointDesktopAppRecordSize";

		/// <summary>[Config-Description] Max size of Glimpse Endpoint and Desktop App JSON message.</summary>
		private const String ParameterMaxGlimpseEndpointDesktopAppRecordSizeDescription = "Specifies the max-#-of-characters that a Glimpse Endpoint Desktop App JSON record" +
			" can have before being rejected from processing.";

		/// <summary>[Config] Max size of Glimpse Mobile JSON message.</summary>
		private const String ParameterMaxGlimpseMobileRecordSize = "ResultsLogFileManagerMaxGlimpseMobileRecordSize";

		/// <summary>[Config-Description] Max size of Glimpse Mobile JSON message.</summary>
		private const String ParameterMaxGlimpseMobileRecordSizeDescription = "Specifies the max-#-of-characters that a Glimpse Mobile JSON record" +
			" can have before being rejected from processing.";

		/// <summary>[Config] Max size of Glimpse Web JSON message.</summary>
		private const String ParameterMaxGlimpseWebRecordSize = "ResultsLogFileManagerMaxGlimpseWebRecordSize";

		/// <summary>[Config-Description] Max size of Glimpse Web JSON message.</summary>
		private const String ParameterMaxGlimpseWebRecordSizeDescription = "Specifies the max-#-of-characters that a Glimpse Web JSON record" +
			" can have before being rejected from processing.";

		/// <summary>[Config] Request log-interval in seconds.</summary>
		private const String ParameterLogInterval = "ResultsLogFileInterval";

		/// <summary>[Config-Description] Request log-interval in seconds.</summary>
		private const String ParameterLogIntervalDescription = "Specifies the log-file interval for the results (waterfall) data.";

		/// <summary>[Config] Min-size-to-compress log-interval in seconds.</summary>
		private const String ParameterMinSizeToCompress = "ResultsLogFileManagerMinSizeToCompress";

		/// <summary>[Config-Description] Min-size-to-compress log-interval in seconds.</summary>
		private const String ParameterMinSizeToCompressDescription = "Specifies the minimum un-serialized byte length past which" +
			" results data start to get compressed.";

		/// <summary>[Config] # of sub-loggers for results log-file parallelization.</summary>
		public const String ParameterCountSubLoggers = "ResultsLogFileManagerCountSubLoggers";

		/// <summary>[Config-Description] # of sub-loggers for results log-file parallelization.</summary>
		private const String ParameterCountSubLoggersDescription = "Specifies the number of subdirectories to split output into to parallelize log accumulations.";

		/// <summary>[Config] Sub-Logging mode for instantaneous 'Results' data.</summary>
		public const String ParameterDoInstantaneousSubLogging = "ResultsLogFileManagerDoInstantaneousSubLogging";

		/// <summary>[Config-Description] Sub-Logging mode for instantaneous 'Results' data.</summary>
		private const String ParameterDoInstantaneousSubLoggingDescription = "If set, instantaneous results will be logged to a dedicated sub-log file.";

		/// <summary>[Config-Default] Sub-Logging mode for instantaneous 'Results' data.</summary>
		private const Boolean ParameterDoInstantaneousSubLoggingDefault = true;

		/// <summary>description postfix for 'too big' records.</summary>
		private const String TimeIntervalSuffixTooBig = "_too_big";

		/// <summary>Time interval column name for partition-type.</summary>
		private const String TimeIntervalColumnNamePartition = "Partition";

		/// <summary>Time interval column name for Synthetic Location id-type.</summary>
		private const String TimeIntervalColumnNameSyntheticLocation = "Synthetic-Location";

		/// <summary>Time interval column name for Synthetic Location id-type, display version.</summary>
		private const String TimeIntervalColumnNameSyntheticLocationUsingSpace = "Synthetic<br/>Location";

		/// <summary>Time interval column name for Site id-type.</summary>
		private const String TimeIntervalColumnNameSite = "Site";

		/// <summary>Time interval column description.</summary>
		private const String TimeIntervalDescriptionBase = "" +
			"This measures the number of bytes written for each record, broken down by {0}<br/>" +
			"The failure count measures which records failed to read or validate.";

		#endregion

		#region Private Static Fields

		/// <summary>[Config-Limits] Parameter Max size of cached records.</summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxCacheSizeLimits = new ConfigParameterIntegerLimits(
			DefaultValue: 100000, MinValue: 10000, MaxValue: 1000000);

		/// <summary>[Config-Limits] Parameter Max value for a valid waterfall data.</summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxWaterfallSizeLimits = new ConfigParameterIntegerLimits(
			DefaultValue: 10 * FileUtility.OneMegaByte, MinValue: 1 * FileUtility.OneMegaByte, MaxValue: 64 * FileUtility.OneMegaByte);

		/// <summary>[Config-Limits] Parameter Max size for valid WPT SaaS data.</summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxWptResultsRecordSizeLimits = new ConfigParameterIntegerLimits(
			DefaultValue: 128 * FileUtility.OneMegaByte, MinValue: 32 * FileUtility.OneMegaByte, MaxValue: 192 * FileUtility.OneMegaByte);

		/// <summary>[Config-Limits] Parameter Max #-of-data-elements-per-Glimpse-JSON-record</summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxGlimpseFlexDataPerRecordLimits = new ConfigParameterIntegerLimits(
			DefaultValue: 1 * 1024, MinValue: 32, MaxValue: 16 * 1024);

		/// <summary>[Config-Limits] Parameter Max size for valid Glimpse Flex JSON data.</summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxGlimpseFlexRecordSizeLimits = new ConfigParameterIntegerLimits(
			DefaultValue: 64 * 1024, MinValue: 4 * 1024, MaxValue: 1024 * 1024);

		/// <summary>[Config-Limits] Parameter Desktop App Max size for valid Glimpse Endpoint Desktop App JSON data.</summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxGlimpseEndpointDesktopAppRecordSizeLimits = new ConfigParameterIntegerLimits(
			DefaultValue: 64 * 1024, MinValue: 4 * 1024, MaxValue: 1024 * 1024);

		/// <summary>[Config-Limits] Parameter Max size for valid Glimpse Mobile JSON data.</summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxGlimpseMobileRecordSizeLimits = new ConfigParameterIntegerLimits(
			DefaultValue: 16 * 1024, MinValue: 4 * 1024, MaxValue: 64 * 1024);

		/// <summary>[Config-Limits] Parameter Max size for valid Glimpse Web JSON data.</summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxGlimpseWebRecordSizeLimits = new ConfigParameterIntegerLimits(
			DefaultValue: 128 * 1024, MinValue: 8 * 1024, MaxValue: 512 * 1024);

		/// <summary>[Config-Limits] Parameter log interval.</summary>
		private static readonly ConfigParameterIntegerLimits ParameterLogIntervalLimits = new ConfigParameterIntegerLimits(
			DefaultValue: 900, MinValue: 60, MaxValue: 86400);

		/// <summary>[Config-Limits] Parameter un-serialized length past which results data start to get compressed.</summary>
		private static readonly ConfigParameterIntegerLimits ParameterMinSizeToCompressLimits = new ConfigParameterIntegerLimits(
			DefaultValue: 1 * 1024, MinValue: 512, MaxValue: FileUtility.OneMegaByte * 8);

		/// <summary>[Config-Limits] Parameter # of sub-loggers for results log-file parallelization.</summary>
		private static readonly ConfigParameterIntegerLimits ParameterCountSubLoggersLimits = new ConfigParameterIntegerLimits(
			DefaultValue: 1, MinValue: 1, MaxValue: 64);

		/// <summary>Metric for partition time-interval metric-job.</summary>
		private static readonly String TimeIntervalMonitorPartitionDescription = String.Format(CultureInfo.InvariantCulture,
			TimeIntervalDescriptionBase, TimeIntervalPartitionKey);

		/// <summary>Metric for Synthetic Location time-interval metric-job.</summary>
		private static readonly String TimeIntervalMonitorSyntheticDescription = String.Format(CultureInfo.InvariantCulture,
			TimeIntervalDescriptionBase, TimeIntervalColumnNameSyntheticLocationUsingSpace);

		/// <summary>Metric for Site time-interval metric-job.</summary>
		private static readonly String TimeIntervalMonitorGlimpseDescription = String.Format(CultureInfo.InvariantCulture,
			TimeIntervalDescriptionBase, TimeIntervalColumnNameSite);

		/// <summary>Singleton instance of the class.</summary>
		private static ResultsLogFileManager _instance;

		/// <summary>Used when the file is initialized (singleton) or reset.</summary>
		private static object _lockObject = new object();

		/// <summary>Used when a sub-logger is selected to send data to.</summary>
		private static object _lockSubLogger = new object();

		/// <summary>Max cache size for logged results data.</summary>
		private static int _maxCacheSize = ParameterMaxCacheSizeLimits.DefaultInt;

		/// <summary>(2019-08-05) # of sub-loggers for results log-file parallelization.</summary>
		private static int _countSubLoggers = ParameterCountSubLoggersLimits.DefaultInt;

		/// <summary>Sub-Logging mode for instantaneous 'Results' data.</summary>
		private static Boolean _doInstantaneousSubLogging = ParameterDoInstantaneousSubLoggingDefault;

		/// <summary>Maximum size in bytes for Flex JSON record data.</summary>
		private static int _maxGlimpseFlexDataPerRecord = ParameterMaxGlimpseFlexDataPerRecordLimits.DefaultInt;

		/// <summary>Maximum size in bytes for Flex JSON record data.</summary>
		private static int _maxGlimpseFlexRecordSize = ParameterMaxGlimpseFlexRecordSizeLimits.DefaultInt;

		/// <summary>Maximum size in bytes for Endpoint and Desktop App JSON record data.</summary>
		public static int MaxGlimpseEndpointDesktopAppRecordSize { get; private set; } = ParameterMaxGlimpseEndpointDesktopAppRecordSizeLimits.DefaultInt;

		/// <summary>Maximum size in bytes for Mobile JSON record data.</summary>
		private static int _maxGlimpseMobileRecordSize = ParameterMaxGlimpseMobileRecordSizeLimits.DefaultInt;

		/// <summary>Maximum size in bytes for Web JSON record data.</summary>
		private static int _maxGlimpseWebRecordSize = ParameterMaxGlimpseWebRecordSizeLimits.DefaultInt;

		/// <summary>Maximum size in bytes for waterfall Glimpse JSON record data.</summary>
		private static int _maxWaterfallSize = ParameterMaxWaterfallSizeLimits.DefaultInt;

		/// <summary>Maximum size in bytes for WPT SaaS results data.</summary>
		private static int _maxWptResultsRecordSize = ParameterMaxWptResultsRecordSizeLimits.DefaultInt;

		/// <summary>Interval used to break up log files.</summary>
		private static LogInterval _interval = IsValidLogInterval((LogInterval)ParameterLogIntervalLimits.DefaultInt) ?
			(LogInterval)ParameterLogIntervalLimits.DefaultInt : LogInterval.Hour;

		/// <summary>Minimum # of bytes past which to compress results data.</summary>
		private static int _minSizeToCompress = ParameterMinSizeToCompressLimits.DefaultInt;

		/// <summary>Whether to do "logging-in-memory-progress-seen" or "logging-straight-to-disk-while-serializing".</summary>
		private static Boolean _doInMemoryLogging = ParameterDoInMemoryLoggingDefault;

		/// <summary>Set of seen machine identifiers.</summary>
		private static HashSet<Int32> _seenMachineIds = new HashSet<Int32>();

		/// <summary>Set of seen sub-logger identifiers.</summary>
		private static HashSet<Int32> _seenSubLoggerIds = new HashSet<Int32>();

		/// <summary>Locking mechanism for file in-memory queue.</summary>
		private static object _lockQueue = new object();

		/// <summary>Round-robin of the sub-logger in-use.</summary>
		private static Int32 _currentSubLogger;

		#endregion

		#region Private Fields

		/// <summary>Locking mechanism used when accessing metrics under '_dictionaryCountOutputByMonitorType'.</summary>
		private Object _lockDictionaryCountOutputByMonitorType = new Object();

		/// <summary>Count of data outputted to all the log-files.</summary>
		private Int64 _countOutput;

		/// <summary>Dictionary of counters for every monitor-type seen.</summary>
		private Dictionary<AvailableMonitorType, Int64> _dictionaryCountOutputByMonitorType = new Dictionary<AvailableMonitorType, Int64>();

		/// <summary>Directory used to store log-files.</summary>
		private String _dirName;

		/// <summary>Dictionary of log-file(s) opened for results data. Key - machine-id, sub-logger-id.</summary>
		private Dictionary<(Int32 machineId, Int32 subLoggerId), ResultsLogFile> _dictionaryLogFiles
			= new Dictionary<(Int32 machineId, Int32 subLoggerId), ResultsLogFile>();

		/// <summary>Dictionary of instantaneous log-file(s) opened for results data. Key - machine-id.</summary>
		private Dictionary<Int32, ResultsLogFile> _dictionaryInstantaneousLogFiles = new Dictionary<Int32, ResultsLogFile>();

		/// <summary>Job used to track the monitor metric over time.</summary>
		private TimeIntervalMetricJob _timeIntervalMetricJob;

		#endregion

		#region Public Fields

		/// <summary>Singleton instance of the class.</summary>
		public static ResultsLogFileManager Instance { get { return _instance; } }

		/// <summary>Log interval used to flag/fence data.</summary>
		public static LogInterval Interval { get { return _interval; } }

		/// <summary>Maximum size in bytes for Flex JSON record data.</summary>
		public static int MaxGlimpseFlexDataPerRecord { get { return _maxGlimpseFlexDataPerRecord; } }

		/// <summary>Maximum size in bytes for Flex JSON record data.</summary>
		public static int MaxGlimpseFlexRecordSize { get { return _maxGlimpseFlexRecordSize; } }

		/// <summary>Maximum size in bytes for Mobile JSON record data.</summary>
		public static int MaxGlimpseMobileRecordSize { get { return _maxGlimpseMobileRecordSize; } }

		/// <summary>Maximum size in bytes for Web JSON record data.</summary>
		public static int MaxGlimpseWebRecordSize { get { return _maxGlimpseWebRecordSize; } }

		/// <summary>Maximum size in bytes for waterfall Glimpse JSON record data.</summary>
		public static int MaxWaterfallSize { get { return _maxWaterfallSize; } }

		/// <summary>Maximum size in bytes for WPT SaaS results data.</summary>
		public static int MaxWebPageTestResultsRecordSize { get { return _maxWptResultsRecordSize; } }

		/// <summary>Minimum size of serialized results data past which it'll be compressed.</summary>
		public static int MinSizeToCompress { get { return _minSizeToCompress; } }

		/// <summary>Count of data outputted to the log-file.</summary>
		public Int64 CountOutput { get { return Interlocked.Add(ref _countOutput, 0); } }

		/// <summary>Count of different monitor-types output to the log-file.</summary>
		public Int32 CountOutputByMonitorType { get { lock (_lockDictionaryCountOutputByMonitorType) { return _dictionaryCountOutputByMonitorType.Count; } } }

		/// <summary>Directory used to store log-file.</summary>
		public String DirectoryName { get { return _dirName; } private set { ConfigParameter.SetMember(ref _dirName, value, 512, "ResultsLogFileManager.DirectoryName", ConfigParameter.SetMemberOptions.TrimValue | ConfigParameter.SetMemberOptions.ThrowOnEmpty | ConfigParameter.SetMemberOptions.DisallowInvalidFilePathCharacters); } }

		/// <summary>Monitor name.</summary>
		public String MonitorName { get { return "results-log-file-manager"; } }

		/// <summary>Monitor description.</summary>
		public String MonitorDescription { get { return "Displays the current amount of queued items for asynchronous output."; } }

		/// <summary>whether to open files with temp-extension when writing.</summary>
		public Boolean UseTempExtensionWhenWriting { get; private set; }

		#endregion

		#region Private Constructors

		/// <summary>Protected Constructor.</summary>
		/// <param name="dirName">Output directory name.</param>
		/// <param name="useTempExtensionWhenWriting">whether to open files with temp-extension when writing.</param>
		protected ResultsLogFileManager(String dirName, Boolean useTempExtensionWhenWriting = false)
			: base()
		{
			DirectoryName = dirName;
			UseTempExtensionWhenWriting = useTempExtensionWhenWriting;

			// this gets overwritten when parameters are read
			for (Int32 i = 0; i < _countSubLoggers; i++)
			{
				// The seen set starts as ids 0 to count-1 using the default count; the config
				// setter adds more ids later if the count is raised.
				_seenSubLoggerIds.Add(i);
			}
		}

		#endregion

		#region Public Factory Method

		/// <summary>Factory method to initialize the CLR singleton.</summary>
		/// <param name="useTempExtensionWhenWriting">Whether to write to log-files with a temp-extension (4GB size-limit for PutS3Object).</param>
		/// <returns>Singleton instance.</returns>
		public static ResultsLogFileManager Init(Boolean useTempExtensionWhenWriting = false)
		{
			return Init(FileUtility.DirectoryOutput, useTempExtensionWhenWriting);
		}

		/// <summary>Factory method to initialize the CLR singleton.</summary>
		/// <param name="dirName">Output directory name.</param>
		/// <param name="useTempExtensionWhenWriting">Whether to write to log-files with a temp-extension (4GB size-limit for PutS3Object).</param>
		/// <returns>Singleton instance.</returns>
		public static ResultsLogFileManager Init(String dirName, Boolean useTempExtensionWhenWriting = false)
		{
			lock (_lockObject)
			{
				// A second Init throws instead of replacing the instance, because the first
				// instance is already registered with the monitor query list and a replacement
				// wouldn't be.
				if (_instance != null)
				{
					// If we are calling in twice ... we may not get any monitor reports !
					throw new SingletonAlreadyInitializedException(ClassName);
				}
				_instance = new ResultsLogFileManager(dirName, useTempExtensionWhenWriting);
				MonitorQuerySingleton.Instance.Add(_instance);
			}

			return _instance;
		}

		#endregion

		#region Public Static Methods

		/// <summary>Returns key used when outputting monitor-type as a record into time-interval rollups.</summary>
		/// <param name="monitorType">Monitor Type.</param>
		/// <returns>Monitor location key.</returns>
		public static String GetMonitorLocationKey(AvailableMonitorType monitorType)
		{
			return GetMonitorLocationKey((Byte)monitorType);
		}

		/// <summary>Returns key used when outputting monitor-type as a record into time-interval rollups.</summary>
		/// <param name="monitorTypeId">Monitor Type identifier.</param>
		/// <returns>Monitor location key.</returns>
		public static String GetMonitorLocationKey(Byte monitorTypeId)
		{
			// Invariant culture keeps the key digits the same on every server locale, e.g. type 5
			// gives "monitor=5".
			return String.Format(System.Globalization.CultureInfo.InvariantCulture, TimeIntervalMonitorKeyFormat, monitorTypeId);
		}

		/// <summary>Add parameters.</summary>
		/// <param name="parameters">Parameter container to which config. parameters are added.</param>
		/// <param name="appType">Application Type.</param>
		public static void AddParameters(ConfigParameterContainer parameters, AvailableApplicationType appType)
		{
			// parameters of the server
			parameters.Add(new IntConfigParameter(ParameterMaxWaterfallSize,
				ParameterMaxWaterfallSizeDescription, ParameterMaxWaterfallSizeLimits, x => { _maxWaterfallSize = x; }));

			switch (appType)
			{
				case AvailableApplicationType.Results:       // Dots Results-Server Receiver
				case AvailableApplicationType.GlimpseResults:       // Glimpse Results-Server Receiver
				{
					parameters.Add(new BoolConfigParameter(ParameterDoInMemoryLogging,
						ParameterDoInMemoryLoggingDescription, ParameterDoInMemoryLoggingDefault, x => { _doInMemoryLogging = x; }));
					parameters.Add(new IntConfigParameter(ParameterMaxCacheSize,
						ParameterMaxCacheSizeDescription, ParameterMaxCacheSizeLimits, x => { _maxCacheSize = x; }));
					parameters.Add(new IntConfigParameter(ParameterMaxGlimpseFlexDataPerRecord,
						ParameterMaxGlimpseFlexDataPerRecordDescription, ParameterMaxGlimpseFlexDataPerRecordLimits, x => { _maxGlimpseFlexDataPerRecord = x; }));
					parameters.Add(new IntConfigParameter(ParameterMaxGlimpseFlexRecordSize,
						ParameterMaxGlimpseFlexRecordSizeDescription, ParameterMaxGlimpseFlexRecordSizeLimits, x => { _maxGlimpseFlexRecordSize = x; }));
					parameters.Add(new IntConfigParameter(ParameterMaxGlimpseMobileRecordSize,
						ParameterMaxGlimpseMobileRecordSizeDescription, ParameterMaxGlimpseMobileRecordSizeLimits, x => { _maxGlimpseMobileRecordSize = x; }));
					parameters.Add(new IntConfigParameter(ParameterMaxGlimpseWebRecordSize,
						ParameterMaxGlimpseWebRecordSizeDescription, ParameterMaxGlimpseWebRecordSizeLimits, x => { _maxGlimpseWebRecordSize = x; }));
					parameters.Add(new IntConfigParameter(ParameterMaxGlimpseEndpointDesktopAppRecordSize,
						ParameterMaxGlimpseEndpointDesktopAppRecordSizeDescription, ParameterMaxGlimpseEndpointDesktopAppRecordSizeLimits, x => { MaxGlimpseEndpointDesktopAppRecordSize = x; }));
					parameters.Add(new IntConfigParameter(ParameterLogInterval,
						ParameterLogIntervalDescription, ParameterLogIntervalLimits, x =>
						{
							// The raw integer is cast to a LogInterval; values that aren't a valid
							// interval are ignored and the previous interval stays.
							LogInterval interval = (LogInterval)x;
							if (IsValidLogInterval(interval))
							{
								// new interval only applies on re-cycle !
								_interval = interval;
							}
						}));
					parameters.Add(new IntConfigParameter(ParameterMinSizeToCompress,
						ParameterMinSizeToCompressDescription, ParameterMinSizeToCompressLimits, x => { _minSizeToCompress = x; }));
					parameters.Add(new IntConfigParameter(ParameterCountSubLoggers,
						ParameterCountSubLoggersDescription, ParameterCountSubLoggersLimits, x =>
						{
							// Changing the count under _lockSubLogger keeps GetSubLoggerId from
							// reading a half-applied value. Ids are only added to the seen set,
							// never removed, so files for dropped sub-loggers stay known until
							// Reset.
							lock (_lockSubLogger)
							{
								_countSubLoggers = x;

								// make sure seen set of sub-loggers is updated
								for (Int32 i = 0; i < _countSubLoggers; i++)
								{
									_seenSubLoggerIds.Add(i);
								}
							}
						}));
					parameters.Add(new BoolConfigParameter(ParameterDoInstantaneousSubLogging,
						ParameterDoInstantaneousSubLoggingDescription, ParameterDoInstantaneousSubLoggingDefault, x => { _doInstantaneousSubLogging = x; }));
					parameters.Add(new IntConfigParameter(ParameterMaxWptResultsRecordSize,
						ParameterMaxWptResultsRecordSizeDescription, ParameterMaxWptResultsRecordSizeLimits, x => { _maxWptResultsRecordSize = x; }));
					break;
				}
			}
		}

		#endregion

		#region Public Methods

		/// <summary>Performs clean-up of empty sub-logger folders.</summary>
		/// <returns>Always <c>true</c>.</returns>
		public override Boolean DoWork()
		{
			// perform clean-up ...
			CleanEmptySubLoggers(false);

			return true;
		}

		/// <summary>Handler to return monitoring data.</summary>
		/// <param name="parameters">Parameter values for the handler.</param>
		/// <param name="responseContext">Response context data.</param>
		/// <returns>Monitoring data.</returns>
		public String GetMonitorResults(IDictionary<String, String> parameters, IMonitorQueryResponseContext responseContext)
		{
			HtmlWriter content = new HtmlWriter();
			MonitorFormat format = MonitorFormat.Html;

			// add report title
			content.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorQuerySingleton.GetMonitorAnchor(this)));

			// add report key-value table
			content.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format));
			content.TableKeyValueRecord("Sub-Logger-Count", _countSubLoggers);
			String seenMachineIds;
			String seenSubLoggerIds;
			// The seen-id sets are changed under _lockObject, so they are copied under the same
			// lock before building the report.
			lock (_lockObject)
			{
				// An empty set shows a non-breaking space so the table cell isn't empty.
				seenMachineIds = _seenMachineIds.Any() ? MonitorQuerySingleton.GetMonitorList(format, _seenMachineIds.ToList()) : "&nbsp;";
				seenSubLoggerIds = _seenSubLoggerIds.Any() ? MonitorQuerySingleton.GetMonitorList(format, _seenSubLoggerIds.ToList()) : "&nbsp;";
			}
			content.TableKeyValueRecord("Seen-Machine-Ids", seenMachineIds);
			content.TableKeyValueRecord("Seen-Sub-Logger-Ids", seenSubLoggerIds);
			content.TableKeyValueRecord("Count-Output", CountOutput);

			lock (_lockDictionaryCountOutputByMonitorType)
			{
				// The dictionary lock is held for the whole table so the count and the keys read
				// below stay consistent; the nested lock taken by CountOutputByMonitorType is the
				// same monitor and re-enters.
				Int32 countOutputByMonitorType = CountOutputByMonitorType;
				content.Tr().Td(String.Format("Count-Output-By-Monitor-Type ({0})", countOutputByMonitorType)).Td();
				if (0 < countOutputByMonitorType)
				{
					List<AvailableMonitorType> monitorTypes = _dictionaryCountOutputByMonitorType.Keys.ToList();
					// Sorting gives a stable order by monitor-type value between refreshes.
					monitorTypes.Sort();

					content.Table().Tr().Th("Monitor-Type").Th("Count").TrEnd();
					for (Int32 i = 0; i < countOutputByMonitorType; i++)
					{
						AvailableMonitorType monitorType = monitorTypes[i];
						Int64 count = _dictionaryCountOutputByMonitorType[monitorType];
						content.Tr().Td(String.Format("{0} ({1})", monitorType, (Byte)monitorType)).Td(String.Format("{0:n0}", count), "right").TrEnd();
					}
					content.TableEnd();
				}
				else
				{
					content.Space();
				}
				content.TdEnd().TrEnd();
			}

			content.TableEnd();
			content.BodyEndHtmlEnd();

			return content.ToString();
		}

		/// <summary>Perform unit-test only action ;-)</summary>
		/// <returns>Dictionary of log-files.</returns>
		public Dictionary<(Int32 machineId, Int32 subLoggerId), ResultsLogFile> GetFileDictionaryForUnitTest()
		{
			return _dictionaryLogFiles;
		}

		/// <summary>Perform unit-test only action ;-)</summary>
		/// <returns>Dictionary of instantaneous log-files.</returns>
		public Dictionary<Int32, ResultsLogFile> GetInstantaneousFileDictionaryForUnitTest()
		{
			return _dictionaryInstantaneousLogFiles;
		}

		/// <summary>Perform unit-test only action ;-) Reset the file dictionary.</summary>
		public void ResetFileDictionaryForUnitTest()
		{
			_dictionaryLogFiles = new Dictionary<(Int32 machineId, Int32 subLoggerId), ResultsLogFile>();
			_dictionaryInstantaneousLogFiles = new Dictionary<Int32, ResultsLogFile>();
		}

		/// <summary>Returns # of results data output for the specified monitor type.</summary>
		/// <param name="monitorType">Monitor type.</param>
		/// <returns>Output count.</returns>
		public Int64 GetCountOutputByMonitorType(AvailableMonitorType monitorType)
		{
			Int64 result = 0;
			lock (_lockDictionaryCountOutputByMonitorType)
			{
				_dictionaryCountOutputByMonitorType.TryGetValue(monitorType, out result);
			}

			return result;
		}

		/// <summary>Writes the Data passed to the file !</summary>
		/// <param name="utcNow">UTC time.</param>
		/// <param name="machineId">Machine identifier.</param>
		/// <param name="results">Results data.</param>
		/// <param name="contentLength">(2016-12-12) Content-Length as accumulated</param>
		/// <param name="newPartitionId">Partition-identifier (if partition was reset)</param>
		/// <param name="success">Whether written successfully.</param>
		public void WriteData(DateTime utcNow, Int32 machineId, Results results, Boolean success, Int32 contentLength, Int32 newPartitionId, Boolean isInstantaneous = false)
		{
			Boolean tooBig = false;
			// Only a successful, non-empty record is written; otherwise the metric is still
			// recorded with the caller's content length and success flag, unless there is no
			// record at all.
			if (success && (results != null && results.ResultsData != null))
			{
				success = WriteDataOnly(machineId, results, newPartitionId, isInstantaneous);
				// After a write attempt the metric uses the measured size of the record rather
				// than the length passed in.
				contentLength = results.ContentLength;
				if (!success)
				{
					// WriteDataOnly returns false only when the serialized record is over
					// MaxWaterfallSize, so a false here means the record was rejected as too big.
					tooBig = true;
				}
			}
			AddToTimeIntervalMetricJobOnly(utcNow, results, success, contentLength, newPartitionId, tooBig);
		}

		/// <summary>Set output directory (specifically for unit-tests).</summary>
		public void SetDirectoryForUnitTest(String dir, Int32? machineId = null)
		{
			DirectoryName = dir;
			if (machineId != null)
			{
				lock (_lockObject)
				{
					// Registering a machine here pre-creates its files under the new directory, as
					// on first write.
					UpdateLogFiles((Int32)machineId);
				}
			}
		}

		/// <summary>Clear diagnostics.</summary>
		public void ClearDiagnostics()
		{
			Interlocked.Exchange(ref _countOutput, 0);
			lock (_lockDictionaryCountOutputByMonitorType)
			{
				_dictionaryCountOutputByMonitorType.Clear();
			}
		}

		/// <summary>Clears diagnostics and the log-file state.</summary>
		public void Reset()
		{
			ClearDiagnostics();
			lock (_lockObject)
			{
				// Clearing the dictionaries drops the file references without closing them; Close
				// should run first if the files must be flushed.
				_dictionaryLogFiles?.Clear();
				_dictionaryInstantaneousLogFiles?.Clear();
				_seenMachineIds?.Clear();
				_seenSubLoggerIds?.Clear();
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>Initializes the job when it is Queued to run !</summary>
		protected override void Initialize()
		{
			// call base
			base.Initialize();
			_timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
		}

		/// <summary>Terminates the job when it completes running !</summary>
		protected override void Terminate()
		{
			// Terminate runs one more clean-up pass before clearing the counters.
			DoWork();
			ClearDiagnostics();

			// call base
			base.Terminate();
		}

		#endregion

		#region Private Methods

		/// <summary>Writes the Data passed to the file !</summary>
		/// <param name="machineId">Machine identifier.</param>
		/// <param name="results">Results data.</param>
		/// <param name="newPartitionId">Partition-identifier (if partition was reset)</param>
		private Boolean WriteDataOnly(Int32 machineId, Results results, Int32 newPartitionId, Boolean isInstantaneous)
		{
			ResultsLogFile logFile;
			Boolean hasNewPartitionId = 0 < newPartitionId;

			// The machine registration and file lookup run under _lockObject because both
			// dictionaries and the seen-id sets are plain collections shared by all writers; only
			// the chosen file is used outside the lock.
			lock (_lockObject)
			{
				if (!_seenMachineIds.Contains(machineId))
				{
					UpdateLogFiles(machineId);
				}

				// Instantaneous data always uses sub-logger 0, so it never advances the
				// round-robin counter; all other data rotates across the configured sub-loggers.
				Int32 subLoggerId = isInstantaneous ? 0 : GetSubLoggerId();
				logFile = GetSubLoggerFile(machineId, subLoggerId, isInstantaneous);
			}

			// In-memory mode serializes first so the byte length is known before anything hits the
			// file, which lets records above MaxWaterfallSize be rejected without writing a
			// partial record. ContentLength is set to the serialized size even for a rejected
			// record, so the caller's metric sees the real size.
			if (_doInMemoryLogging)
			{
				Byte[] data = results.ConvertToByteArray();
				results.ContentLength = data.Length;

				// Ignore very large waterfalls !
				if (data.Length <= MaxWaterfallSize)
				{
					// output the data in memory ...
					logFile.WriteDataBytes(data);

					// A partition change writes the record a second time with the new partition
					// id, so one call can produce two records; the output counters below add 2 in
					// that case.
					if (hasNewPartitionId)
					{
						// output an update record
						results.PartitionId = newPartitionId;
						data = results.ConvertToByteArray();
						logFile.WriteDataBytes(data);
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				// write the data object directly to the log-file stream (serialize to the associated file stream !)
				Stream stream = logFile.WriterStream;
				// The direct-to-stream path can only measure the record size when the stream can
				// seek; otherwise ContentLength keeps whatever value it already had. Here no size
				// check is applied, so MaxWaterfallSize only limits in-memory mode.
				Boolean canSeek = stream.CanSeek;
				Int64 oldLoc = canSeek ? stream.Position : 0;
				logFile.WriteData(results);
				if (canSeek)
				{
					results.ContentLength = (Int32)(stream.Position - oldLoc);
				}
				if (hasNewPartitionId)
				{
					// output an update record
					results.PartitionId = newPartitionId;
					logFile.WriteData(results);
				}
			}

			AvailableMonitorType monitorType = results.MonitorTypeValue;
			// Counts match the number of records written: 1 normally, 2 when an update record with
			// the new partition id was also written.
			Int32 countOutput = hasNewPartitionId ? 2 : 1;
			// The total is updated with Interlocked so it needs no lock; the per-type dictionary
			// does.
			Interlocked.Add(ref _countOutput, countOutput);
			lock (_lockDictionaryCountOutputByMonitorType)
			{
				Int64 countMonitorType;
				_dictionaryCountOutputByMonitorType.TryGetValue(monitorType, out countMonitorType);
				_dictionaryCountOutputByMonitorType[monitorType] = countMonitorType + countOutput;
			}

			return true;
		}

		/// <summary>Method to update log-files for a machine-id.</summary>
		/// <param name="machineId">Machine identifier.</param>
		private void UpdateLogFiles(Int32 machineId)
		{
			// The first machine to be registered triggers a scan of existing "sublog_???" folders
			// so ids left by an earlier run with more sub-loggers are reused and files are opened
			// for them too. Any error during the scan is swallowed and registration goes on with
			// the ids already known.
			if (_seenMachineIds.Count == 0)
			{
				// this is the first time a machine is getting added !
				try
				{
					String[] subLoggerDirectories = Directory.GetDirectories(_dirName, "sublog_???");
					for (Int32 i = 0, n = subLoggerDirectories.Length; i < n; i++)
					{
						String subLoggerDirectory = subLoggerDirectories[i];
						if (ResultsLogFile.GetSubLoggerId(subLoggerDirectory, out Int32 subLoggerId))
						{
							_seenSubLoggerIds.Add(subLoggerId);
						}
					}
				}
				catch
				{
				}
			}

			// add first (for garbage folders clean-up by Transporter service)
			_seenMachineIds.Add(machineId);

			// if there are sub-loggers in use, then lets create for every _seenSubLoggerIds
			foreach (Int32 seenSubLoggerId in _seenSubLoggerIds)
			{
				// Every known sub-logger gets a file for this machine up front; sub-logger 0 also
				// gets the instantaneous file.
				GetSubLoggerFile(machineId, seenSubLoggerId, false);
				if (seenSubLoggerId == 0)
				{
					GetSubLoggerFile(machineId, seenSubLoggerId, true);
				}
			}
		}

		/// <summary>Gets the sub-logger file for the specified machine-id, sub-logger-id.</summary>
		/// <param name="machineId">Machine Identifier.</param>
		/// <param name="subLoggerId">Sub-Logger identifier.</param>
		/// <param name="isInstantaneous">Instantaneous data ?</param>
		private ResultsLogFile GetSubLoggerFile(Int32 machineId, Int32 subLoggerId, Boolean isInstantaneous)
		{
			ResultsLogFile logFile;

			// When instantaneous sub-logging is off, instantaneous data falls through to the
			// regular file of the given sub-logger id, keyed by (machine, sub-logger).
			if (!isInstantaneous || !_doInstantaneousSubLogging)
			{
				Boolean found = _dictionaryLogFiles.TryGetValue((machineId, subLoggerId), out logFile);
				if (!found)
				{
					String subLoggerFolder = ResultsLogFile.GetSubLoggerDirectory(subLoggerId);
					// The sub-logger folder is appended straight to _dirName with no separator
					// added here, so the directory name is expected to end in one or the folder
					// name to carry it.
					String directoryName = _dirName + subLoggerFolder;
					logFile = new ResultsLogFile(machineId, subLoggerId, directoryName, _interval, isInstantaneous: false, UseTempExtensionWhenWriting);
					_dictionaryLogFiles.Add((machineId, subLoggerId), logFile);
				}
			}
			else
			{
				// use specific log for instantaneous data
				Boolean found = _dictionaryInstantaneousLogFiles.TryGetValue(machineId, out logFile);
				if (!found)
				{
					String directoryName = _dirName;
					// Instantaneous files live in the base directory, not in a sub-logger folder,
					// and are keyed by machine id only.
					logFile = new ResultsLogFile(machineId, subLoggerId: 0, directoryName, _interval, isInstantaneous: true, UseTempExtensionWhenWriting);
					_dictionaryInstantaneousLogFiles[machineId] = logFile;
				}
			}

			return logFile;
		}

		/// <summary>Adds the results data to the Time-Interval Metric-Job only.</summary>
		/// <param name="results">Results data.</param>
		/// <param name="success">Whether data was written-out successfully.</param>
		/// <param name="contentLength">accumulated Content-Length</param>
		/// <param name="isTooLarge">whether 'Results' record was too large and was rejected.</param>
		private void AddToTimeIntervalMetricJobOnly(DateTime utcNow, Results results, Boolean success, Int32 contentLength, Int32 newPartitionId, Boolean isTooLarge = false)
		{
			if (_timeIntervalMetricJob != null && results != null)
			{
				// metric based on partitionId, wall-clock-time switch !
				String rollupMetric = TimeIntervalPartitionKey + (isTooLarge ? TimeIntervalSuffixTooBig : String.Empty);
				_timeIntervalMetricJob.AddMetric(rollupMetric, utcNow, results.PartitionId, success, contentLength, consoleOutput: false,
					description: null, path: TimeIntervalColumnNamePartition, pathType: TimeIntervalMonitorPartitionDescription);

				// After a partition reset the same bytes are also credited to the new partition
				// id, mirroring the update record written to the file.
				if (0 < newPartitionId)
				{
					// also count this metric under the new partition-id
					_timeIntervalMetricJob.AddMetric(rollupMetric, utcNow, newPartitionId, success, contentLength, consoleOutput: false,
						description: null, path: TimeIntervalColumnNamePartition, pathType: null);
				}

				AvailableMonitorType monitorType = results.MonitorTypeValue;

				// metric based on monitor-type and location-id !
				Boolean locationBySynthetic = monitorType != AvailableMonitorType.Glimpse;
				Int32 locationId = locationBySynthetic ? results.SyntheticLocationId : results.SiteId;
				String columnName = locationBySynthetic ? TimeIntervalColumnNameSyntheticLocation : TimeIntervalColumnNameSite;
				String rollupMonitorMetric = GetMonitorLocationKey(monitorType) + (isTooLarge ? TimeIntervalSuffixTooBig : String.Empty);
				_timeIntervalMetricJob.AddMetric(rollupMonitorMetric, utcNow, locationId, success, contentLength, consoleOutput: false,
					description: null, path: columnName,
					pathType: (locationBySynthetic ? TimeIntervalMonitorSyntheticDescription : TimeIntervalMonitorGlimpseDescription));
			}
		}

		/// <summary>Round robin the sub-logger pickup !</summary>
		private Int32 GetSubLoggerId()
		{
			Int32 subLoggerId;

			// thread-safe changing of the current sub-logger !
			lock (_lockSubLogger)
			{
				// bounded index !
				if ((_currentSubLogger = (_currentSubLogger + 1)) >= _countSubLoggers)
				{
					_currentSubLogger = 0;
				}
				subLoggerId = _currentSubLogger;
			}

			return subLoggerId;
		}

		/// <summary>Cleans out empty sub-folders (as a result of sub-logger 'n' being dropped).</summary>
		/// <param name="forceDelete">Force delete regardless of whether subdirectory is >= count-sub-loggers.</param>
		public void CleanEmptySubLoggers(Boolean forceDelete = false)
		{
			if (Directory.Exists(_dirName))
			{
				// Only folders matching "sublog_" plus exactly three characters are considered; a
				// folder is removed only if it has no files and no sub-folders, its name parses to
				// a sub-logger id, and that id is at or above the current sub-logger count (or
				// forceDelete is set). Delete failures are ignored, so a folder that gains a file
				// between the check and the delete just stays for the next pass.
				String[] subLoggerDirectories = Directory.GetDirectories(_dirName, "sublog_???");
				for (Int32 i = 0, n = subLoggerDirectories.Length; i < n; i++)
				{
					String subLoggerDirectory = subLoggerDirectories[i];
					if (Directory.Exists(subLoggerDirectory)
						&& Directory.GetFiles(subLoggerDirectory).Length == 0
						&& Directory.GetDirectories(subLoggerDirectory).Length == 0
						&& ResultsLogFile.GetSubLoggerId(subLoggerDirectory, out Int32 subLoggerId)
						&& (forceDelete || subLoggerId >= _countSubLoggers))
					{
						try
						{
							Directory.Delete(subLoggerDirectory);
						}
						catch
						{
							// no-op
						}
					}
				}
			}
		}

		/// <summary>Closes the results-data log-file.</summary>
		public void Close()
		{
			List<ResultsLogFile> logFiles;

			lock (_lockObject)
			{
				// The file list is copied under the lock and each file is closed outside it, so
				// slow closes don't block writers waiting on _lockObject. Instantaneous files are
				// included here.
				logFiles = _dictionaryLogFiles?.Values.ToList();
				logFiles?.AddRange(_dictionaryInstantaneousLogFiles?.Values ?? Enumerable.Empty<ResultsLogFile>());
			}

			Int32 logFilesCount = (logFiles?.Count ?? 0);
			for (Int32 i = 0; i < logFilesCount; i++)
			{
				logFiles[i].Close();
			}
		}

		#endregion
	}
}
