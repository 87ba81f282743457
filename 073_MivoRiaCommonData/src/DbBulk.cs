namespace MivoRia.Common.Data {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Data.Common;
	using System.Globalization;
	using System.IO;
	using System.Text;
	using Microsoft.Data.SqlClient;
	using System.Threading;
	using System.Xml.Serialization;
	using MivoRia.Common.Core.Configuration;
	using MivoRia.Common.Core.IO;
	using MivoRia.Common.Core.Log;
	using MivoRia.Common.Core.Monitor;
	using MivoRia.Common.Core.Randomize;
	using MivoRia.Common.Core.Threading;
	using MivoRia.Common.Core.Utility;
	using MivoRia.Common.Core.Web;
	using MivoRia.Common.Interfaces.Core;

	[XmlRoot]
	/// <summary>
	/// DbBulk: this special class can save records in bulk to a DB and/or binary file (and vice versus).
	/// NOTE that this class Supports all 5 operations (insert, update, insert/update, delete and select), which internally does either 1 or 2 of the following: insert(s) / update(s) / select(s) / delete(s).
	/// </summary>
	public class DbBulk : Job, IBinaryReaderWriter, ICloneable, IComparable<DbBulk>, IEquatable<DbBulk>, IMonitorHeaderContentFooter, IRandomize {
		/// <summary>
		/// Operations that'll get performed when saving/loading a DbBulk to a DB (via DbConnection).
		/// </summary>
		public enum OperationType {
			/// <summary>
			/// Executes an "update"; if it fails, then it'll do an "insert."
			/// </summary>
			InsertUpdate,
			/// <summary>
			/// Do an insert command.
			/// </summary>
			Insert,
			/// <summary>
			/// Do an update command (one that updates 1 record).
			/// </summary>
			Update,
			/// <summary>
			/// Do a delete command.
			/// </summary>
			Delete,
			/// <summary>
			/// Do a select command.  If you do this, no DB-writer will save to data-file.
			/// </summary>
			Select,
			// names used by the back-end data objects: bulk inserts, and upserts (update, else insert)
			BulkInsert = Insert, DbBulkInsert = Insert, InsertOrUpdate = InsertUpdate, MergeAnyNew = InsertUpdate, UpsertByImportantColumns = InsertUpdate,
		}

		private byte _version = CurrentVersionValue; // current default version (so-as to help detecting whether a record has been saved using an 'Optional' field or not)

		/// <summary>
		/// Current version = 6.
		/// </summary>
		public const byte CurrentVersionValue = 6;

		/// <summary>
		/// Control files end with '.ctl' extension.
		/// </summary>
		public const string ExtensionControlFile = ".ctl";
		/// <summary>
		/// Search pattern for control files.
		/// </summary>
		public const string SearchPattern = "*" + ExtensionControlFile;

		/// <summary>
		/// Directory for successfully processed files.
		/// </summary>
		public const string DirectoryArchive = "archive";
		/// <summary>
		/// Directory for files that had an exception and should not be re-tried.
		/// </summary>
		public const string DirectoryArchiveBad = "archive_bad";
		/// <summary>
		/// Directory for files that had an exception which is fine to be ignored.
		/// </summary>
		public const string DirectoryArchiveIgnore = "archive_ignore";
		/// <summary>
		/// Directory for files that had an exception and should be re-tried.
		/// </summary>
		public const string DirectoryArchiveRetry = "archive_retry";

		/// <summary>
		/// Delete operation (string).
		/// </summary>
		public const string OperationDelete = "delete";

		/// <summary>
		/// Insert/update operation (string).
		/// </summary>
		public const string OperationInsertUpdate = "insertupdate";

		/// <summary>
		/// Insert operation (string).
		/// </summary>
		public const string OperationInsert = "insert";

		/// <summary>
		/// Select operation (string).
		/// </summary>
		public const string OperationSelect = "select";

		/// <summary>
		/// Update operation (string).
		/// </summary>
		public const string OperationUpdate = "update";

		/// <summary>
		/// Class name.
		/// </summary>
		public const string ClassName = "DbBulk";

		/// <summary>
		/// Randomize key for version.
		/// </summary>
		public const string RandomizeVersionKey = ClassName + "." + ConfigParameter.ParameterNames.Version;
		/// <summary>
		/// Randomize key for batch-size.
		/// </summary>
		public const string RandomizeBatchSizeKey = ClassName + "." + ConfigParameter.ParameterNames.BatchSize;
		/// <summary>
		/// Randomize key for check-for-duplicate-keys-during-select-checks.
		/// </summary>
		public const string RandomizeCheckForDuplicateKeysDuringSelectChecksKey = ClassName + "." + ConfigParameter.ParameterNames.CheckForDuplicateKeysDuringSelectChecks;
		/// <summary>
		/// Randomize key for count-parameters.
		/// </summary>
		public const string RandomizeCountParametersKey = ClassName + "." + ConfigParameter.ParameterNames.CountParameters;
		/// <summary>
		/// Randomize key for data-file.
		/// </summary>
		public const string RandomizeDataFileKey = ClassName + "." + ConfigParameter.ParameterNames.DataFile;
		/// <summary>
		/// Randomize key for do-bulk-select-check.
		/// </summary>
		public const string RandomizeDoBulkSelectCheckKey = ClassName + "." + ConfigParameter.ParameterNames.DoBulkSelectCheck;
		/// <summary>
		/// Randomize key for do-failover-inserts-to-updates.
		/// </summary>
		public const string RandomizeDoFailoverInsertsToUpdatesKey = ClassName + "." + ConfigParameter.ParameterNames.DoFailoverInsertsToUpdates;
		/// <summary>
		/// Randomize key for extra-where-clause.
		/// </summary>
		public const string RandomizeExtraWhereClauseKey = ClassName + "." + ConfigParameter.ParameterNames.ExtraWhereClause;
		/// <summary>
		/// Randomize key for has-shard.
		/// </summary>
		public const string RandomizeHasShardKey = ClassName + "." + ConfigParameter.ParameterNames.HasShard;
		/// <summary>
		/// Randomize key for is-binary.
		/// </summary>
		public const string RandomizeIsBinaryKey = ClassName + "." + ConfigParameter.ParameterNames.IsBinary;
		/// <summary>
		/// Randomize key for is-compressed.
		/// </summary>
		public const string RandomizeIsCompressedKey = ClassName + "." + ConfigParameter.ParameterNames.IsCompressed;
		/// <summary>
		/// Randomize key for operation.
		/// </summary>
		public const string RandomizeOperationKey = ClassName + "." + ConfigParameter.ParameterNames.Operation;
		/// <summary>
		/// Randomize key for record-index-end.
		/// </summary>
		public const string RandomizeRecordIndexEndKey = ClassName + "." + ConfigParameter.ParameterNames.RecordIndexEnd;
		/// <summary>
		/// Randomize key for record-index-start.
		/// </summary>
		public const string RandomizeRecordIndexStartKey = ClassName + "." + ConfigParameter.ParameterNames.RecordIndexStart;
		/// <summary>
		/// Randomize key for record-separator.
		/// </summary>
		public const string RandomizeRecordSeparatorKey = ClassName + "." + ConfigParameter.ParameterNames.RecordSeparator;
		/// <summary>
		/// Randomize key for shard.
		/// </summary>
		public const string RandomizeShardKey = ClassName + "." + ConfigParameter.ParameterNames.Shard;
		/// <summary>
		/// Randomize key for skip-select-check.
		/// </summary>
		public const string RandomizeSkipSelectCheckKey = ClassName + "." + ConfigParameter.ParameterNames.SkipSelectCheck;
		/// <summary>
		/// Randomize key for table.
		/// </summary>
		public const string RandomizeTableKey = ClassName + "." + ConfigParameter.ParameterNames.Table;
		/// <summary>
		/// Randomize key for text-field-escaper.
		/// </summary>
		public const string RandomizeTextFieldEscaperKey = ClassName + "." + ConfigParameter.ParameterNames.TextFieldEscaper;
		/// <summary>
		/// Randomize key for text-field-separator.
		/// </summary>
		public const string RandomizeTextFieldSeparatorKey = ClassName + "." + ConfigParameter.ParameterNames.TextFieldSeparator;
		/// <summary>
		/// Randomize key for throw-exception-if-no-records-modified.
		/// </summary>
		public const string RandomizeThrowExceptionIfNoRecordsModifiedKey = ClassName + "." + ConfigParameter.ParameterNames.ThrowExceptionIfNoRecordsModified;

		/// <summary>
		/// Bind-variable prefix for DB-parameter for Sql.
		/// </summary>
		internal const char BindVariablePrefixSql = '@';
		/// <summary>
		/// Bind-variable prefix for DB-parameter for Oracle.
		/// </summary>
		internal const char BindVariablePrefixOracle = ':';
		/// <summary>
		/// Default text-field separator.
		/// </summary>
		internal const char DefaultTextFieldSeparator = StringUtility.Comma;
		/// <summary>
		/// Default text-field escaper.
		/// </summary>
		internal const char DefaultTextFieldEscaper = StringUtility.DoubleQuote;

		/// <summary>
		/// Key builder separator.
		/// </summary>
		private const char KeyBuilderSeparator = '|';

		/// <summary>
		/// Maximum buffer size (64k - 1 bytes).
		/// </summary>
		internal const int MaxTextBufferSize = 65535;

		/// <summary>
		/// Record separator as a string for newline.
		/// </summary>
		internal static readonly string DefaultRecordSeparator = new string(StringUtility.Newline, 1);
		/// <summary>
		/// Batch-size limits.
		/// </summary>
		internal static readonly ConfigParameterIntegerLimits BatchSizeLimits = new ConfigParameterIntegerLimits(2000, 100, 50000);

		/// <summary>
		/// Parameter (string) name for "DbBulk output directory".
		/// </summary>
		private const string ParameterDirectoryOutput = "DbBulkDirectory";
		/// <summary>
		/// Default value for "DbBulk output directory".
		/// </summary>
		private const string ParameterDirectoryOutputDefault = @"c:\meldalor\dbbulk";
		/// <summary>
		/// Parameter (string) description for "DbBulk output directory".
		/// </summary>
		private const string ParameterDirectoryOutputDescription = "Specifies the directory in which to place DbBulk output files.";
		/// <summary>
		/// Parameter (bool) name for "DoArchiving".
		/// </summary>
		internal const string ParameterDoArchive = "DbBulkDoArchive";
		/// <summary>
		/// Default value for "DoArchiving".
		/// </summary>
		internal const bool ParameterDoArchiveDefault = true;
		/// <summary>
		/// Parameter (bool) description for "DoArchiving".
		/// </summary>
		internal const string ParameterDoArchiveDescription = "If true, it'll archive any successfully completed db-bulk files, in the sub-directory 'archive' if successful, or 'archive_bad' if not (whether archiving is turned on or off).";
		/// <summary>
		/// Parameter (string) name for "DbBulk remote machine".
		/// </summary>
		private const string ParameterRemoteMachine = "DbBulkRemoteMachine";
		/// <summary>
		/// Parameter (string) description for "DbBulk remote machine".
		/// </summary>
		private const string ParameterRemoteMachineDescription = "Specifies the remote-machine in which to send DbBulk output files.  If 'null', then it'll merely output the db-bulk file to the local machine's 'DbBulkDirectory' directory.";
		/// <summary>
		/// Parameter (string) name for "DbBulk min-#-of-days old to delete archived files".
		/// </summary>
		public const string ParameterMinDaysOldToDeleteArchivedFiles = "DbBulkMinDaysOldToDeleteArchivedFiles";
		/// <summary>
		/// Parameter (string) description for "DbBulk min-#-of-days old to delete archived files".
		/// </summary>
		internal const string ParameterMinDaysOldToDeleteArchivedFilesDescription = "Sets the min-#-of-days old that it'll take to delete old archived files.";
		/// <summary>
		/// Parameter (int) limits for "DbBulk min-#-of-days old to delete archived files".
		/// </summary>
		internal static readonly ConfigParameterIntegerLimits ParameterMinDaysOldToDeleteArchivedFilesLimits = new ConfigParameterIntegerLimits(15, 1, 730);
		/// <summary>
		/// Parameter (string) name for "DbBulk min-#-of-days old to delete non-archived files".
		/// </summary>
		public const string ParameterMinDaysOldToDeleteNonArchivedFiles = "DbBulkMinDaysOldToDeleteNonArchivedFiles";
		/// <summary>
		/// Parameter (string) description for "DbBulk min-#-of-days old to delete non-archived files".
		/// </summary>
		internal const string ParameterMinDaysOldToDeleteNonArchivedFilesDescription = "Sets the min-#-of-days old that it'll take to delete old non-archived files.";
		/// <summary>
		/// Parameter (int) limits for "DbBulk min-#-of-days old to delete non-archived files".
		/// </summary>
		internal static readonly ConfigParameterIntegerLimits ParameterMinDaysOldToDeleteNonArchivedFilesLimits = new ConfigParameterIntegerLimits(60, 10, 730);
		/// <summary>
		/// Parameter (string) name for "DbBulk Timeout seconds".
		/// </summary>
		internal const string ParameterTimeoutSec = "DbBulkTimeoutSec";
		/// <summary>
		/// Parameter (string) description for "DbBulk Timeout seconds".
		/// </summary>
		internal const string ParameterTimeoutSecDescription = "Sets the DB-command timeout-sec.";
		/// <summary>
		/// Parameter (int) limits for "DbBulk Timeout seconds".
		/// </summary>
		internal static readonly ConfigParameterIntegerLimits ParameterTimeoutSecLimits = new ConfigParameterIntegerLimits(300, 30, 900);
		/// <summary>
		/// Parameter (string) name for "DbBulk BulkSelectCheck Timeout seconds".
		/// </summary>
		internal const string ParameterTimeoutSecBulkSelectCheck = ParameterTimeoutSec + "BulkSelectCheck";
		/// <summary>
		/// Parameter (string) description for "DbBulk BulkSelectCheck Timeout seconds".
		/// </summary>
		internal const string ParameterTimeoutSecBulkSelectCheckDescription = "Sets the DB-command timeout-sec for bulk select checks.";
		/// <summary>
		/// Parameter (int) limits for "DbBulk BulkSelectCheck Timeout seconds".
		/// </summary>
		internal static readonly ConfigParameterIntegerLimits ParameterTimeoutSecBulkSelectCheckLimits = new ConfigParameterIntegerLimits(600, 30, 1800);
		/// <summary>
		/// Parameter (string) name for "DbBulk max-age-days for auto-retry".
		/// </summary>
		public const string ParameterAutoRetryMaxAgeDays = "DbBulkAutoRetryMaxAgeDays";
		/// <summary>
		/// Parameter (string) description for "DbBulk max-age-days for auto-retry".
		/// </summary>
		internal const string ParameterAutoRetryMaxAgeDaysDescription = "Set the maximum age of the failed file which is to be automatically retried.  If older, the file will get automatically deleted.";
		/// <summary>
		/// Parameter (int) limits for "DbBulk max-age-days for auto-retry".
		/// </summary>
		internal static readonly ConfigParameterIntegerLimits ParameterAutoRetryMaxAgeDaysLimits = new ConfigParameterIntegerLimits(7, 1, 30);
		/// <summary>
		/// Parameter (string) name for "DbBulk min-#-of-deadlocks before logging ERROR".
		/// </summary>
		internal const string ParameterMinDeadlocksBeforeLoggingError = "DbBulkMinDeadlocksBeforeLoggingError";
		/// <summary>
		/// Parameter (string) description for "DbBulk min-#-of-deadlocks before logging ERROR".
		/// </summary>
		internal const string ParameterMinDeadlocksBeforeLoggingErrorDescription = "Set the min-#-of-times loading the file will get deadlocked before starting to log ERROR instead of WARN.";
		/// <summary>
		/// Parameter (int) limits for "DbBulk min-#-of-deadlocks before logging ERROR".
		/// </summary>
		internal static readonly ConfigParameterIntegerLimits ParameterMinDeadlocksBeforeLoggingErrorLimits = new ConfigParameterIntegerLimits(10, 1, 1000);

		/// <summary>
		/// Randomize-parameter for version.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
		/// <summary>
		/// Randomize-parameter for batch-size.
		/// </summary>
		private static readonly RandomizeParameter RandomizeBatchSize = new RandomizeParameter(RandomizeBatchSizeKey, 1, 10);
		/// <summary>
		/// Randomize-parameter for check-for-duplicate-keys-during-select-checks.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCheckForDuplicateKeysDuringSelectChecks = new BooleanRandomizeParameter(RandomizeCheckForDuplicateKeysDuringSelectChecksKey);
		/// <summary>
		/// Randomize-parameter for count-parameters.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountParameters = new RandomizeParameter(RandomizeCountParametersKey, new long[] { 0, 0, 0, 1, 2, 3 });
		/// <summary>
		/// Randomize-parameter for data-file.
		/// </summary>
		private static readonly RandomizeParameter RandomizeDataFile = new EnglishStringRandomizeParameter(RandomizeDataFileKey, RandomizeStringCase.None, 8, 24);
		/// <summary>
		/// Randomize-parameter for do-bulk-select-check.
		/// </summary>
		private static readonly RandomizeParameter RandomizeDoBulkSelectCheck = new BooleanRandomizeParameter(RandomizeDoBulkSelectCheckKey);
		/// <summary>
		/// Randomize-parameter for do-failover-inserts-to-updates.
		/// </summary>
		private static readonly RandomizeParameter RandomizeDoFailoverInsertsToUpdates = new BooleanRandomizeParameter(RandomizeDoFailoverInsertsToUpdatesKey);
		/// <summary>
		/// Randomize-parameter for extra-where-clause.
		/// </summary>
		private static readonly RandomizeParameter RandomizeExtraWhereClause = new EnglishStringRandomizeParameter(RandomizeExtraWhereClauseKey, RandomizeStringCase.Mixed, 8, 24);
		/// <summary>
		/// Randomize-parameter for has-shard.
		/// </summary>
		private static readonly RandomizeParameter RandomizeHasShard = new BooleanRandomizeParameter(RandomizeHasShardKey, 20);
		/// <summary>
		/// Randomize-parameter for is-binary.
		/// </summary>
		private static readonly RandomizeParameter RandomizeIsBinary = new BooleanRandomizeParameter(RandomizeIsBinaryKey);
		/// <summary>
		/// Randomize-parameter for is-compressed.
		/// </summary>
		private static readonly RandomizeParameter RandomizeIsCompressed = new BooleanRandomizeParameter(RandomizeIsCompressedKey);
		/// <summary>
		/// Randomize-parameter for operation.
		/// </summary>
		private static readonly RandomizeParameter RandomizeOperation = new RandomizeParameter(RandomizeOperationKey, (long)OperationType.InsertUpdate, (long)OperationType.Select);
		/// <summary>
		/// Randomize-parameter for record-index-end.
		/// </summary>
		private static readonly RandomizeParameter RandomizeRecordIndexEnd = new RandomizeParameter(RandomizeRecordIndexEndKey, new long[] { 0, 0, 0, 1000, 2000, 3000 });
		/// <summary>
		/// Randomize-parameter for record-index-start.
		/// </summary>
		private static readonly RandomizeParameter RandomizeRecordIndexStart = new RandomizeParameter(RandomizeRecordIndexStartKey, new long[] { 0, 0, 0, 100, 200, 300 });
		/// <summary>
		/// Randomize-parameter for shard.
		/// </summary>
		private static readonly RandomizeParameter RandomizeShard = new EnglishStringRandomizeParameter(RandomizeShardKey, RandomizeStringCase.Upper, 8, 24);
		/// <summary>
		/// Randomize-parameter for record-separator.
		/// </summary>
		private static readonly RandomizeParameter RandomizeRecordSeparator = new RandomizeParameter(RandomizeRecordSeparatorKey, new char[] { '"', '|', '\'' }, 1);
		/// <summary>
		/// Randomize-parameter for skip-select-check.
		/// </summary>
		private static readonly RandomizeParameter RandomizeSkipSelectCheck = new BooleanRandomizeParameter(RandomizeSkipSelectCheckKey);
		/// <summary>
		/// Randomize-parameter for table.
		/// </summary>
		private static readonly RandomizeParameter RandomizeTable = new EnglishStringRandomizeParameter(RandomizeTableKey, RandomizeStringCase.Upper, 8, 24);
		/// <summary>
		/// Random text-field escapers.
		/// </summary>
		private static readonly RandomizeParameter RandomizeTextFieldEscaper = new RandomizeParameter(RandomizeTextFieldEscaperKey, new char[] { StringUtility.Comma, '|', StringUtility.Tab }, 1);
		/// <summary>
		/// Random text-field separator.
		/// </summary>
		private static readonly RandomizeParameter RandomizeTextFieldSeparator = new RandomizeParameter(RandomizeTextFieldSeparatorKey, new string[] { "\n", "\r\n", "XXX\n" });
		/// <summary>
		/// Randomize-parameter for throw-exception-if-no-records-modified.
		/// </summary>
		private static readonly RandomizeParameter RandomizeThrowExceptionIfNoRecordsModified = new BooleanRandomizeParameter(RandomizeThrowExceptionIfNoRecordsModifiedKey);

		/// <summary>
		/// Maps "DbBulkException" to 'list of strings' to retry the job.
		/// </summary>
		private static readonly Dictionary<string, List<string>> DictionaryExceptionTypesToRetry = new Dictionary<string, List<string>>() {
			{ "DbBulkException", new List<string>() { "a transport-level error has occurred", "invalid operation. the connection is closed.", "rerun the transaction." } },
			{ "KafkaException", new List<string>() { "producer fenced by newer instance", "timed out on" } },
			{ "SqlException", new List<string>() { "shutdown is in progress", "timeout expired." } }
		};

		private static bool _doArchive = true;
		private static int _maxAgeDaysToRetry = ParameterAutoRetryMaxAgeDaysLimits.DefaultInt;
		private static int _minDaysOldToDeleteArchivedFiles = ParameterMinDaysOldToDeleteArchivedFilesLimits.DefaultInt;
		private static int _minDaysOldToDeleteNonArchivedFiles = ParameterMinDaysOldToDeleteNonArchivedFilesLimits.DefaultInt;
		private static int _minDeadlocksBeforeLoggingError = ParameterMinDeadlocksBeforeLoggingErrorLimits.DefaultInt;
		private static int _timeoutSec = ParameterTimeoutSecLimits.DefaultInt;
		private static int _timeoutSecBulkSelectCheck = ParameterTimeoutSecBulkSelectCheckLimits.DefaultInt;
		private static string _directoryOutput = ParameterDirectoryOutputDefault;
		private static string _remoteMachine = null;

		// parameters related to serialization.
		private bool _allowMultipleRecordUpdates = false;
		private bool _checkForDuplicateKeysDuringSelectChecks = false;
		private bool _doBulkSelectCheck = false;
		private bool _doFailoverInsertsToUpdates = false;
		private bool _isBinary = true;
		private bool _isCompressed = false;
		private bool _isSuccess = false;
		private bool _isValidated = false;
		private bool _skipSelectCheck = false;
		private bool _throwExceptionIfNoRecordsModified = true;
		private char _textFieldEscaper = DefaultTextFieldEscaper; // " for a field that contains a comma
		private char _textFieldSeparator = DefaultTextFieldSeparator; // 44 = ','
		private DateTime _processingTimeUtc = DateTime.UtcNow;
		private DbCommand _cmd = null;
		private int _batchSize = BatchSizeLimits.DefaultInt;
		private double _spanDeletesTotalSec = 0.0; // seconds.
		private double _spanInsertsTotalSec = 0.0; // seconds.
		private double _spanUpdatesTotalSec = 0.0; // seconds.
		private double _spanSelectTotalSec = 0.0; // seconds.
		private Exception _firstException = null;
		private int _recordIndexCurrent = 0;
		private int _recordIndexProcessed = 0;
		private int _recordIndexStart = 0; // default start = 0;
		private int _recordIndexEnd = -1; // default end: -1 means no end
		private List<DataField> _listFieldsNonFixedNonReferential = new List<DataField>();
		private List<DataField> _listFieldsInsert = new List<DataField>();
		private List<DataField> _listFieldsInsertNonFixedNonReferential = new List<DataField>();
		private List<DataField> _listFieldsUpdate = new List<DataField>();
		private List<DataField> _listFieldsUpdateNonFixedNonReferential = new List<DataField>();
		private List<DataField> _listFieldsKey = new List<DataField>();
		private List<DataField> _listFieldsKeyNonFixed = new List<DataField>();
		private List<DataRecord> _listRecords = new List<DataRecord>();
		private List<DataRecord> _listRecordsInsert = new List<DataRecord>();
		private List<DataRecord> _listRecordsUpdate = new List<DataRecord>();
		private long _countDeletesTotal = 0;
		private long _countInsertsTotal = 0;
		private long _countNoChangesTotal = 0;
		private long _countSelectsTotal = 0;
		private long _countUpdatesTotal = 0;
		private OperationType _operation = OperationType.InsertUpdate; // default
		private string _controlFile = null; // control-file to xml file (maps to table name and fields)
		private string _dataFile = null;
		private string _extraWhereClause = null; // extra where clause (which includes modification statements)
		private string _firstExceptionMessage = null; // first exception message (if there is any)
		private string _operationString = OperationInsertUpdate;
		private string _recordSeparator = "\n"; // "\n" ASCII-char 10: default; delimits a record.
		private string _shard = null;
		private string _table = null; // table to save to
		private TimeSpan _processingSpan = TimeSpan.Zero;
        private StringBuilder _jsonRecordString = new StringBuilder(1024);
		private StopWatch _watch = null;
		private Dictionary<string, bool> _dictionaryBulkSelectCheck = null; // used for _doBulkSelectCheck; key is a [GetCompositeKeyForRecord() value]: value is: meaningless, it just needs a holder.

		// parameter-only variables.
		private DataFieldCollection _fields = new DataFieldCollection(); // holds the DataField's (fields needed to be stored to and restored from the DB)
		private List<DbBulkParameter> _listParameters = new List<DbBulkParameter>(); // an array of parameters that holds DbParameters; this is an 'Optional' XML class-member; added on version 2.

		/// <summary>
		/// The (static) directory in which to place db-bulk output files.
		/// </summary>
		public static string DirectoryOutput {
			get {
				return _directoryOutput;
			}
			set {
				_directoryOutput = value;
			}
		}

		/// <summary>
		/// If true, it'll archive any successfully completed db-bulk files, in the sub-directories 'archive'.
		/// </summary>
		public static bool DoArchive {
			get {
				return _doArchive;
			}
			set {
				_doArchive = value;
			}
		}
		/// <summary>
		/// Sets the min-#-of-days old that it'll take to delete old archived files.
		/// </summary>
		public static int MinDaysOldToDeleteArchivedFiles {
			get {
				return _minDaysOldToDeleteArchivedFiles;
			}
			set {
				_minDaysOldToDeleteArchivedFiles = ParameterMinDaysOldToDeleteArchivedFilesLimits.Validate(value);
			}
		}
		/// <summary>
		/// The min-#-of-times loading a file will get deadlocked before starting to log ERROR instead of WARN.
		/// </summary>
		public static int MinDeadlocksBeforeLoggingError {
			get => _minDeadlocksBeforeLoggingError;
		}
		/// <summary>
		/// Specifies the remote-machine in which to send DbBulk output files.  If 'null', then it'll merely output the db-bulk file to the local machine's 'DbBulkDirectory' directory.
		/// </summary>
		public static string RemoteMachine {
			get {
				return _remoteMachine;
			}
			set {
				_remoteMachine = value;
			}
		}

		/// <summary>
		/// Sets the DB-command timeout-sec.
		/// </summary>
		public static int TimeoutSec {
			get {
				return _timeoutSec;
			}
		}

		/// <summary>
		/// If true (and when using a multi-update statement in MS-SQL), allow multiple records to be updated at once.
		/// </summary>
		[XmlAttribute]
		public bool AllowMultipleRecordUpdates {
			get {
				return _allowMultipleRecordUpdates;
			}
			set {
				_allowMultipleRecordUpdates = value;
			}
		}

		/// <summary>
		/// Effective batch-size.
		/// </summary>
		[XmlAttribute]
		public int BatchSize {
			get {
				return _batchSize;
			}
			set {
				_batchSize = BatchSizeLimits.Validate(value);
			}
		}
		/// <summary>
		/// SQL-parameter-prefix.
		/// </summary>
		public char BindVariablePrefix {
			get {
				return BindVariablePrefixSql;
			}
		}
		/// <summary>
		/// When true, the select checks will determine whether there are any duplicates, where if so, an update will get set and no insert will proceed.  This is primarily for tables that allow a 'Insert' with no primary key (and thus duplicates).
		/// Useful for 'Select' and 'InsertUpdate'.
		/// </summary>
		[XmlAttribute]
		public bool CheckForDuplicateKeysDuringSelectChecks {
			get {
				return _checkForDuplicateKeysDuringSelectChecks;
			}
			set {
				_checkForDuplicateKeysDuringSelectChecks = value;
			}
		}

		/// <summary>
		/// Control-file name (if any) for this DbBulk file.  Use 'Serialize' to write to the control-file, and 'DbBulk.Deserialize' to read from the control-file.
		/// NOTE: If set when deserializing or serializing, the DataFile is relative to the ControlFile.
		/// </summary>
		[XmlIgnore]
		public string ControlFile {
			get {
				return _controlFile;
			}
			set {
				ConfigParameter.SetMember(ref _controlFile, value, 1024, typeof(DbBulk).Name + ".ControlFile", ConfigParameter.SetMemberOptions.Trim | ConfigParameter.SetMemberOptions.NullIfWhitespace | ConfigParameter.SetMemberOptions.NullIfTooLong);
			}
		}

		internal DbBulkJobController DbBulkJobControllerObject {
			get;
			set;
		}

		/// <summary>
		/// Restores the total count of all records processed so-far (from the underlying data-file) [READONLY].
		/// </summary>
		[XmlIgnore]
		public long CountAll {
			get => _countDeletesTotal + _countInsertsTotal + _countNoChangesTotal + _countSelectsTotal + _countUpdatesTotal;
		}
		/// <summary>
		/// Restores the total count of records deleted.
		/// </summary>
		[XmlIgnore]
		public long CountDeletes {
			get {
				return _countDeletesTotal;
			}
		}

		/// <summary>
		/// Returns the count for the number of fields in this instance [READONLY].
		/// </summary>
		[XmlIgnore]
		public int CountFields {
			get {
				return _fields.Fields.Count;
			}
		}

		/// <summary>
		/// Restores the total count of records inserted.
		/// </summary>
		[XmlIgnore]
		public long CountInserts {
			get {
				return _countInsertsTotal;
			}
		}

		/// <summary>
		/// Restores the total count of records where there were no changes that occurred (either because the update-where-clause filtered it out or because the data was unchanged [i.e., the insert/delete/update produced a rows-affected = 0]).
		/// </summary>
		[XmlIgnore]
		public long CountNoChanges {
			get => _countNoChangesTotal;
		}
		/// <summary>
		/// Returns the count for the number of parameters in the extra-where-clause in this instance [READONLY].
		/// </summary>
		[XmlIgnore]
		public int CountParameters {
			get {
				return _listParameters.Count;
			}
		}

		/// <summary>
		/// Restores the total count of records selected when checking for inserts/updates.
		/// </summary>
		[XmlIgnore]
		public long CountSelects {
			get {
				return _countSelectsTotal;
			}
		}

		/// <summary>
		/// Restores the total count of records updated.
		/// </summary>
		[XmlIgnore]
		public long CountUpdates {
			get {
				return _countUpdatesTotal;
			}
		}

		/// <summary>
		/// Data-file to load/save records from/to.  This may be a relative file (to the ControlFile), or an absolute file.
		/// </summary>
		[XmlAttribute]
		public string DataFile {
			get {
				return _dataFile;
			}
			set {
				ConfigParameter.SetMember(ref _dataFile, value, 1024, RandomizeDataFileKey, ConfigParameter.SetMemberOptions.Trim | ConfigParameter.SetMemberOptions.NullIfWhitespace | ConfigParameter.SetMemberOptions.NullIfTooLong);
				// A data file with no control file derives the control name by appending ".ctl";
				// Validate strips that extension again to find the data file.
				if (null == _controlFile)
					_controlFile = _dataFile + ExtensionControlFile; // setting data-file means that we will likely want a control-file (especially in case of an exception...)
			}
		}

		/// <summary>
		/// Does a bulk select check (which means it'll pull all the necessary data at once, rather than doing each record select check one at a time).  This improves performance per record.
		/// NOTE that if it fails, it'll ignore the failure and do the select checks one at a time.
		/// NOTE that DB connection timeouts may also occur depending upon the size of the data-file, and thus use the static timeout.
		/// NOTE that if this option is not preferred, then setting this false will cause the standard per record select checks.
		/// Useful for 'InsertUpdate' (on much larger DbBulk's); not too useful with 'Select' or small files for 'InsertUpdate'.
		/// </summary>
		[XmlAttribute]
		public bool DoBulkSelectCheck {
			get {
				return _doBulkSelectCheck;
			}
			set {
				_doBulkSelectCheck = value;
			}
		}

		/// <summary>
		/// If true, then after an 'insertupdate' operation if an 'insert' failed, this will try to see if we can still succeed by doing an 'update' after that 'insert'.  This is for the rare case where the records being inserted may exist (at the underlying DB) but the client application is unaware of that fact due to concurrency (i.e., another concurrent thread, event or client just did that same 'Insert', without us knowing).
		/// Useful with 'InsertUpdate' only.
		/// </summary>
		[XmlAttribute]
		public bool DoFailoverInsertsToUpdates {
			get {
				return _doFailoverInsertsToUpdates;
			}
			set {
				_doFailoverInsertsToUpdates = value;
			}
		}

		/// <summary>
		/// Extra where-clause.  For updates, this must include the where-clause (just not the 'WHERE' key-word).  This creates the control-file XML attribute.
		/// </summary>
		[XmlAttribute]
		public string ExtraWhereClause {
			get {
				return _extraWhereClause;
			}
			set {
				if (null != value && 0 < value.Trim().Length)
					_extraWhereClause = value.Trim();
				else
					_extraWhereClause = null;
			}
		}

		/// <summary>
		/// Field collection.
		/// </summary>
		[XmlIgnore]
		public DataFieldCollection FieldCollection {
			get {
				return _fields;
			}
		}

		/// <summary>
		/// First exception (if there is any).
		/// </summary>
		[XmlIgnore]
		public Exception FirstException {
			get => _firstException;
			private set => SetFirstException(value);
		}
		/// <summary>
		/// returns _firstExceptionMessage.
		/// </summary>
		[XmlIgnore]
		public string FirstExceptionMessage {
			get {
				return _firstExceptionMessage;
			}
		}
		/// <summary>
		/// Array fields that holds the DataField's (fields needed to be stored to and restored from the DB).
		/// </summary>
		[XmlArray]
		public List<DataField> Fields {
			get {
				return _fields.Fields;
			}
			set {
				_fields.Fields = value;
			}
		}

		/// <summary>
		/// Specifies a 'shard' and whether this db-bulk has one [readonly].
		/// </summary>
		public bool HasShard {
			get => !string.IsNullOrEmpty(_shard);
		}

		/// <summary>
		/// True if underlying data-file is a binary file.
		/// </summary>
		[XmlAttribute]
		public bool IsBinary {
			get {
				return _isBinary;
			}
			set {
				_isBinary = value;
			}
		}

		/// <summary>
		/// True if underlying data-file is compressed using GZip.
		/// </summary>
		[XmlAttribute]
		public bool IsCompressed {
			get {
				return _isCompressed;
			}
			set {
				_isCompressed = value;
			}
		}

		/// <summary>
		/// Is this a delete-able operation [READONLY].
		/// </summary>
		public bool IsDeleteable {
			get {
				return Operation == OperationType.Delete;
			}
		}

		/// <summary>
		/// Is this an insert-able operation [READONLY].  Note that this returns true if the operation is either 'Insert' or 'InsertUpdate'.
		/// </summary>
		public bool IsInsertable {
			get {
				return Operation == OperationType.Insert || Operation == OperationType.InsertUpdate;
			}
		}
		/// <summary>
		/// Is this DBBulk currently in a DBWork Queue?
		/// </summary>
		internal bool IsQueued {
			get;
			set;
		}

		/// <summary>
		/// Is this a select-able operation [READONLY].
		/// </summary>
		public bool IsSelectable {
			get {
				return Operation == OperationType.Select;
			}
		}

		/// <summary>
		/// Shows success after this DbBulk has executed/completed.
		/// </summary>
		public bool IsSuccess {
			get {
				return _isSuccess;
			}
		}

		/// <summary>
		/// Is this an update-able operation [READONLY].  Note that this returns true if the operation is either 'Update' or 'InsertUpdate'.
		/// </summary>
		public bool IsUpdateable {
			get {
				return Operation == OperationType.Update || Operation == OperationType.InsertUpdate;
			}
		}

		/// <summary>
		/// Operation type getter/setter.
		/// </summary>
		[XmlIgnore]
		public OperationType Operation {
			get {
				return _operation;
			}
			set {
				_operation = value;
				switch (_operation) {
				case OperationType.Delete:
					_operationString = OperationDelete;
					break;
				case OperationType.Insert:
					_operationString = OperationInsert;
					break;
				case OperationType.Update:
					_operationString = OperationUpdate;
					break;
				case OperationType.InsertUpdate:
				default:
					_operationString = OperationInsertUpdate;
					break;
				case OperationType.Select:
					_operationString = OperationSelect;
					break;
				}
			}
		}

		/// <summary>
		/// Operation-string is either: insert_update (default), insert, update, delete or select.
		/// </summary>
		[XmlAttribute("Operation")]
		public string OperationString {
			get {
				return _operationString;
			}
			set {
				_operationString = value;
				if (null != _operationString) {
					// translate string into operation type.
					switch (_operationString) {
					case OperationInsertUpdate:
					default:
						// Any unknown operation string falls back to insertupdate instead of
						// failing, so a misspelled control file performs insert-or-update.
						_operationString = OperationInsertUpdate; // the default: must make string valid.
						_operation = OperationType.InsertUpdate;
						break;
					case OperationInsert:
						_operation = OperationType.Insert;
						break;
					case OperationUpdate:
						_operation = OperationType.Update;
						break;
					case OperationSelect:
						_operation = OperationType.Select;
						break;
					case OperationDelete:
						_operation = OperationType.Delete;
						break;
					}
				} else {
					// default.
					_operationString = OperationInsertUpdate;
					_operation = OperationType.InsertUpdate;
				}
			}
		}
		/// <summary>
		/// An array of parameters that holds DbParameters; this is an 'Optional' XML class-member; added on version 2.
		/// </summary>
		[XmlArray]
		public List<DbBulkParameter> Parameters {
			get {
				return _listParameters;
			}
			set {
				_listParameters = value;
			}
		}
		/// <summary>
		/// The span of the time that it took to process the file.
		/// </summary>
		[XmlIgnore]
		public TimeSpan ProcessingSpan {
			get {
				return _processingSpan;
			}
		}
		/// <summary>
		/// The time when processing of the file started, in UTC [read-only].
		/// </summary>
		[XmlIgnore]
		public DateTime ProcessingTimeUtc {
			get {
				return _processingTimeUtc;
			}
		}

		/// <summary>
		/// For a select command, the record index (in 0...n-1) where we should stop processing retrieving data from the data-file based upon our db-operation selection [optional]. (if -1, then this is ignored).
		/// </summary>
		[XmlAttribute]
		public int RecordIndexEnd {
			get {
				return _recordIndexEnd;
			}
			set {
				_recordIndexEnd = value;
			}
		}
		/// <summary>
		/// For a select command, the record index (in 0...n-1) to start processing retrieving data from the data-file based upon our db-operation selection [optional].
		/// </summary>
		[XmlAttribute]
		public int RecordIndexStart {
			get {
				return _recordIndexStart;
			}
			set {
				_recordIndexStart = value;
			}
		}

		/// <summary>
		/// Record separator (if text) [optional].  To turn this off, set this to 'String.Empty'.
		/// </summary>
		[XmlAttribute]
		public string RecordSeparator {
			get {
				return _recordSeparator;
			}
			set {
				_recordSeparator = value != null ? value : String.Empty;
			}
		}

		/// <summary>
		/// Specifies a 'shard', which is appended to the table name for the output file
		///   which can be useful when a large table needs to be split into multiple output files
		///   for faster processing.  This creates the control-file XML attribute.
		/// </summary>
		[XmlAttribute]
		public string Shard {
			get => _shard;
			set => ConfigParameter.SetMember(ref _shard, value, 128, RandomizeShardKey, ConfigParameter.SetMemberOptions.NullIfWhitespace);
		}

		/// <summary>
		/// Skip-select-check.  This creates the control-file XML attribute.
		/// This works for either a 'Insert' or an 'Update' operation, or for a 'Select' operation where the basis for the db-bulk file is done via the db connection.
		/// </summary>
		[XmlAttribute]
		public bool SkipSelectCheck {
			get {
				return !((!this._skipSelectCheck) && (!IsDeleteable)) || IsSelectable;
			}
			set {
				_skipSelectCheck = value;
			}
		}
		/// <summary>
		/// Time-span for deletes - as number of seconds.
		/// </summary>
		public double SpanDeletesSec {
			get {
				return _spanDeletesTotalSec;
			}
		}
		/// <summary>
		/// Time-span for inserts - as number of seconds.
		/// </summary>
		public double SpanInsertsSec {
			get {
				return _spanInsertsTotalSec;
			}
		}
		/// <summary>
		/// Time-span for selects - as number of seconds.
		/// </summary>
		public double SpanSelectsSec {
			get {
				return _spanSelectTotalSec;
			}
		}
		/// <summary>
		/// Time-span for updates - as number of seconds.
		/// </summary>
		public double SpanUpdatesSec {
			get {
				return _spanUpdatesTotalSec;
			}
		}

		/// <summary>
		/// Table to save the records to.
		/// </summary>
		[XmlAttribute]
		public string Table {
			get {
				return _table;
			}
			set {
				ConfigParameter.SetMember(ref _table, value, 128, RandomizeTableKey, ConfigParameter.SetMemberOptions.Trim | ConfigParameter.SetMemberOptions.NullIfWhitespace | ConfigParameter.SetMemberOptions.NullIfTooLong);
			}
		}
		/// <summary>
		/// Useful for file-naming purposes.
		/// </summary>
		public string TableShard {
			get {
				var tableName = _table;
				if (this.HasShard) tableName += $"_{_shard}";
				tableName += $"_{_operation}";
				return tableName;
			}
		}

		/// <summary>
		/// Useful for retries
		/// </summary>
		public string TableShardOperationString {
			get {
				var tableName = _table;
				if (this.HasShard) tableName += $"_{_shard}";
				tableName += $"_{_operation}";
				return tableName;
			}
		}

		/// <summary>
		/// Text field escaper character.  This creates the control-file XML attribute.
		/// </summary>
		[XmlAttribute]
		public char TextFieldEscaper {
			get {
				return _textFieldEscaper;
			}
			set {
				_textFieldEscaper = value;
			}
		}

		/// <summary>
		/// Text field separator character.  This creates the control-file XML attribute.
		/// </summary>
		[XmlAttribute]
		public char TextFieldSeparator {
			get {
				return _textFieldSeparator;
			}
			set {
				_textFieldSeparator = value;
			}
		}

		/// <summary>
		/// If true, and during a 'delete' or 'update' operation; the record where clause must return at least 1 record after its execution.  In other words, for that record, it must have deleted and/or modified 1 or more records.
		/// If false, then it'll not have a where-clause and thus assumes that it can always do a 'delete' and/or 'update' on that record.
		/// This does not yet apply to 'insert', which is assumed to always succeed (unless a SQL-exception is thrown).
		/// </summary>
		[XmlAttribute]
		public bool ThrowExceptionIfNoRecordsModified {
			get {
				return _throwExceptionIfNoRecordsModified;
			}
			set {
				_throwExceptionIfNoRecordsModified = value;
			}
		}

		/// <summary>
		/// Versions: { 1 = original; 2 = added the parameter feature; 3 = added the DoBulkSelectCheck and DoInsertUpdate;  4 = added the OperationType.Select and no-change count; 6 = added shard }.  Version 6 is the active version.
		/// </summary>
		[XmlIgnore]
		public byte Version {
			get {
				return _version;
			}
			private set {
				_version = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValue);
			}
		}

		/// <summary>
		/// Standard constructor.
		/// </summary>
		public DbBulk() {
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="table">The DB table to save/restore to/from.</param>
		public DbBulk(string table) : this(table, OperationType.InsertUpdate, null, null, true, false, DefaultRecordSeparator, StringUtility.Comma, StringUtility.DoubleQuote) {
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="table">The DB table to save/restore to/from.</param>
		/// <param name="operation">Operation to save data with.</param>
		/// <param name="isBinary">[@param] Whether data-file will be binary or text.</param>
		/// <param name="isCompressed">[@param] Whether data-file will be compressed using gzip.</param>
		public DbBulk(string table, OperationType operation, bool isBinary, bool isCompressed) : this(table, operation, null, null, isBinary, isCompressed, DefaultRecordSeparator, StringUtility.Comma, StringUtility.DoubleQuote) {
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="table">The DB table to save/restore to/from.</param>
		/// <param name="operation">Operation to save data with.</param>
		/// <param name="controlFile">[@param] Name of control-file.</param>
		/// <param name="dataFile">[@param] Name of data-file.</param>
		/// <param name="isBinary">[@param] Whether data-file will be binary or text.</param>
		/// <param name="isCompressed">[@param] Whether data-file will be compressed using gzip.</param>
		public DbBulk(string table, OperationType operation, string controlFile, string dataFile, bool isBinary, bool isCompressed) : this(table, operation, controlFile, dataFile, isBinary, isCompressed, DefaultRecordSeparator, StringUtility.Comma, StringUtility.DoubleQuote) {
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="table">The DB table to save/restore to/from.</param>
		/// <param name="operation">Operation to save data with.</param>
		/// <param name="controlFile">[@param] Name of control-file.</param>
		/// <param name="dataFile">[@param] Name of data-file.</param>
		/// <param name="isBinary">[@param] Whether data-file will be binary or text.</param>
		/// <param name="isCompressed">[@param] Whether data-file will be compressed using gzip.</param>
		/// <param name="recordSeparator">[@param] Record separator (if text) [optional].</param>
		/// <param name="textFieldSeparator">[@param] Field separator (if text).</param>
		/// <param name="textFieldEscaper">[@param] Field escaper (if text).</param>
		public DbBulk(string table, OperationType operation, string controlFile, string dataFile, bool isBinary, bool isCompressed, string recordSeparator, char textFieldSeparator, char textFieldEscaper) {
			Table = table;
			Operation = operation;
			if (null != controlFile)
				ControlFile = controlFile;
			if (null != dataFile)
				DataFile = dataFile;
			IsBinary = isBinary;
			IsCompressed = isCompressed;
			RecordSeparator = recordSeparator;
			TextFieldEscaper = textFieldEscaper;
			TextFieldSeparator = textFieldSeparator;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		public DbBulk(DbBulk copyFrom) {
			_batchSize = copyFrom._batchSize;
			_controlFile = copyFrom._controlFile;
			_checkForDuplicateKeysDuringSelectChecks = copyFrom._checkForDuplicateKeysDuringSelectChecks;
			_countDeletesTotal = copyFrom._countDeletesTotal;
			_countInsertsTotal = copyFrom._countInsertsTotal;
			_countNoChangesTotal = copyFrom._countNoChangesTotal;
			_countSelectsTotal = copyFrom._countSelectsTotal;
			_countUpdatesTotal = copyFrom._countUpdatesTotal;
			_dataFile = copyFrom._dataFile;
			_doBulkSelectCheck = copyFrom._doBulkSelectCheck;
			_doFailoverInsertsToUpdates = copyFrom._doFailoverInsertsToUpdates;
			_extraWhereClause = copyFrom._extraWhereClause;
			Fields = new List<DataField>(copyFrom.Fields);
			_firstExceptionMessage = copyFrom._firstExceptionMessage;
			_isBinary = copyFrom._isBinary;
			_isCompressed = copyFrom._isCompressed;
			if (null != copyFrom._listParameters)
				_listParameters = new List<DbBulkParameter>(copyFrom._listParameters);
			Operation = copyFrom._operation;
			_recordIndexEnd = copyFrom._recordIndexEnd;
			_recordIndexStart = copyFrom._recordIndexStart;
			_recordSeparator = copyFrom._recordSeparator;
			_shard = copyFrom._shard;
			_skipSelectCheck = copyFrom._skipSelectCheck;
			_table = copyFrom._table;
			_textFieldEscaper = copyFrom._textFieldEscaper;
			_textFieldSeparator = copyFrom._textFieldSeparator;
			_throwExceptionIfNoRecordsModified = copyFrom._throwExceptionIfNoRecordsModified;
			_version = copyFrom._version;
		}

		/// <summary>
		/// Deserialize an DbBulk class instance from a control-file (as XML).
		/// </summary>
		/// <returns>The DbBulk class instance that is generated upon successful completion; otherwise throws an XmlFileException or XmlException upon any error.</returns>
		/// <param name="controlFile">Control-file.</param>
		public static DbBulk Deserialize(string controlFile) {
			DbBulk dbBulk = XmlUtility.Deserialize<DbBulk>(controlFile);
			// the start index will be incremented during any serialization, but the index start param should be stick at the given start.
			dbBulk._recordIndexProcessed = dbBulk._recordIndexStart;

			// set control-file.
			dbBulk._controlFile = controlFile;
			return dbBulk;
		}

		/// <summary>
		/// Returns a dictionary of version-specific parameters.
		/// </summary>
		/// <param name="version">Version.</param>
		/// <param name="parameters">List of randomization parameters.</param>
		/// <returns>Dictionary of parameters that match the version.</returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Add parameters to the given config-parameter collection.  Only adds if not already in collection.
		/// NOTE that for isDbBulkService, this only adds _in addition_ to the DbBulk.AddParameters(params, false)
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters, bool isDbBulkService) {
			if (!isDbBulkService) {
				// the following are for non-db-bulk-services that use DbBulk but *do not* want to use these db-bulk parameters.
				parameters.Add(new StringConfigParameter(ParameterDirectoryOutput, ParameterDirectoryOutputDescription, ParameterDirectoryOutputDefault, delegate (string x) { _directoryOutput = x; }));
				parameters.Add(new StringConfigParameter(ParameterRemoteMachine, ParameterRemoteMachineDescription, null, delegate (string x) { _remoteMachine = x; }));
			} else {
				// the following are for db-bulk services.
				parameters.Add(new BoolConfigParameter(ParameterDoArchive, ParameterDoArchiveDescription, ParameterDoArchiveDefault, delegate (bool x) { _doArchive = x; }));
				parameters.Add(new IntConfigParameter(ParameterMinDaysOldToDeleteArchivedFiles, ParameterMinDaysOldToDeleteArchivedFilesDescription, ParameterMinDaysOldToDeleteArchivedFilesLimits, delegate (int x) { _minDaysOldToDeleteArchivedFiles = x; }));
				parameters.Add(new IntConfigParameter(ParameterMinDaysOldToDeleteNonArchivedFiles, ParameterMinDaysOldToDeleteNonArchivedFilesDescription, ParameterMinDaysOldToDeleteNonArchivedFilesLimits, delegate (int x) { _minDaysOldToDeleteNonArchivedFiles = x; }));
				parameters.Add(new IntConfigParameter(ParameterTimeoutSec, ParameterTimeoutSecDescription, ParameterTimeoutSecLimits, delegate (int x) { _timeoutSec = x; }));
				parameters.Add(new IntConfigParameter(ParameterTimeoutSecBulkSelectCheck, ParameterTimeoutSecBulkSelectCheckDescription, ParameterTimeoutSecBulkSelectCheckLimits, delegate (int x) { _timeoutSecBulkSelectCheck = x; }));
				parameters.Add(new IntConfigParameter(ParameterAutoRetryMaxAgeDays, ParameterAutoRetryMaxAgeDaysDescription, ParameterAutoRetryMaxAgeDaysLimits, delegate (int x) { _maxAgeDaysToRetry = x; }));
				parameters.Add(new IntConfigParameter(ParameterMinDeadlocksBeforeLoggingError, ParameterMinDeadlocksBeforeLoggingErrorDescription, ParameterMinDeadlocksBeforeLoggingErrorLimits, delegate (int x) { _minDeadlocksBeforeLoggingError = x; }));
			}
		}
		/// <summary>
		/// Deletes old archived-file(s), when doing 'DbBulk' files.
		/// </summary>
		/// <param name="dirArchive">Archive directory.</param>
		/// <returns>The number of files deleted []</returns>
		public static long DeleteOldArchivedFiles(string dirArchive, ILogger log) => DeleteOldFiles(dirArchive, _minDaysOldToDeleteArchivedFiles, log);

		/// <summary>
		/// Deletes old non-archived-file(s), when doing 'DbBulk' files.
		/// </summary>
		/// <param name="dir">Archive directory.</param>
		/// <returns>The number of files deleted []</returns>
		public static long DeleteOldNonArchivedFiles(string dir, ILogger log) => DeleteOldFiles(dir, _minDaysOldToDeleteNonArchivedFiles, log);

		private static long DeleteOldFiles(string dir, int minDaysOldToDeleteFiles, ILogger log) {

			if (!Directory.Exists(dir))
				return 0;

			var t = new LoggerTimer(log, $"(min-days-old-to-delete={minDaysOldToDeleteFiles}, dir=\"{dir}\")");

			var fileNames = Directory.GetFiles(dir);
			var fileNamesCount = fileNames.Length;
			string fileName;
			FileInfo info;
			TimeSpan span;
			var utcNow = DateTime.UtcNow;
			for (int index = 0; index < fileNamesCount; index++) {
				fileName = fileNames[index];
				info = new FileInfo(fileName);
				span = utcNow - info.LastWriteTimeUtc;
				if (span.TotalDays >= minDaysOldToDeleteFiles) {
					if (FileUtility.DeleteSafe(fileName, log, LoggerLevel.Warn))
						t.Counter++;
				}
			}

			if (0 < t.Counter)
				t.Stop();

			return t.Counter;
		}
		/// <summary>
		/// Moves archived file(s) back to the designated input directory for retry, when doing 'DbBulk' files; but only those files that haven't exceeded the max-age.
		/// </summary>
		/// <param name="dirArchive">Archive directory.</param>
		/// <param name="parentDir">Parent directory containing the archive.</param>
		/// <param name="log">Log to use.</param>
		/// <returns>The number of files moved.</returns>
		public static long RetryArchivedFiles(string dirArchive, string parentDir, ILogger log) {

			if (!Directory.Exists(dirArchive))
				return 0;

			var t = new LoggerTimer(log, $"(max-days-old-to-delete={_maxAgeDaysToRetry}, dir=\"{dirArchive}\")");
			var utcNow = DateTime.UtcNow;

			var fileNames = DirectoryUtility.GetSortedFiles(dirArchive, SearchPattern);
			int deleteCount = 0;
			var fileNamesCount = fileNames.Length;
			for (int index = 0; index < fileNamesCount; index++) {
				var controlFile = fileNames[index];

				// first check the max-age-of-file-in-days.
				var fileInfo = new FileInfo(controlFile);
				// The data file is the control file's name with ".ctl" removed, in the same
				// archive directory. Files past the max age, or missing their data file, have only
				// the control file deleted.
				var fileName = fileInfo.Name.Replace(ExtensionControlFile, string.Empty);
				var dataFile = $"{dirArchive}\\{fileName}";
				var spanDays = utcNow - fileInfo.LastWriteTimeUtc;
				// Age is measured from the control file's last write, which MoveToArchive
				// refreshes when it rewrites a failed file.
				if (spanDays.TotalDays <= _maxAgeDaysToRetry &&
					File.Exists(dataFile)) {
					FileUtility.CopyToDirectory(dataFile, parentDir, true);
					FileUtility.CopyToDirectory(controlFile, parentDir, true);
					t.Counter++;
				} else {
					if (FileUtility.DeleteSafe(controlFile, log, LoggerLevel.Warn))
						deleteCount++;
				}
			}

			if (0 < t.Counter || 0 < deleteCount) {
				if (0 < deleteCount)
					t.Suffix = $"deletes={deleteCount}";
				t.Stop();
			}

			return t.Counter;
		}

		/// <summary>
		/// Given an object, it'll derive a string, given null -> string.empty.
		/// </summary>
		/// <returns>value.</returns>
		/// <param name="value">Value.</param>
		public static string GetKeyStringValue(object value) {
			var ret = value != null ? value.ToString() : null;
			if (null == ret) {
				ret = String.Empty;
			}
			return ret;
		}

		/// <summary>
		/// Checks whether given exception is of DbBulkException type, and then also specifically whether that results in a retry job for the DbBulk.
		/// </summary>
		/// <returns></returns>
		/// <param name="firstException">First DbBulk firstException.</param>
		public static bool CheckFirstExceptionForRetry(Exception firstException) {
			if (null == firstException) return false;

			List<string> allAllowedMessages;
			// Matching uses the exception's short type name, so any class named, for example,
			// "SqlException" qualifies whatever its namespace. The retry table's phrases must be
			// lowercase because the message is lowercased before matching.
			if (DictionaryExceptionTypesToRetry.TryGetValue(firstException.GetType().Name, out allAllowedMessages)) {
				var message = firstException.Message.ToLowerInvariant();
				if (!String.IsNullOrEmpty(message)) {
					foreach (var allowedMessage in allAllowedMessages) {
						if (message.Contains(allowedMessage))
							return true;
					}
				}
			}

			return false;
		}
		/// <summary>
		/// Make a file-name given a table-name, a suffix, an operation-type, a time-stamp and a record-index.
		/// </summary>
		/// <returns>File-name; this includes the directory.</returns>
		/// <param name="directoryOutput">Directory output.</param>
		/// <param name="tableName">Table name.</param>
		/// <param name="operationType">Operation type.</param>
		/// <param name="suffix">Suffix.</param>
		/// <param name="utcTimestamp">UTC timestamp.</param>
		/// <param name="isCompressed">Whether to make a gz extension (option: true) or not.</param>
		public static string MakeFileName(string directoryOutput, string tableName, OperationType operationType, string suffix, DateTime? utcTimestamp, bool isCompressed) {
			return MakeFileName(directoryOutput, tableName + "_" + operationType.ToString().ToLowerInvariant() + suffix, utcTimestamp, isCompressed);
		}
		/// <summary>
		/// Make a file-name given a file prefix, a time-stamp and a record-index.
		/// </summary>
		/// <returns>fileName.</returns>
		/// <param name="directoryOutput">Directory output.</param>
		/// <param name="prefix">Prefix.</param>
		/// <param name="utcTimestamp">UTC timestamp.</param>
		/// <param name="isCompressed">Whether to make a gz extension (option: true) or not.</param>
		public static string MakeFileName(string directoryOutput, string prefix, DateTime? utcTimestamp, bool isCompressed) {
			return FileUtility.ConcatenateDirectoryAndFile(directoryOutput, MakeSearchName(prefix, utcTimestamp, isCompressed));
		}
		/// <summary>
		/// Make a file-name given a time-stamp.
		/// </summary>
		/// <returns>File-name; ** WITHOUT THE DIRECTORY **.</returns>
		/// <param name="tableName">Table name.</param>
		/// <param name="operationType">Operation type.</param>
		/// <param name="suffix">Suffix.</param>
		/// <param name="utcTimestamp">UTC timestamp.</param>
		/// <param name="isCompressed">Whether to make a gz extension (option: true) or not.</param>
		public static string MakeSearchName(string tableName, OperationType operationType, string suffix, DateTime? utcTimestamp, bool isCompressed) {
			return MakeSearchName(tableName + "_" + operationType.ToString().ToLowerInvariant() + suffix, utcTimestamp, isCompressed);
		}
		/// <summary>
		/// Make a file-name given a time-stamp.
		/// </summary>
		/// <returns>File-name; ** WITHOUT THE DIRECTORY **.</returns>
		/// <param name="prefix">Prefix.</param>
		/// <param name="utcTimestamp">UTC timestamp.</param>
		/// <param name="isCompressed">Whether to make a gz extension (option: true) or not.</param>
		public static string MakeSearchName(string prefix, DateTime? utcTimestamp, bool isCompressed) {
			return String.Format(CultureInfo.InvariantCulture, "{0}_{1}{2}{3}", prefix, utcTimestamp.HasValue ? DateTimeUtility.GetString(utcTimestamp.Value, DateTimeUtility.Format.Full) : "??????????????", ".dat", isCompressed ? ".gz" : String.Empty);
		}

		private void PrepareCommand(bool useTransaction) {
			PrepareCommand(useTransaction, false);
		}

		private void PrepareCommand(bool useTransaction, bool isBulkSelectCheck) {
			// The command is created once with the timeout for its first use. Later preparations
			// keep it, so if the first use was a bulk select check, every later statement keeps
			// the longer bulk timeout.
			if (null == _cmd) {
				_cmd = new SqlCommand();
				_cmd.CommandTimeout = !isBulkSelectCheck ? _timeoutSec : _timeoutSecBulkSelectCheck;
			} else {
				_cmd.Parameters.Clear();
			}
			if (null == _cmd.Connection)
				_cmd.Connection = this.Connection as DbConnection;
			// The transaction is started once per command and reused by later Prepare calls,
			// because Parameters.Clear keeps the transaction. ProcessRecords commits it only after
			// all four steps of a batch.
			if (useTransaction && null == _cmd.Transaction) // null == _cmd.Transaction means that _cmd.ExecuteReader() requies a 'null' transaction to be passed in.
				_cmd.Transaction = _cmd.Connection.BeginTransaction();
		}

		private void PrepareExtraWhereClauseParameters() {
			int count;

			count = _listParameters.Count;
			if (0 < count) {
				foreach (var parameter in _listParameters)
					parameter.AddBindParameter(_cmd);
			}
		}

		/// <summary>
		/// Nullable fields compare through ISNULL so that a NULL key matches a NULL bound value.
		/// The numeric/string fallback (0 or '') also makes NULL equal to 0 or '' in each case.
		/// </summary>
		private void ApplyFieldToWhereClause(System.Text.StringBuilder s, DataField field, char bindVarPrefix, bool allowAddBindParameter) {
			if (!field.HasFixedModifyStatement) {
				if (!field.IsNullable)
					s.AppendFormat("{0}={1}{0}", field.Name, bindVarPrefix);
				else if (field.IsNumeric)
					s.AppendFormat("ISNULL({0},0)=ISNULL({1}{0},0)", field.Name, bindVarPrefix);
				else
					s.AppendFormat("ISNULL({0},'')=ISNULL({1}{0},'')", field.Name, bindVarPrefix);
				if (allowAddBindParameter)
					field.AddBindParameter(_cmd);
			} else /* (field.HasFixedModifyStatement) */ {
				if (!field.IsNullable)
					s.AppendFormat("{0}={1}", field.Name, field.FixedModifyStatement);
				else if (field.IsNumeric)
					s.AppendFormat("ISNULL({0},0)={1}", field.Name, field.FixedModifyStatement);
				else
					s.AppendFormat("ISNULL({0},'')={1}", field.Name, field.FixedModifyStatement);
			}
		}

		private void PrepareDeleteCommand() {
			var bindVarPrefix = BindVariablePrefix;
			int fieldsCount, fieldIndex;
			DataField field;
			var sbu = new StringBuilder(1024);

			PrepareCommand(true);

			fieldsCount = _listFieldsKey.Count;
			// The WHERE clause is built from all key fields in key order, but parameters are added
			// only for non-fixed keys. ProcessDeletes binds by position, counting only the
			// non-fixed keys.
			for (fieldIndex = 0; fieldIndex < fieldsCount; fieldIndex++) {
				field = _listFieldsKey[fieldIndex];
				if (0 == sbu.Length)
					sbu.AppendFormat("DELETE FROM {0} WHERE ", _table);
				else
					sbu.Append(" AND ");
				ApplyFieldToWhereClause(sbu, field, bindVarPrefix, true);
			}
			if (null != _extraWhereClause) {
				sbu.AppendFormat(" AND {0}", _extraWhereClause);
				PrepareExtraWhereClauseParameters();
			}

			_cmd.CommandText = sbu.ToString();
		}

		private void PrepareInsertCommand() {
			var bindVarPrefix = BindVariablePrefix;
			DataField field, f;
			int fieldsCount, fieldIndex;
			int fieldsNonFixedNonReferentialCount;
			var sbu = new StringBuilder(1024);

			PrepareCommand(true);

			fieldsCount = _listFieldsInsert.Count;
			for (fieldIndex = 0; fieldIndex < fieldsCount; fieldIndex++) {
				field = _listFieldsInsert[fieldIndex];
				if (0 == sbu.Length)
					sbu.AppendFormat("INSERT INTO {0} (", _table);
				else
					sbu.Append(",");
				sbu.Append(field.Name);
			}
			sbu.Append(")");
			for (fieldIndex = 0; fieldIndex < fieldsCount; fieldIndex++) {
				field = _listFieldsInsert[fieldIndex];
				sbu.Append(0 == fieldIndex ? " VALUES(" : ",");
				if (!field.HasFixedModifyStatement) {
					f = field;
					if (field.HasReferentialFieldIndex)
						f = _fields[field.ReferentialFieldIndex];
					sbu.AppendFormat("{0}{1}", bindVarPrefix, f.Name);
				} else {
					sbu.AppendFormat("{0}", field.FixedModifyStatement);
				}
			}
			sbu.Append(")");

			// Parameters are added only for non-fixed, non-referential fields. A referential
			// field's VALUES entry reuses the parameter name of the field it points to, so one
			// bound value feeds both columns.
			fieldsNonFixedNonReferentialCount = _listFieldsInsertNonFixedNonReferential.Count;
			for (fieldIndex = 0; fieldIndex < fieldsNonFixedNonReferentialCount; fieldIndex++) {
				field = _listFieldsInsertNonFixedNonReferential[fieldIndex];
				field.AddBindParameter(_cmd);
			}

			_cmd.CommandText = sbu.ToString();
		}

		/// <summary>
		/// Returns the insert-able or update-able values of the given record as a JSON object string.
		/// </summary>
		public string GetJsonRecordString(DataRecord record) {
			var bindVarPrefix = BindVariablePrefix;
			DataField field;
			var fieldsCount = _fields.Count;
			int keyValuePairsCount = 0;
			_jsonRecordString.Clear();

			for (int i = 0; i < fieldsCount; i++) {
				field = _fields[i];
				if (field.HasFixedModifyStatement) {
					AddToJsonRecordValue(field, field.FixedModifyStatement, ref keyValuePairsCount);
				}
				else if (field.IsInsertable || field.IsUpdateable) {
					// Values are taken from the record slot that Validate assigned as DataIndex.
					var fieldValue = record[field.DataIndex].Value;
					if (null != fieldValue) {
						string value;
						if (fieldValue is DateTime fieldValueDateTime)
							value = fieldValueDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
						else if (fieldValue is bool fieldValueBool)
							value = fieldValueBool ? "true" : "false";
						else
							value = fieldValue.ToString();

						AddToJsonRecordValue(field, value, ref keyValuePairsCount);
					}
				}
			}

			//adds last '}'
			if (0 < _jsonRecordString.Length)
				_jsonRecordString.Append('}');

			return _jsonRecordString.ToString(); // returns "string.Empty" if '0 == _jsonRecordString.Length'
		}

		/// <summary>
		/// Add a "key/value" pair to the _jsonRecordString string builder:
		/// "key": value "," "key": value "}"
		/// </summary>
		/// <param name="field"></param>
		/// <param name="value"></param>
		/// <param name="countKeyValuePairs"></param>
		private void AddToJsonRecordValue(DataField field, string value, ref int countKeyValuePairs)
		{
			// The first pair opens the object. The closing brace is added by the caller only when
			// at least one pair was written, so a record with no values yields an empty string.
			if (countKeyValuePairs++ == 0)
				_jsonRecordString.Append('{');
			else
				_jsonRecordString.Append(',');

			_jsonRecordString.Append('"').Append(field.Name).Append("\":");
			switch (field.DataTypeValue)
			{
				case DataType.DateTime:
				case DataType.String:
				case DataType.DateTimeNullable:
					_jsonRecordString.Append('"').Append(JsonObject.ConvertStringToJson(value, null)).Append('"');
					break;
				default:
					_jsonRecordString.Append(value);
					break;
			}
		}

		private void PrepareSelectCommand() {
			DataField field;
			int fieldsCount, fieldIndex;
			var sbu = new StringBuilder(1024);
			var sbuOrderBy = new StringBuilder();

			PrepareCommand(false);
			fieldsCount = _fields.Count;
			for (fieldIndex = 0; fieldIndex < fieldsCount; fieldIndex++) {
				field = _fields[fieldIndex];
				sbu.AppendFormat("{0} {1}", 0 < fieldIndex ? "," : "SELECT", field.Name);
				if (field.IsOrdered)
					sbuOrderBy.AppendFormat("{0}{1}", 0 < sbuOrderBy.Length ? ", " : " ORDER BY ", field.Name);
			}
			sbu.AppendFormat(" FROM {0}", _table);

			// apply extra where-clause to 'select' command as well upon which we're basing the db-bulk file
			if (null != _extraWhereClause) {
				sbu.AppendFormat(" WHERE {0}", _extraWhereClause);
				PrepareExtraWhereClauseParameters();
			}

			if (0 < sbuOrderBy.Length)
				sbu.Append(sbuOrderBy.ToString());

			_cmd.CommandText = sbu.ToString();
		}

		private void PrepareSelectCheckCommand() {
			// NOTE that if we're doing a bulk-select-count-check, then we don't need to do a select check for each individual record.
			if (_doBulkSelectCheck && null != _dictionaryBulkSelectCheck)
				return;

			var bindVarPrefix = BindVariablePrefix;
			var sbu = new StringBuilder(1024);

			// we're doing a 'delete or where exists' check.
			PrepareCommand(true, _doBulkSelectCheck);
			if (!_doBulkSelectCheck) {
				foreach (DataField field in _listFieldsKey) {
					if (0 == sbu.Length)
						sbu.AppendFormat("SELECT COUNT(1) FROM {0} WHERE ", _table);
					else
						sbu.Append(" AND ");
					ApplyFieldToWhereClause(sbu, field, bindVarPrefix, true);
				}
				_cmd.CommandText = sbu.ToString();
			} else {
				// we're doing a 'bulk select count' check.
				ProcessSelectCheckBulk();
			}
		}

		/// <summary>
		/// Loads every existing key of the table once, so each record's existence check becomes a
		/// dictionary lookup instead of one query per record. Key fields with a fixed statement
		/// become WHERE filters rather than selected columns, so the reader's column order equals
		/// _listFieldsKeyNonFixed.
		/// </summary>
		private void ProcessSelectCheckBulk() {
			var t = new LoggerTimer(base.Log, "file='" + _dataFile + "'");
			var sbu = new StringBuilder();
			var sbuWhereClause = new StringBuilder();
			char bindVarPrefix = BindVariablePrefix;

			// build the select-where-statement.
			foreach (DataField field in _listFieldsKey) {
				if (!field.HasFixedModifyStatement) {
					if (0 == sbu.Length)
						sbu.Append("SELECT ");
					else
						sbu.Append(", ");
					sbu.Append(field.Name);
				} else {
					if (0 == sbuWhereClause.Length)
						sbuWhereClause.Append(" WHERE ");
					else
						sbuWhereClause.Append(" AND ");
					ApplyFieldToWhereClause(sbuWhereClause, field, bindVarPrefix, false);
				}
			}
			sbu.AppendFormat(" FROM {0}", _table);
			if (0 < sbuWhereClause.Length)
				sbu.Append(sbuWhereClause.ToString());

			// The count query runs first to size the dictionary; for example, 1000 rows give a
			// capacity of 1 + 1.5 * 1000 = 1501. A count of 0 skips the key read entirely.
			var selectCountCommandText = string.Format(CultureInfo.InvariantCulture, "SELECT COUNT(1) FROM {0}{1}", _table, sbuWhereClause.ToString());
			var ret = true;
			DbDataReader oReader = null;
			try {
				_cmd.CommandText = selectCountCommandText;
				var oCount = (int)_cmd.ExecuteScalar();
				if (0 < oCount) {
					// Sized at one and a half times the row count to lower hashing collisions.
					_dictionaryBulkSelectCheck = new Dictionary<string, bool>((int)((1.0) + ((1.5) * oCount))); // increase capacity so to reduce hashing conflicts and hopefully expedite run-time.
					_cmd.CommandText = sbu.ToString();
					DataField f;
					var sbuKey = new StringBuilder();
					var nonFixedFieldsCount = _listFieldsKeyNonFixed.Count;
					oReader = _cmd.ExecuteReader();
					while (oReader.Read()) {
						sbuKey.Length = 0;
						for (var fieldIndex = 0; fieldIndex < nonFixedFieldsCount; fieldIndex++) {
							f = _listFieldsKeyNonFixed[fieldIndex];
							f.ReadDB(oReader, fieldIndex);
							if (0 < sbuKey.Length)
								sbuKey.Append(KeyBuilderSeparator);
							sbuKey.Append(f.DataObject.ToString());
						}
						t.Counter++;
						_dictionaryBulkSelectCheck[sbuKey.ToString()] = true; // simply a holder
					}
					oReader.Close();
					oReader = null;
				} else {
					// return empty dictionary
					_dictionaryBulkSelectCheck = new Dictionary<string, bool>();
				}
			} catch (Exception e) {
				ret = false;
				throw new DbBulkException(string.Format(CultureInfo.InvariantCulture, "{0} (data-file=\"{1}\").", e.Message, _dataFile), e);
			} finally {
				if (null != oReader)
					oReader.Close();
				// The timer's counter is overwritten with the select total, so the key rows read
				// into t.Counter above are not what gets logged.
				t.Counter = _countSelectsTotal;
				t.Suffix = ret ? "success" : "failure";
				t.Stop();
			}
		}

		private void PrepareUpdateCommand() {
			var bindVarPrefix = BindVariablePrefix;
			DataField field, f;
			var fieldsCount = _listFieldsUpdate.Count;
			var fields2Count = _listFieldsKey.Count;
			var fieldsNonFixedNonReferentialCount = _listFieldsUpdateNonFixedNonReferential.Count;
			int fieldIndex;
			var sbu = new StringBuilder(1024);

			PrepareCommand(true);

			for (fieldIndex = 0; fieldIndex < fieldsCount; fieldIndex++) {
				field = _listFieldsUpdate[fieldIndex];
				if (0 == sbu.Length)
					sbu.AppendFormat("UPDATE {0} SET ", _table);
				else
					sbu.Append(", ");
				if (!field.HasFixedModifyStatement) {
					f = field;
					if (field.HasReferentialFieldIndex)
						f = _fields[field.ReferentialFieldIndex];
					switch (field.Update) {
					case DataField.UpdateType.Normal:
					default:
						sbu.AppendFormat("{0}={1}{2}", field.Name, bindVarPrefix, f.Name);
						break;
					case DataField.UpdateType.Increment:
						if (!field.IsNullable)
							sbu.AppendFormat("{0}={0}+{1}{2}", field.Name, bindVarPrefix, f.Name);
						else
							sbu.AppendFormat("{0}=ISNULL({0},0)+ISNULL({1}{2},0)", field.Name, bindVarPrefix, f.Name);
						break;
					case DataField.UpdateType.Decrement:
						if (!field.IsNullable)
							sbu.AppendFormat("{0}={0}-{1}{2}", field.Name, bindVarPrefix, f.Name);
						else
							sbu.AppendFormat("{0}=ISNULL({0},0)-ISNULL({1}{2},0)", field.Name, bindVarPrefix, f.Name);
						break;
					}
				} else /* (field.HasFixedModifyStatement) */ {
					sbu.AppendFormat("{0}={1}", field.Name, field.FixedModifyStatement);
				}
			}
			// The WHERE keys pass false so that no duplicate parameters are added. Their
			// parameters come from the key fields that Validate appended to the update non-fixed
			// list, right after the SET fields, which keeps ProcessUpdates' positional binding
			// aligned.
			for (fieldIndex = 0; fieldIndex < fields2Count; fieldIndex++) {
				field = _listFieldsKey[fieldIndex];
				sbu.Append((0 == fieldIndex) ? " WHERE " : " AND ");
				ApplyFieldToWhereClause(sbu, field, bindVarPrefix, false);
			}
			// for stored-procedure-parameter-list, we cannot re-use parameters, so we add parameters for the following 2 lists at the same time, rather than separately.
			for (fieldIndex = 0; fieldIndex < fieldsNonFixedNonReferentialCount; fieldIndex++) {
				field = _listFieldsUpdateNonFixedNonReferential[fieldIndex];
				field.AddBindParameter(_cmd);
			}
			if (null != _extraWhereClause) {
				// With no key fields the extra clause becomes the whole WHERE, which can match
				// many rows; ProcessUpdates rejects more than one affected row unless
				// AllowMultipleRecordUpdates is set.
				sbu.AppendFormat(" {0} {1}", fields2Count == 0 ? "WHERE" : "AND", _extraWhereClause);
				PrepareExtraWhereClauseParameters();
			}

			_cmd.CommandText = sbu.ToString();
		}

		/// <summary>
		/// Runs one batch: select checks sort records into insert and update lists, then inserts,
		/// updates and deletes run, and the shared transaction is committed. On any failure the
		/// counters go back to their values at batch start and the transaction is rolled back, so
		/// the totals match what the database kept.
		/// </summary>
		private bool ProcessRecords() {
			bool ret = true;
			int recordsMax = _listRecords.Count;

			if (0 == recordsMax) {
				//nothing to save
				return ret;
			}

			long countDeletesTotal = _countDeletesTotal;
			long countInsertsTotal = _countInsertsTotal;
			long countNoChangesTotal = _countNoChangesTotal;
			long countUpdatesTotal = _countUpdatesTotal;

			try {
				ProcessSelectChecks();
				ProcessInserts();
				ProcessUpdates();
				ProcessDeletes();

				// NOTE that we don't really need a transaction for 'delete's, 'update's or 'select's, but participating in a transaction does add some necessary run-time overhead.
				// NOTE that we don't really need a transaction for 'insert's, but participating in a transaction does provide rollback support (in case of failures).
				if (null != _cmd && null != _cmd.Transaction)
					_cmd.Transaction.Commit();

				// Advances only after commit. MoveToArchive writes this as the new start index
				// into a failed control file, so a retry resumes after the last committed batch.
				_recordIndexProcessed += recordsMax;
			} catch (Exception e) {
				ret = false;
				FirstException = e;
				_countDeletesTotal = countDeletesTotal;
				_countInsertsTotal = countInsertsTotal;
				_countNoChangesTotal = countNoChangesTotal;
				_countUpdatesTotal = countUpdatesTotal;
				// A rollback failure is swallowed, so the batch's original exception remains the
				// one recorded.
				try {
					if (null != _cmd && null != _cmd.Transaction)
						_cmd.Transaction.Rollback();
				} catch (Exception) {
					// ignore.
				}
				HandleDbBulkExceptions(e);
			}

			return ret;
		}

		private void ProcessDeletes() {
			if (!IsDeleteable || 0 == _listRecords.Count)
				return;

			DataRecord record = null;
			DbParameter dbParam;

			var recordsMax = _listRecords.Count;
			var fields2Count = _listFieldsKey.Count;
			int recordIndex = 0, fieldIndex;
			var t = new LoggerTimer(base.Log, "file='" + _dataFile + "', index=" + _recordIndexProcessed);
			_watch.Start();
			try {
				PrepareDeleteCommand();

				for (recordIndex = 0; recordIndex < recordsMax; recordIndex++) {
					record = _listRecords[recordIndex];
					var paramIndex = 0;
					for (fieldIndex = 0; fieldIndex < fields2Count; fieldIndex++) {
						DataField field = _listFieldsKey[fieldIndex];
						if (!field.HasFixedModifyStatement) {
							var data = record[field.DataIndex];
							dbParam = (DbParameter)_cmd.Parameters[paramIndex++];
							if (!field.IsNullable)
								data.Bind(dbParam);
							else
								data.BindNullable(dbParam);
						}
					}
					var countAffected = _cmd.ExecuteNonQuery();
					if (1 == countAffected) {
						_countDeletesTotal++;
					} else if (0 == countAffected) {
						if (_throwExceptionIfNoRecordsModified) {
							throw new DbBulkException(string.Format(CultureInfo.InvariantCulture, "Encountered a record where no deletion occurred (key=\"{0}\", index={1}, data-file=\"{2}\").", GetCompositeKeyForRecord(record), _recordIndexProcessed + recordIndex, _dataFile)); // error.
						}
						_countNoChangesTotal++;
					} else {
						throw new DbBulkException(string.Format(CultureInfo.InvariantCulture, "Encountered a record that deleted more than one associated record (key=\"{0}\", index={1}, delete-count={2}, data-file=\"{3}\").", GetCompositeKeyForRecord(record), _recordIndexProcessed + recordIndex, countAffected, _dataFile)); // error.						
					}
				}
			} catch (Exception e) {
				throw new DbBulkException(string.Format(CultureInfo.InvariantCulture, "{0} (key=\"{1}\", index-processed={2}, data-file=\"{3}\").", e.Message, GetCompositeKeyForRecord(record), _recordIndexProcessed + recordIndex, _dataFile), e);
			} finally {
				_listRecords.Clear();
				t.Counter = recordIndex;
				t.Suffix = recordIndex >= recordsMax ? "success" : "failure";
				t.Stop();
				_spanDeletesTotalSec += _watch.Stop(false);
			}
		}

		private void ProcessInserts() {
			if (!IsInsertable || 0 == _listRecordsInsert.Count)
				return;

			DataRecord record = null;
			DbParameter dbParam;

			var recordsMax = _listRecordsInsert.Count;
			var fields = _listFieldsInsertNonFixedNonReferential.Count;
			int recordIndex = 0, fieldIndex;
			var t = new LoggerTimer(base.Log, "file='" + _dataFile + "', index=" + _recordIndexProcessed);
			_watch.Start();
			try {
				PrepareInsertCommand();

				for (recordIndex = 0; recordIndex < recordsMax; recordIndex++) {
					record = _listRecordsInsert[recordIndex];
					for (fieldIndex = 0; fieldIndex < fields; fieldIndex++) {
						DataField field = _listFieldsInsertNonFixedNonReferential[fieldIndex];
						var data = record[field.DataIndex];
						dbParam = (DbParameter)_cmd.Parameters[fieldIndex];
						if (!field.IsNullable)
							data.Bind(dbParam);
						else
							data.BindNullable(dbParam);
					}

					// Per-record failures are caught here. With failover on, the record is queued
					// for the update pass; with failover and ThrowExceptionIfNoRecordsModified
					// both off, the exception is dropped and the record is neither counted nor
					// retried. Note that this catch also catches the DbBulkExceptions thrown just
					// above.
					try {
						int countAffected = _cmd.ExecuteNonQuery();
						if (1 == countAffected) {
							_countInsertsTotal++;
						} else if (0 == countAffected) {
							if (_doFailoverInsertsToUpdates) {
								// the insert failed, but we want to try an update now.
								_listRecordsUpdate.Add(record);
							} else {
								if (_throwExceptionIfNoRecordsModified) {
									throw new DbBulkException(string.Format(CultureInfo.InvariantCulture, "Encountered a record where no insertion occurred (key=\"{0}\", index-processed={1}, data-file=\"{2}\").", GetCompositeKeyForRecord(record), _recordIndexProcessed + recordIndex, _dataFile)); // error.
								}
								// no records inserted: count it as no change.
								_countNoChangesTotal++;
							}
						} else {
							throw new DbBulkException(string.Format(CultureInfo.InvariantCulture, "Encountered a record where more than one insertion occured (key=\"{0}\", index-processed={1}, insert-count={2}, data-file=\"{3}\").", GetCompositeKeyForRecord(record), _recordIndexProcessed + recordIndex, countAffected, _dataFile)); // error.						
						}
					} catch (Exception e) {
						if (_doFailoverInsertsToUpdates)
							// the insert failed, but we want to try an update now.
							_listRecordsUpdate.Add(record);
						else if (_throwExceptionIfNoRecordsModified && null != e)
							// if we get here, we need to propagate the exception that occurred on the insert, even though there was no failover-to-update that was attempted.
							throw;
					}
				}
			} catch (Exception e) {
				throw new DbBulkException(string.Format(CultureInfo.InvariantCulture, "{0} (key=\"{1}\", index-processed={2}, data-file=\"{3}\").", e.Message, GetCompositeKeyForRecord(record), _recordIndexProcessed + recordIndex, _dataFile), e);
			} finally {
				_listRecordsInsert.Clear();
				t.Counter = recordIndex;
				t.Suffix = recordIndex >= recordsMax ? "success" : "failure";
				t.Stop();
				_spanInsertsTotalSec += _watch.Stop(false);
			}
		}

		private void ProcessSelectChecks() {
			if (SkipSelectCheck) {
				// When checks are skipped, all records go straight to one list: InsertUpdate and
				// Insert both go to the insert list, because IsInsertable is tested first.
				// Validate forbids skipping with InsertUpdate unless insert failover to updates is
				// on.
				var records = IsInsertable ? _listRecordsInsert : IsUpdateable ? _listRecordsUpdate : null;
				if (null != records) {
					// add the records to the insert or update list
					var recordsCount = _listRecords.Count;
					for (var i = 0; i < recordsCount; i++) {
						records.Add(_listRecords[i]);
					}
					_listRecords.Clear();
				}
				return;
			}

			var ret = false;

			var doInserts = IsInsertable;
			var doUpdates = IsUpdateable;
			DataField field;
			DataRecord record = null;
			DbParameter dbParam;

			Dictionary<string, bool> dictionaryCheckForDuplicates = null;
			var recordsMax = _listRecords.Count;
			var fields2Count = _listFieldsKeyNonFixed.Count;
			var recordIndex = 0;
			var fieldIndex = 0;
			var lookupResult = 0;
			StringBuilder sbuCompositeKey = null;
			string keyValue = null;
			var t = new LoggerTimer(base.Log, "file='" + _dataFile + "', index=" + _recordIndexProcessed);
			try {
				PrepareSelectCheckCommand();

				if (_checkForDuplicateKeysDuringSelectChecks) {
					dictionaryCheckForDuplicates = new Dictionary<string, bool>(1 + recordsMax);
					sbuCompositeKey = new StringBuilder();
				} else if (_doBulkSelectCheck) {
					if (0 < _dictionaryBulkSelectCheck.Count)
						sbuCompositeKey = new StringBuilder();
				}

				for (recordIndex = 0; recordIndex < recordsMax; recordIndex++) {
					record = _listRecords[recordIndex];
					if (null != sbuCompositeKey)
						sbuCompositeKey.Length = 0; // clear
					// Key values are only walked when they are needed: to bind parameters for a
					// per-record check, or to build a composite key for duplicate detection or the
					// bulk lookup. With a bulk check against an empty table there is no builder,
					// so nothing is read and every record counts as missing.
					if (!_doBulkSelectCheck || null != sbuCompositeKey) {
						for (fieldIndex = 0; fieldIndex < fields2Count; fieldIndex++) {
							field = _listFieldsKeyNonFixed[fieldIndex];
							var data = record[field.DataIndex];
							if (!_doBulkSelectCheck) {
								dbParam = (DbParameter)_cmd.Parameters[fieldIndex];
								if (!field.IsNullable)
									data.Bind(dbParam);
								else
									data.BindNullable(dbParam);
							}
							if (null != sbuCompositeKey) {
								var dataTmp = !field.IsNullable ? data.Value : data.ValueNullable;
								if (0 < fieldIndex)
									sbuCompositeKey.Append(KeyBuilderSeparator);
								sbuCompositeKey.Append(GetKeyStringValue(dataTmp));
							}
						}
					}
					// Duplicate detection uses a trimmed upper-case key, so "ab|1" and "AB|1 "
					// collide. The first occurrence goes on to the lookup, and later ones are sent
					// straight to updates, so an insert of the first is followed by updates of the
					// rest within the same batch.
					if (_checkForDuplicateKeysDuringSelectChecks) {
						// check for duplicates.
						keyValue = sbuCompositeKey.ToString().ToUpperInvariant().Trim();
						if (!dictionaryCheckForDuplicates.TryGetValue(keyValue, out ret)) {
							// check to see if there's a duplicate key.
							dictionaryCheckForDuplicates.Add(keyValue, true);
						} else /* (dictionaryDuplicates.TryGetValue(keyValue, out ret)) */ {
							//duplicate found; move to the update list and leave.
							if (doUpdates)
								_listRecordsUpdate.Add(record);
							continue;
						}
					}
					if (!_doBulkSelectCheck) {
						lookupResult = (int)_cmd.ExecuteScalar();
					} else {
						// check in _dictionaryBulkSelectCheck for sbuCompositeKey result.
						lookupResult = 0;
						// The bulk dictionary is keyed with the raw, case-sensitive key, joined
						// with '|' in key-field order. It must match the keys built in
						// ProcessSelectCheckBulk, or every record would look new and be inserted.
						if (null != sbuCompositeKey && _dictionaryBulkSelectCheck.TryGetValue(sbuCompositeKey.ToString(), out ret))
							lookupResult = 1;
					}

					if (0 == lookupResult) {
						// NOT put() into dictionary as we may encounter a record that is duplicated and thus exists.
						if (doInserts)
							_listRecordsInsert.Add(record);
					} else if (1 == lookupResult || _allowMultipleRecordUpdates) {
						if (doUpdates)
							_listRecordsUpdate.Add(record);
					} else /* if (lookupResult > 1) */ {
						// problem:
						throw new DbBulkException(string.Format(CultureInfo.InvariantCulture, "Encountered a record that has more than one associated record (key=\"{0}\", index={1}, select-count={2}, data-file=\"{3}\").", GetCompositeKeyForRecord(record), _recordIndexProcessed + recordIndex, lookupResult, _dataFile));
					}
				}
			} catch (Exception e) {
				throw new DbBulkException(string.Format(CultureInfo.InvariantCulture, "{0} (key=\"{1}\", index-processed={2}, data-file=\"{3}\").", e.Message, GetCompositeKeyForRecord(record), _recordIndexProcessed + recordIndex, _dataFile), e);
			} finally {
				_listRecords.Clear();
				t.Counter = recordIndex;
				if (recordIndex >= recordsMax) {
					if (0 < _listRecordsInsert.Count) {
						if (0 < _listRecordsUpdate.Count)
							t.Suffix = string.Format(CultureInfo.InvariantCulture, "inserts-pending={0}, updates-pending={1}", _listRecordsInsert.Count, _listRecordsUpdate.Count);
						else
							t.Suffix = string.Format(CultureInfo.InvariantCulture, "inserts-pending={0}", _listRecordsInsert.Count);
					} else if (0 < _listRecordsUpdate.Count) {
						t.Suffix = string.Format(CultureInfo.InvariantCulture, "updates-pending={0}", _listRecordsUpdate.Count);
					}
				}
				t.Stop();
			}
		}

		private void ProcessUpdates() {
			if (!IsUpdateable || 0 == _listRecordsUpdate.Count)
				return;

			DataRecord record = null;
			int countAffected = 0;
			DbParameter dbParam;

			var recordsMax = _listRecordsUpdate.Count;
			var fieldsNonFixedNonReferentialCount = _listFieldsUpdateNonFixedNonReferential.Count;
			int recordIndex = 0, fieldIndex = 0;
			var t = new LoggerTimer(base.Log, "file='" + _dataFile + "', index=" + _recordIndexProcessed);
			_watch.Start();
			try {
				PrepareUpdateCommand();

				for (recordIndex = 0; recordIndex < recordsMax; recordIndex++) {
					record = _listRecordsUpdate[recordIndex];
					for (fieldIndex = 0; fieldIndex < fieldsNonFixedNonReferentialCount; fieldIndex++) {
						DataField field = _listFieldsUpdateNonFixedNonReferential[fieldIndex];
						var data = record[field.DataIndex];
						dbParam = _cmd.Parameters[fieldIndex];
						if (!field.IsNullable)
							data.Bind(dbParam);
						else
							data.BindNullable(dbParam);
					}

					countAffected = _cmd.ExecuteNonQuery();
					// The total grows by the rows affected, so a multi-row update of 3 rows adds 3
					// to the total, not 1.
					if (1 == countAffected || (1 < countAffected && _allowMultipleRecordUpdates)) {
						_countUpdatesTotal += countAffected;
					} else if (0 == countAffected) {
						if (_throwExceptionIfNoRecordsModified) {
							throw new DbBulkException(string.Format(CultureInfo.InvariantCulture, "Encountered a record where no update occurred (key=\"{0}\", index-processed={1}, data=file='{2}').", GetCompositeKeyForRecord(record), _recordIndexProcessed + recordIndex, _dataFile)); // error.
						}
						// no records updated: count it as no change.
						_countNoChangesTotal++;
					} else {
						throw new DbBulkException(string.Format(CultureInfo.InvariantCulture, "Encountered a record that updated more than one associated record (key=\"{0}\", index={1}, update-count={2}, data-file=\"{3}\").", GetCompositeKeyForRecord(record), _recordIndexProcessed + recordIndex, countAffected, _dataFile)); // error.						
					}
				}
			} catch (Exception e) {
				throw new DbBulkException(string.Format(CultureInfo.InvariantCulture, "{0} (key=\"{1}\", index-processed={2}, data-file=\"{3}\").", e.Message, GetCompositeKeyForRecord(record), _recordIndexProcessed + recordIndex, _dataFile), e);
			} finally {
				_listRecordsUpdate.Clear();
				t.Counter = recordIndex;
				t.Suffix = recordIndex >= recordsMax ? "success" : "failure";
				t.Stop();
				_spanUpdatesTotalSec += _watch.Stop(false);
			}
		}


		public object Clone() {
			return new DbBulk(this);
		}
		/// <summary>
		/// DoWork: returns false if there were any problems during the operation.
		/// </summary>
		public override bool DoWork() {
			return DoWork(null, null);
		}

		/// <summary>
		/// DoWork: returns false if there were any problems during the operation.
		/// </summary>
		public bool DoWork(Func<DataRecord, bool> actionRecordOverride, Func<bool> actionFinalize) {
			var ret = true;

			if (null == _watch) // initialize watch if necessary.
				_watch = new StopWatch();

			try {
				_processingTimeUtc = DateTime.UtcNow;
				Validate();

				if (!IsSelectable)
					ret = _isBinary ? ReadBinary(actionRecordOverride, actionFinalize) : ReadText(actionRecordOverride, actionFinalize);
				else if (null != base.Connection)
					ret = _isBinary ? WriteBinary() : WriteText();
				else
					throw new NotSupportedException("The 'Select' operation is only permitted when a SQL DB connection is used.");

				_processingSpan = DateTime.UtcNow - _processingTimeUtc;
				_isSuccess = ret; // ret == (null == FirstException)
			} catch (Exception e) {
				ret = false;
				FirstException = e;
				HandleDbBulkExceptions(e);
			} finally {
				MoveToArchive(ret);
			}

			return ret;
		}

		/// <summary>
		/// DbBulk Exception handler.  We do 2 things: if the in-memory exception is null we set it to the incoming
		///   instance, and then check for deadlocks associated with the incoming instance and keep track of how often
		///   they've occurred;
		/// This is so that we can quickly diagnose a problem as early as possible during the process lifetime,
		///   without having to wait for the exception to bubble up to the nearest catch mechanism, which may take a while.
		///   and we can also make decisions about whether this instance is a deadlock
		/// </summary>
		/// <param name="ex"></param>
		public void HandleDbBulkExceptions(Exception ex) {
			DbBulkJobControllerObject?.HandleDbBulkExceptions(ex, this);
		}

		/// <summary>
		/// Write this instance as binary to the given BinaryWriter.
		/// </summary>
		/// <param name="writer">Binary writer.</param>
		public void Write(BinaryWriter writer) {
			writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _version, CurrentVersionValue));
			BinaryFileUtility.WriteDateTime(writer, _processingTimeUtc);// not retained in DbBulk
			BinaryFileUtility.WriteVarString1(writer, _table);
			writer.Write((byte)_operation);
			BinaryFileUtility.WriteVarString2(writer, _controlFile);
			BinaryFileUtility.WriteVarString2(writer, _dataFile);
			writer.Write(_isBinary);
			writer.Write(_isCompressed);
			writer.Write(_skipSelectCheck);
			writer.Write(_checkForDuplicateKeysDuringSelectChecks);
			writer.Write(_throwExceptionIfNoRecordsModified);
			writer.Write(_batchSize);
			writer.Write(_recordIndexStart);
			writer.Write(_recordIndexEnd);
			writer.Write(_textFieldEscaper);
			writer.Write(_textFieldSeparator);
			BinaryFileUtility.WriteVarString1(writer, _recordSeparator);
			BinaryFileUtility.WriteTimeSpan(writer, _processingSpan); // not retained in DbBulk
			writer.Write(_isSuccess);
			BinaryFileUtility.WriteVarString2(writer, _firstExceptionMessage); // not retained in DbBulk
			writer.Write(_countInsertsTotal);
			writer.Write(_countUpdatesTotal);
			writer.Write(_countSelectsTotal);
			writer.Write(_countDeletesTotal);
			BinaryFileUtility.WriteVarString2(writer, _extraWhereClause);

			_fields.Write(writer);
			BinaryFileUtility.WriteCollection1<DbBulkParameter>(writer, _listParameters);

			// Version-gated fields are nested so that every version writes a strict prefix of the
			// newer layout. A new field must go in the innermost block, with the matching block
			// added in Read.
			if (_version > 1) {
				// version 2 new member(s).
				writer.Write(_doBulkSelectCheck);
				if (_version > 2) {
					// version 3 new member(s).
					writer.Write(_doFailoverInsertsToUpdates);
					if (_version > 3) {
						// version 4 new member(s).
						writer.Write(_countNoChangesTotal);
						// There is no version 5 block, so versions 4 and 5 share the same layout;
						// the shard appears only from version 6.
						if (_version > 5) {
							// version 6 new member(s).
							BinaryFileUtility.WriteVarString1(writer, _shard);
						}
					}
				}
			}

			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		public void Read(BinaryReader reader) {
			Version = reader.ReadByte();
			BinaryFileUtility.ReadDateTime(reader, ref _processingTimeUtc);// not retained in DbBulk
			BinaryFileUtility.ReadVarString1(reader, ref _table);
			Operation = (OperationType)reader.ReadByte();
			BinaryFileUtility.ReadVarString2(reader, ref _controlFile);
			BinaryFileUtility.ReadVarString2(reader, ref _dataFile);
			_isBinary = reader.ReadBoolean();
			_isCompressed = reader.ReadBoolean();
			_skipSelectCheck = reader.ReadBoolean();
			_checkForDuplicateKeysDuringSelectChecks = reader.ReadBoolean();
			_throwExceptionIfNoRecordsModified = reader.ReadBoolean();
			_batchSize = reader.ReadInt32();
			_recordIndexStart = reader.ReadInt32();
			_recordIndexEnd = reader.ReadInt32();
			_textFieldEscaper = reader.ReadChar();
			_textFieldSeparator = reader.ReadChar();
			BinaryFileUtility.ReadVarString1(reader, ref _recordSeparator);
			BinaryFileUtility.ReadTimeSpan(reader, ref _processingSpan);
			_isSuccess = reader.ReadBoolean();
			BinaryFileUtility.ReadVarString2(reader, ref _firstExceptionMessage);
			_countInsertsTotal = reader.ReadInt64();
			_countUpdatesTotal = reader.ReadInt64();
			_countSelectsTotal = reader.ReadInt64();
			_countDeletesTotal = reader.ReadInt64();
			BinaryFileUtility.ReadVarString2(reader, ref _extraWhereClause);

			_fields.Read(reader);
			BinaryFileUtility.ReadCollection1<DbBulkParameter>(reader, _listParameters);

			// These are reset before the version checks so that older files, which lack these
			// fields, do not keep values from an earlier read.
			_countNoChangesTotal = 0;
			_doBulkSelectCheck = false;
			_doFailoverInsertsToUpdates = false;
			_shard = null;  // only supported for V6 and above 
			if (_version > 1) {
				// version 2 new member(s).
				_doBulkSelectCheck = reader.ReadBoolean();
				if (_version > 2) {
					// version 3 new member(s).
					_doFailoverInsertsToUpdates = reader.ReadBoolean();
					if (_version > 3) {
						// version 4 new member(s).
						_countNoChangesTotal = reader.ReadInt64();
						if (_version > 5) {
							// version 6 new member(s).
							BinaryFileUtility.ReadVarString1(reader, ref _shard);
						}
					}
				}
			}

			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		/// <summary>
		/// Make and return an HTML string that contains the header column(s) for the header for a table using HTML, using the given monitoring format.
		/// </summary>
		/// <returns>HTML string.</returns>
		public string GetMonitorHeader(MonitorFormat format) {
			return GetMonitorHeader(format, true);
		}

		/// <summary>
		/// Make and return an HTML string that contains the header column(s) for the header for a table using HTML, using the given monitoring format.
		/// </summary>
		/// <returns>HTML string.</returns>
		public string GetMonitorHeader(MonitorFormat format, bool showFull) {
			HtmlWriter w = new HtmlWriter();

			w.Table().
				Tr().
					Th(HtmlUtility.Nobr("Processing<br/>Time [UTC]")).
					Th("Table").
					Th("Shard").
					Th("Operation<br/>Type").
					Th("Control<br/>File").
					Th("Data<br/>File").
					Th("Binary?").
					Th("Compressed?").
					Th("Flags").
					Th("Batch<br/>Size").
					Th("Record<br/>Index<br/>Start").
					Th("Record<br/>Index<br/>End").
					Th("Text<br/>Field<br/>Escaper").
					Th("Text<br/>Field<br/>Separator").
					Th("Record-Separator").
					Th("Processing-Time").
					Th("Success?").
					Th("Count<br/>Inserts").
					Th("Count<br/>Updates").
					Th("Count<br/>Selects").
					Th("Count<br/>Deletes").
					Th("Count<br/>No-Changes").
					Th("Extra<br/>Where<br/>Clause")
					;

			if (showFull)
				w.Th("Fields").
					Th("Parameters");

			w.TrEnd();

			return w.ToString();
		}

		/// <summary>
		/// Make and return an HTML string that contains the content row(s) for the header for a table using HTML, using the given monitoring format.
		/// NOTE that if utcNow is given, it'll produce a running total.
		/// </summary>
		/// <returns>HTML string.</returns>
		public string GetMonitorContent(MonitorFormat format) {
			return GetMonitorContent(format, true, null);
		}

		/// <summary>
		/// Make and return an HTML string that contains the content row(s) for the header for a table using HTML, using the given monitoring format.
		/// NOTE that if utcNow is given, it'll produce a running total.
		/// </summary>
		/// <returns>HTML string.</returns>
		public string GetMonitorContent(MonitorFormat format, bool showFull, DateTime? utcNow = null) {
			var span = _processingSpan;
			// A running total is shown only while the stored span is still zero, which means the
			// run has not finished.
			if (utcNow.HasValue && TimeSpan.Zero == span && !_processingSpan.Equals(DateTime.MinValue))
				span = utcNow.Value - _processingTimeUtc;

			HtmlWriter w = new HtmlWriter();
			w.Tr().
				Td(HtmlUtility.Nobr(DateTimeUtility.GetString(_processingTimeUtc, DateTimeUtility.Format.DateTime))).
				Td(_table).
				Td(_shard).
				Td(_operation).
				Td(_controlFile).
				Td(_dataFile).
				Td(_isBinary).
				Td(_isCompressed)
				;
			var sbu = new StringBuilder();
			if (_checkForDuplicateKeysDuringSelectChecks)
				sbu.Append("<nobr>Check-For-Duplicate-Keys-During-Select-Checks</nobr>\n");
			if (_doBulkSelectCheck)
				sbu.Append("<nobr>Do-Bulk-Select-Check</nobr>\n");
			if (_doFailoverInsertsToUpdates)
				sbu.Append("<nobr>Do-Failover-Inserts-To-Updates</nobr>\n");
			if (_skipSelectCheck)
				sbu.Append("<nobr>Skip-Select-Check</nobr>\n");
			if (_throwExceptionIfNoRecordsModified)
				sbu.Append("<nobr>Throw-Exception-If-No-Records-Modified</nobr>\n");
			w.Td(0 < sbu.Length ? sbu.ToString().Trim().Replace("\n", "<br/>") : "&nbsp;");
			w.Td($"{_batchSize:n0}").
				Td(0 == _recordIndexStart ? "&nbsp;" : $"{_recordIndexStart:n0}").
				Td(-1 == _recordIndexEnd ? "&nbsp;" : $"{_recordIndexEnd:n0}").
				Td(_textFieldEscaper).
				Td(_textFieldSeparator).
				Td(_recordSeparator != null ? _recordSeparator + "&nbsp;" : "&nbsp;").
				Td(TimeSpanUtility.GetString(span, TimeSpanUtility.Format.Full)).
				Td(HtmlUtility.Center(_isSuccess ? "Y" : string.Format(CultureInfo.InvariantCulture, "N<br/>{0}", _firstExceptionMessage))).
				Td(0 < _countInsertsTotal ? $"{_countInsertsTotal:n0}" : "&nbsp;").
				Td(0 < _countUpdatesTotal ? $"{_countUpdatesTotal:n0}" : "&nbsp;").
				Td(0 < _countSelectsTotal ? $"{_countSelectsTotal:n0}" : "&nbsp;").
				Td(0 < _countDeletesTotal ? $"{_countDeletesTotal:n0}" : "&nbsp;").
				Td(0 < _countNoChangesTotal ? $"{_countNoChangesTotal:n0}" : "&nbsp;").
				Td(_extraWhereClause ?? "&nbsp;")
				;

			if (showFull) {
				w.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter<DataField>(format, _fields.Fields, -1));
				if (0 < _listParameters.Count)
					w.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter<DbBulkParameter>(format, _listParameters, -1));
				else
					w.Td("&nbsp;");
			}

			w.TrEnd();

			return w.ToString();
		}

		/// <summary>
		/// Make and return an HTML string that contains the footer column(s) for the footer for a table using HTML, using the given monitoring format.
		/// </summary>
		/// <returns>HTML string.</returns>
		public string GetMonitorFooter(MonitorFormat format) {
			return HtmlUtility.TableEnd();
		}

		public int CompareTo(DbBulk other) {
			var ret = ProcessingTimeUtc.CompareTo(other.ProcessingTimeUtc);
			if (0 == ret)
				ret = ProcessingSpan.CompareTo(other.ProcessingSpan);
			return ret;
		}

		public bool Equals(DbBulk other) {
			return Equals(other, false, false); // do not ignore fields for combining, do not ignore shards
		}

		/// <summary>
		/// Equals to another DbBulk object.
		/// </summary>
		/// <param name="other"></param>
		/// <param name="ignoreFieldsForCombining"></param>
		/// <returns></returns>
		public bool Equals(DbBulk other, bool ignoreFieldsForCombining, bool ignoreShard = false) {
			return (
				(ignoreFieldsForCombining ||
					(
						this.Version.Equals(other.Version) &&
						this._batchSize.Equals(other._batchSize) &&
						this._checkForDuplicateKeysDuringSelectChecks.Equals(other._checkForDuplicateKeysDuringSelectChecks) &&
						this._isBinary.Equals(other._isBinary) &&
						this._isCompressed.Equals(other._isCompressed) &&
						this._skipSelectCheck.Equals(other._skipSelectCheck) &&
						this._doBulkSelectCheck.Equals(other._doBulkSelectCheck) &&
						this._doFailoverInsertsToUpdates.Equals(other._doFailoverInsertsToUpdates) &&
						this._throwExceptionIfNoRecordsModified.Equals(other._throwExceptionIfNoRecordsModified) &&
						this._textFieldEscaper.Equals(other._textFieldEscaper) &&
						this._textFieldSeparator.Equals(other._textFieldSeparator) &&
						String.Equals(this._recordSeparator, other._recordSeparator) &&
						String.Equals(this._controlFile, other._controlFile) &&
						String.Equals(this._dataFile, other._dataFile) &&
						this._recordIndexStart.Equals(other._recordIndexStart) &&
						this._recordIndexEnd.Equals(other._recordIndexEnd)
					)
				) &&
				this.CountFields.Equals(other.CountFields) &&
				(
					this.CountParameters.Equals(other.CountParameters) &&
					String.Equals(this._extraWhereClause, other._extraWhereClause) &&
					this._operation.Equals(other._operation) // same OperationType
				) &&
				(ignoreShard || String.Equals(_shard, other._shard)) && // same Shard
				(
					String.Equals(this._table, other._table) &&
					ObjectUtility.SafeSequenceEqual<DataField>(this.Fields, other.Fields) // does not need to be in-order and will treat null as empty lists
				) &&
				ObjectUtility.SafeSequenceEqual<DbBulkParameter>(this._listParameters, other._listParameters) // does not need to be in-order and will treat null as empty lists
			);
		}

		public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

			_checkForDuplicateKeysDuringSelectChecks = RandomizeUtility.RandomBoolean(parameters, RandomizeCheckForDuplicateKeysDuringSelectChecks);
			_isBinary = RandomizeUtility.RandomBoolean(parameters, RandomizeIsBinary);
			_isCompressed = RandomizeUtility.RandomBoolean(parameters, RandomizeIsCompressed);
			_skipSelectCheck = RandomizeUtility.RandomBoolean(parameters, RandomizeSkipSelectCheck);
			_throwExceptionIfNoRecordsModified = RandomizeUtility.RandomBoolean(parameters, RandomizeThrowExceptionIfNoRecordsModified);

			_textFieldEscaper = RandomizeUtility.RandomString(parameters, RandomizeTextFieldEscaper)[0];
			_textFieldSeparator = RandomizeUtility.RandomString(parameters, RandomizeTextFieldSeparator)[0];

			_batchSize = RandomizeUtility.RandomInt(parameters, RandomizeBatchSize);
			DataFile = RandomizeUtility.RandomString(parameters, RandomizeDataFile);
			ExtraWhereClause = RandomizeUtility.RandomString(parameters, RandomizeExtraWhereClause);
			Operation = (OperationType)RandomizeUtility.RandomInt(parameters, RandomizeOperation);
			Table = RandomizeUtility.RandomString(parameters, RandomizeTable);
			RecordSeparator = RandomizeUtility.RandomString(parameters, RandomizeRecordSeparator);
			_recordIndexEnd = RandomizeUtility.RandomInt(parameters, RandomizeRecordIndexEnd);
			_recordIndexStart = RandomizeUtility.RandomInt(parameters, RandomizeRecordIndexStart);

			_fields.Randomize(parameters);
			RandomizeUtility.RandomizeList<DbBulkParameter>(ref _listParameters, RandomizeUtility.RandomInt(parameters, RandomizeCountParameters), true); // may add or remove parameters

			_doBulkSelectCheck = false;
			_doFailoverInsertsToUpdates = false;
			_shard = null;
			if (_version > 1) {
				// version 2 new member(s).
				_doBulkSelectCheck = RandomizeUtility.RandomBoolean(parameters, RandomizeDoBulkSelectCheck);
				if (_version > 2) {
					// version 3 new member(s).
					_doFailoverInsertsToUpdates = RandomizeUtility.RandomBoolean(parameters, RandomizeDoFailoverInsertsToUpdates);
					// Shard is set here from version 5 on, while the binary format stores it only
					// from version 6, so a randomized version-5 instance loses its shard on a
					// round trip.
					if (_version > 4) {
						// version 5 new member(s).
						if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasShard))
							Shard = RandomizeUtility.RandomString(parameters, RandomizeShard);
					}
				}
			}
		}

		/// <summary>
		/// Add a data-field to the list of fields.
		/// </summary>
		/// <param name="field">Data-field.</param>
		public void AddField(DataField field) {
			_fields.Add(field);
		}

		/// <summary>
		/// Add a parameter to the extra-where-clause list of fields.
		/// </summary>
		public void AddParameter(DbBulkParameter parameter) {
			_listParameters.Add(parameter);
		}

		/// <summary>
		/// Clear this DbBulk object.
		/// </summary>
		public void Clear() {
			_isValidated = false;

			_fields.Clear();
			_listParameters.Clear();
			_extraWhereClause = null;

			ClearInternal();
		}
		/// <summary>
		/// Returns the composite key for the given record if this table has a composite key.
		/// If not, this still works: it'll return just the key - if there is such a key - for the given record.
		/// </summary>
		/// <param name="record">Record to compute the composite key based on the key-fields defined for this object.</param>
		/// <returns>Composite key, which may just be "'NAME=value'", "'OTHERNAME=value|NAME=value'", etc.; returns 'string.Empty' if 'null == record'.</returns>
		public string GetCompositeKeyForRecord(DataRecord record) {
			if (null == record)
				return string.Empty;

			var fieldsCount = _listFieldsKey.Count;
			DataField field = null;
			var sbu = new StringBuilder();
			BaseData data;
			string dataValue;
			for (var keyIndex = 0; keyIndex < fieldsCount; keyIndex++) {
				if (0 < keyIndex)
					sbu.Append(KeyBuilderSeparator);
				field = _listFieldsKey[keyIndex];
				if (!field.HasFixedModifyStatement) {
					data = record[field.DataIndex];
					dataValue = GetKeyStringValue(!field.IsNullable ? data.Value : data.ValueNullable);
				} else {
					dataValue = field.FixedModifyStatement;
				}
				sbu.AppendFormat("{0}={1}", field.Name, dataValue);
			}
			return sbu.ToString();
		}

		/// <summary>
		/// Return a byte array that represents the record-separator, or null if '0 == _recordSeparator.Length'.
		/// </summary>
		public byte[] GetRecordSeparatorBytes() {
			return 0 < _recordSeparator.Length ? UTF8Encoding.UTF8.GetBytes(_recordSeparator) : null;
		}

		/// <summary>
		/// Serialize this instance to XML.  The control-file is written to _controlFile member, which can be null.
		/// </summary>
		public void Serialize() {
			XmlUtility.Serialize(this, _controlFile);
			// Serializing does not change the start index, but it resets the processed counter to
			// it for the same resume rule.
			_recordIndexProcessed = _recordIndexStart; // the start index will be incremented during any serialization, but the index start param should be stick at the given start.
			if (null != Log) Log.Info($"DbBulk.Serialize - Wrote \"{_controlFile}\"");
		}

		/// <summary>
		/// Serialize this instance based on given collection of data objects to the file '_dataFile'.
		/// This will also call 'Serialize()' using the _controlFile name.
		/// </summary>
		/// <param name="collection">Collection of items to serialize.</param>
		public void Serialize<T>(IEnumerable<T> collection) where T : class, IBinaryReaderWriter, ITextReaderWriter {
			if (_isBinary)
				SerializeDataBinary(collection);
			else
				SerializeDataText(collection);
			Serialize(); // write control-file
		}

		/// <summary>
		/// Serialize this instance based on given collection of data objects to the file '_dataFile'.
		/// This will also call 'Serialize()' using the _controlFile name.
		/// </summary>
		/// <param name="collection">Collection of items to serialize.</param>
		public void SerializeBinary<T>(IEnumerable<T> collection) where T : class, IBinaryReaderWriter {
			SerializeDataBinary(collection);
			Serialize(); // write control-file
		}

		/// <summary>
		/// Serialize this instance based on given collection of data objects to the file '_dataFile'.
		/// This will also call 'Serialize()' using the _controlFile name.
		/// </summary>
		/// <param name="collection">Collection of items to serialize.</param>
		public void SerializeText<T>(IEnumerable<T> collection) where T : class, ITextReaderWriter {
			SerializeDataText(collection);
			Serialize(); // write control-file
		}

		/// <summary>
		/// Serialize this instance based on given collection of data objects to the file '_dataFile'.
		/// This will also call 'Serialize()' using the _controlFile name.
		/// </summary>
		/// <param name="collection">Collection of items to serialize.</param>
		public void SerializeTextDefault(System.Collections.IEnumerable collection) {
			SerializeDataTextDefault(collection);
			Serialize(); // write control-file
		}

		/// <summary>
		/// Serialize this instance based on given collection of data objects to the file '_dataFile'.
		/// </summary>
		/// <param name="collection">Collection of items to serialize.</param>
		public void SerializeDataBinary<T>(IEnumerable<T> collection) where T : class, IBinaryReaderWriter {
			BinaryFile.Serialize(_dataFile, collection, _isCompressed, base.Log);
		}

		/// <summary>
		/// Serialize this instance based on given collection of data objects to the file '_dataFile'.
		/// </summary>
		/// <param name="collection">Collection of items to serialize.</param>
		public void SerializeDataText<T>(IEnumerable<T> collection) where T : class, ITextReaderWriter {
			TextFile.Serialize(_dataFile, collection, _isCompressed, _recordSeparator, _textFieldSeparator, _textFieldEscaper, base.Log);
		}

		/// <summary>
		/// Serialize this instance based on given collection of data objects to the file '_dataFile'.
		/// </summary>
		/// <param name="collection">Collection of items to serialize.</param>
		public void SerializeDataTextDefault(System.Collections.IEnumerable collection) {
			TextFile file = new TextFile(_dataFile, _isCompressed, null, _recordSeparator, _textFieldSeparator, _textFieldEscaper);
			file.Log = base.Log;
			file.OpenWrite();
			StreamWriter writer = file.Writer;

			// loop.
			foreach (var data in collection) {
				writer.Write(data.ToString());
				writer.Write(_recordSeparator);
			}

			file.Close();
		}

		/// <summary>
		/// Validate this object to make-sure that what's supposed to be there (as far as initialization is concerned) is really there.  If it's not, it'll throw an exception.
		/// </summary>
		public void Validate() {
			// Field lists and data indexes are built once. Clear resets _isValidated so that
			// changed fields are rebuilt.
			if (_isValidated)
				return;

			var doDeleteOperation = IsDeleteable;
			var doInsertOperation = IsInsertable;
			var doUpdateOperation = IsUpdateable;
			char bindVarPrefix = BindVariablePrefix;
			int index = 0, count = 0, countMax = _fields.Count;
			DataField field, f;
			var referentialFields = new List<DataField>();
			ClearInternal();

			if (null == _table)
				throw new DbBulkException("No table was specified.");

			// A missing data file is derived from the control file by dropping its last extension;
			// for example, "t.dat.ctl" becomes "t.dat". Select is exempt from the existence check
			// because it creates the file.
			if (null == _dataFile || !File.Exists(_dataFile)) {
				if (null != _controlFile) {
					int dataFileExtPosition = _controlFile.LastIndexOf(StringUtility.Period);
					if (0 < dataFileExtPosition)
						_dataFile = _controlFile.Substring(0, dataFileExtPosition);
				}
				if (null == _dataFile)
					throw new DbBulkException("No data-file was specified.");
				if (!IsSelectable && !File.Exists(_dataFile))
					throw new DbBulkException(string.Format(CultureInfo.InvariantCulture, "The data-file '{0}' does not exist.", _dataFile));
			}

			if (0 == countMax)
				throw new DbBulkException("No data-fields were specified.");

			// Skipping checks with both insert and update gives no way to choose between them,
			// unless failed inserts fall over to updates.
			if (_skipSelectCheck && !_doFailoverInsertsToUpdates && IsInsertable && IsUpdateable)
				throw new DbBulkException("The skip-select-check cannot be set while being both insert-able and update-able.");

			if (!_isBinary && _recordSeparator.Length == 0)
				throw new DbBulkException("For text-based data-files, a record-separator must be specified.");

			if (!_isBinary && _textFieldEscaper == _textFieldSeparator)
				throw new DbBulkException("For text-based data files, the field-separator must not equal the field-escaper.");

			if (!_isBinary && _recordSeparator[0].Equals(_textFieldEscaper))
				throw new DbBulkException("For text-based data files, the record-separator's 1st character must not equal the field-escaper.");

			if (0 < _listParameters.Count && null == _extraWhereClause)
				throw new DbBulkException("The extra-where-clause must be set if parameters are used.");

			if (0 < _listParameters.Count) {
				// There's a where clause. Validate the records
				foreach (var param in _listParameters) {
					param.Validate(bindVarPrefix);
					if (-1 == _extraWhereClause.IndexOf(param.Name, StringComparison.InvariantCulture))
						throw new DbBulkException(string.Format(CultureInfo.InvariantCulture, "The extra-where-clause parameter '{0}' doesn't exist in the extra-where-clause.", param.Name));
				}
			}

			// DataIndex is the record slot of each non-fixed, non-referential field, in
			// declaration order; for example, fields [A fixed, B, C] get B=0 and C=1. Records read
			// from files hold only these slots.
			while (index < countMax) {
				field = _fields[index];
				field.Validate();
				if (field.IsNonFixedAndNonReferential) {
					field.DataIndex = count++;
					_listFieldsNonFixedNonReferential.Add(field);
				}
				if (field.IsKey) {
					_listFieldsKey.Add(field);
					if (!field.HasFixedModifyStatement)
						_listFieldsKeyNonFixed.Add(field);
				}
				if (doInsertOperation || doUpdateOperation) {
					if (doInsertOperation && field.IsInsertable) {
						_listFieldsInsert.Add(field);
						if (field.IsNonFixedAndNonReferential)
							_listFieldsInsertNonFixedNonReferential.Add(field);
					}
					if (doUpdateOperation && field.IsUpdateable) {
						_listFieldsUpdate.Add(field);
						if (field.IsNonFixedAndNonReferential)
							_listFieldsUpdateNonFixedNonReferential.Add(field);
					}
					// A referential field may point only to a plain field: not to itself, not past
					// the end, not to another referential field, and not to a fixed one. This
					// keeps its DataIndex to a single step of lookup. An index below 0 is not
					// checked here.
					if (field.HasReferentialFieldIndex) {
						if (field.ReferentialFieldIndex == index)
							throw new DbBulkException(string.Format(CultureInfo.InvariantCulture, "The DataField '{0}' has a referential-index that refers to itself (index={1}).", field.Name, field.ReferentialFieldIndex));
						if (!(field.ReferentialFieldIndex < countMax))
							throw new DbBulkException(string.Format(CultureInfo.InvariantCulture, "The DataField '{0}' has an invalid referential-index that's too high (index={1}, max={2}).", field.Name, field.ReferentialFieldIndex, countMax));
						f = _fields[field.ReferentialFieldIndex];
						if (f.HasReferentialFieldIndex)
							throw new DbBulkException(string.Format(CultureInfo.InvariantCulture, "The DataField '{0}' cannot have a referential-index to another field that is referential (index={1}).", field.Name, field.ReferentialFieldIndex));
						if (f.HasFixedModifyStatement)
							throw new DbBulkException(string.Format(CultureInfo.InvariantCulture, "The DataField '{0}' cannot have a referential-index to another field that has a fixed-modify-string (index={1}).", field.Name, field.ReferentialFieldIndex));
						referentialFields.Add(field);
					}
				}
				index++;
			}

			bool atLeastOneFieldKeyIsNonFixed = 0 < _listFieldsKeyNonFixed.Count;
			if (doInsertOperation && _listFieldsInsert.Count == 0)
				throw new DbBulkException("For insert-able operations, at least one insert-able field must be specified.");
			if (doInsertOperation && _listFieldsInsertNonFixedNonReferential.Count == 0)
				throw new DbBulkException("For insert-able operations, at least one insert-able, non-fixed and non-referential field must be specified.");
			if (doInsertOperation && !_skipSelectCheck && !atLeastOneFieldKeyIsNonFixed)
				throw new DbBulkException("For insert-able operations with select checking, at least one non-fixed key field must be specified.");
			if (doUpdateOperation && _listFieldsKey.Count == 0 && _listFieldsUpdate.Count == 0)
				throw new DbBulkException("For update-able operations, at least one key or update-able field must be specified.");
			if (doUpdateOperation && !_skipSelectCheck && !atLeastOneFieldKeyIsNonFixed)
				throw new DbBulkException("For update-able operations with select checking, at least one non-fixed key field must be specified.");
			if (doDeleteOperation && _listFieldsKey.Count == 0)
				throw new DbBulkException("For delete-able operations, at least one key field must be specified.");
			if (doDeleteOperation && !atLeastOneFieldKeyIsNonFixed)
				throw new DbBulkException("For delete-able operations, at least one non-fixed key field must be specified.");
			if ((doInsertOperation || doUpdateOperation) && _doBulkSelectCheck && !atLeastOneFieldKeyIsNonFixed)
				throw new DbBulkException("For bulk-select-checking, at least one non-fixed key field must be specified.");

			// Copying DataIndex is deferred until every field has been numbered, because a
			// referential field may point to a later field.
			countMax = referentialFields.Count;
			for (index = 0; index < countMax; index++) {
				field = referentialFields[index];
				f = _fields[field.ReferentialFieldIndex];
				field.DataIndex = f.DataIndex;
			}

			// Non-fixed key fields are appended after the SET parameters so that the update's
			// WHERE bind variables get parameters in the same positional order as the binding
			// loop.
			countMax = _listFieldsKey.Count;
			for (index = 0; index < countMax; index++) {
				field = _listFieldsKey[index];
				if (!field.HasFixedModifyStatement)
					_listFieldsUpdateNonFixedNonReferential.Add(field);
			}

			// Failover needs an update pass, which Insert never runs, so the flag is switched off
			// instead of failing.
			if (_doFailoverInsertsToUpdates && _operation == OperationType.Insert) {
				_doFailoverInsertsToUpdates = false;
				if (null != Log) Log.Warn("DbBulk.Validate - Deactivating the 'DoFailoverInsertsToUpdates' flag since the operation is an 'Insert'.");
			}

			_isValidated = true;
		}

		/// <summary>
		/// Assumes that the binary file is already validated.  DoWork() will validate before calling this method.  Do not call externally.
		/// </summary>
		/// <param name="actionRecordOverride">An optional action which is invoked for each record read.</param>
		/// <param name="actionFinalize">An optional action which is invoked when there are no more records to process.</param>
		public bool ReadBinary(Func<DataRecord, bool> actionRecordOverride = null, Func<bool> actionFinalize = null) {
			var ret = true;
			var isDone = false;
			var isActionRecordOverrideDefault = null == actionRecordOverride;
			BinaryFile fileData = null;
			BinaryReader reader;
			DataField field = null;
			DataRecord record = null;
			var fieldsCount = _listFieldsNonFixedNonReferential.Count;
			int fieldsIndex = 0;
			int recordSeparatorLen = 0;
			byte[] recordSeparatorBufferRead = null;
			ILogger log = base.Log;
			var t = new LoggerTimer(log, "file='" + _dataFile + "', index_start=" + _recordIndexStart);
			if (isActionRecordOverrideDefault) {
				actionRecordOverride = AddRecordAndProcessIfExceedsBatchSize;
				actionFinalize = ProcessRecords;
			}

			if (!String.IsNullOrEmpty(_recordSeparator)) {
				byte[] recordSeparatorBuffer = GetRecordSeparatorBytes();
				recordSeparatorLen = recordSeparatorBuffer.Length;
				recordSeparatorBufferRead = new byte[recordSeparatorLen];
				Array.Copy(recordSeparatorBuffer, recordSeparatorBufferRead, recordSeparatorLen);
			}

			try {
				// seriously ignoring 'using' and trying with 'finally' so as better to immediately close the file reader in case of an exception.
				fileData = new BinaryFile(_dataFile, _isCompressed);
				fileData.Log = base.Log;
				fileData.OpenRead();

				reader = fileData.Reader;

				// The loop ends when the end index is passed, when an action returns false, or
				// when the reader throws at end of stream; the last case is the normal ending when
				// no end index is set.
				while (ret) {
					record = new DataRecord(fieldsCount); // a new DataRecord with the list of non-fixed fields
					for (fieldsIndex = 0; fieldsIndex < fieldsCount; fieldsIndex++) {
						field = _listFieldsNonFixedNonReferential[fieldsIndex]; // read each field
						field.ReadBinary(reader);
						record.Add(field.CloneData()); // make a copy of the field data and _add_ to the record
					}

					// we have a new record at this point; now evaluate if done or not with actionRecordOverride()
					ret = AddRecord(record, ref isDone, actionRecordOverride);
					if (isDone)
						// we're done, exit while-loop.
						break;

					// check for recordSeparator, if any
					if (0 < recordSeparatorLen) {
						// The separator is compared as UTF-8 text after each record, except after
						// the record that ended the run. A mismatch means the field layout and the
						// file disagree.
						reader.Read(recordSeparatorBufferRead, 0, recordSeparatorLen);
						if (!UTF8Encoding.UTF8.GetString(recordSeparatorBufferRead).Equals(_recordSeparator)) {
							// Exception: bad record separator
							throw new DbBulkException(string.Format(CultureInfo.InvariantCulture, "An invalid record-separator string was found (index={0}) in data file '{1}'.", _recordIndexCurrent - 1, _dataFile));
						}
					}
				} // while (ret)

				if (ret && isDone)
					ret = actionFinalize();
			} catch (Exception e) {
				// An end-of-stream at the boundary of a record is the normal end of the file, and
				// the last partial batch still gets processed. A stream ending partway through a
				// record's fields is recorded as an error.
				ret = FinalizeReadProcessingRecordsDuringException(e, ret, isDone, 0 < fieldsIndex && fieldsCount > fieldsIndex, actionFinalize); // if we didn't read anything from the file and thus this method crashed, and the exception is of an end-of-stream exception, we won't re-trow the exception.
			} finally {
				try {
					fileData.Close();
				} catch (Exception e) {
					ret = false;
					FirstException = e;
					HandleDbBulkExceptions(e);
				}
				FinalizerLoggerTimer(t, ret, fileData.CountRecords);
			}

			return ret;
		}

		/// <summary>
		/// Assumes that the text file is already validated.  DoWork() will validate before calling this method. Do not call externally.
		/// </summary>
		/// <param name="actionRecordOverride">An optional action which is invoked for each record read.</param>
		/// <param name="actionFinalize">An optional action which is invoked when there are no more records to process.</param>
		public bool ReadText(Func<DataRecord, bool> actionRecordOverride = null, Func<bool> actionFinalize = null) {
			var ret = true;
			var isDone = false;
			var isActionRecordOverrideDefault = null == actionRecordOverride;
			DataField field = null;
			DataRecord record = null;
			int fieldsCount = _listFieldsNonFixedNonReferential.Count;
			int fieldsIndex = 0;
			string fieldStr = null;
			TextFile fileText = null;
			ILogger log = base.Log;
			var t = new LoggerTimer(log, "file='" + _dataFile + "', index_start=" + _recordIndexStart);
			if (isActionRecordOverrideDefault) {
				actionRecordOverride = AddRecordAndProcessIfExceedsBatchSize;
				actionFinalize = ProcessRecords;
			}

			try {
				// seriously ignoring 'using' and trying with 'finally' so as better to immediately close the file reader in case of an exception.
				fileText = new TextFile(_dataFile, _isCompressed, null, _recordSeparator, _textFieldSeparator, _textFieldEscaper);
				fileText.Log = base.Log;
				fileText.OpenRead();

				while (ret) {
					record = new DataRecord(fieldsCount); // a new DataRecord with the list of non-fixed fields
					for (fieldsIndex = 0; fieldsIndex < fieldsCount; fieldsIndex++) {
						field = _listFieldsNonFixedNonReferential[fieldsIndex]; // read each field
						fieldStr = fileText.ReadNextField(fieldsIndex, fieldsCount);
						field.ReadText(fieldStr);
						record.Add(field.CloneData()); // make a copy of the field data and _add_ to the record
					}

					// we have a new record at this point; now evaluate if done or not with actionRecordOverride()
					ret = AddRecord(record, ref isDone, actionRecordOverride);
					if (isDone)
						// we're done, exit while-loop.
						break;
				} // while (ret)

				if (ret && isDone)
					ret = actionFinalize();
			} catch (Exception e) {
				// Reaching end of stream at the start of a record ends the file normally. Any
				// other exception, or a stream ending partway through a record, is recorded as an
				// error and the pending batch is not processed.
				ret = FinalizeReadProcessingRecordsDuringException(e, ret, isDone, 0 < fieldsIndex, actionFinalize); // an end-of-stream exception at the start of a record is not treated as an error
			} finally {
				try {
					fileText.Close();
				} catch (Exception e) {
					ret = false;
					FirstException = e;
					HandleDbBulkExceptions(e);
				}
				FinalizerLoggerTimer(t, ret, _recordIndexCurrent);
			}

			return ret;
		}

		/// <summary>
		/// Condense record2's data to record1.  record1 is the base, and record2 which should always be later in time (when saved), is used to overwrite common-fields in record1.
		/// NOTE: only non-fixed, non-referential fields are used!
		///
		/// When it comes time to merge fields between the record, or overwrite existing data in the in-memory object, the value of 'Update' determines whether:
		/// 1) overwriting is kosher, based upon the new value of the update flags; or
		/// 2) overwriting the original data is done by incrementing or decrementing;
		/// </summary>
		public void CondenseRecords(DataRecord record1, DataRecord record2) {
			var recordsMax = _listFieldsNonFixedNonReferential.Count;
			int recordIndex = 0;
			while (recordIndex < recordsMax) {
				var field = _listFieldsNonFixedNonReferential[recordIndex];
				if (!field.IsKey) {
					// Key fields are never merged. Increment and decrement fields combine the two
					// values, and every other field takes record2's value.
					bool? condenseValue = field.IsUpdateIncrement ? true : field.IsUpdateDecrement ? false : (bool?)null; // true == Increment, false == Decrement, null == use data's value
					var data1 = record1[recordIndex];
					var data2 = record2[recordIndex];
					if (condenseValue.HasValue)
						data1.Condense(data2.Value, condenseValue.Value);
					else
						data1.Value = data2.Value;
				}
				recordIndex++;
			}
		}

		public void IncrementCountRecordsOperation(OperationType opType, int incr, double spanSec) {
			switch(opType) {
				case OperationType.Delete:
					_countDeletesTotal += incr;
					_spanDeletesTotalSec += spanSec;
					break;
				case OperationType.Insert:
					_countInsertsTotal += incr;
					_spanInsertsTotalSec += spanSec;
					break;
				case OperationType.Update:
					_countUpdatesTotal += incr;
					_spanUpdatesTotalSec += spanSec;
					break;
				case OperationType.Select:
					_countSelectsTotal += incr;
					_spanSelectTotalSec += spanSec;
					break;
			}
		}

		public void IncrementRecordsProcessed(int incr) {
			_recordIndexProcessed += incr;
		}

		/// <summary>
		/// Sets the FirstException once to the return value of ex here.
		/// </summary>
		/// <param name="ex"></param>
		public void SetFirstException(Exception ex) {
			// Only the first exception is kept; later calls are ignored, so the message that gets
			// archived is the one from the original cause.
			if (null == _firstException) {
				_firstException = ex;
				if (null != _firstException)
					_firstExceptionMessage = _firstException.Message;
			}
		}

		private bool AddRecordAndProcessIfExceedsBatchSize(DataRecord record) {
			var ret = true;

			_listRecords.Add(record);
			if (_listRecords.Count >= _batchSize)
				ret = ProcessRecords();

			return ret;
		}

		private bool AddRecord(DataRecord record, ref bool isDone, Func<DataRecord, bool> actionRecord) {
			var ret = true;
			// Records before the start index are skipped but counted. Both bounds are inclusive;
			// for example, start=100 and end=199 process 100 records. -1 for the end means no
			// limit.
			if (_recordIndexCurrent >= _recordIndexStart && (-1 == _recordIndexEnd || !(_recordIndexCurrent > _recordIndexEnd))) {
				ret = actionRecord(record);
				_recordIndexCurrent++;
			} else if (-1 < _recordIndexEnd && _recordIndexCurrent > _recordIndexEnd) {
				isDone = true; // past the end index: stop reading.
			} else {
				_recordIndexCurrent++;
			}
			return ret;
		}

		internal void ClearInternal() {
			_firstException = null;
			_firstExceptionMessage = null;
			_dictionaryBulkSelectCheck = null;
			_jsonRecordString.Clear();

			_listRecords.Clear();
			_listRecordsInsert.Clear();
			_listRecordsUpdate.Clear();
			_listFieldsKey.Clear();
			_listFieldsKeyNonFixed.Clear();
			_listFieldsNonFixedNonReferential.Clear();
			_listFieldsInsert.Clear();
			_listFieldsInsertNonFixedNonReferential.Clear();
			_listFieldsUpdate.Clear();
			_listFieldsUpdateNonFixedNonReferential.Clear();
			_countDeletesTotal = 0;
			_countInsertsTotal = 0;
			_countNoChangesTotal = 0;
			_countSelectsTotal = 0;
			_countUpdatesTotal = 0;
			_recordIndexCurrent = 0;
			_spanDeletesTotalSec = 0.0;
			_spanInsertsTotalSec = 0.0;
			_spanSelectTotalSec = 0.0;
			_spanUpdatesTotalSec = 0.0;

			if (null != _cmd) {
				_cmd.Dispose();
				_cmd = null;
			}
		}

		private void FinalizerLoggerTimer(LoggerTimer t, bool ret, long counter) {
			t.Counter = counter;
			t.Suffix = ret ? "success" : "failure";
			if (IsInsertable && 0 < _countInsertsTotal) t.Suffix += $"; inserts={_countInsertsTotal:n0}";
			if (IsUpdateable && 0 < _countUpdatesTotal) t.Suffix += $"; updates={_countUpdatesTotal:n0}";
			if (IsDeleteable && 0 < _countDeletesTotal) t.Suffix += $"; deletes={_countDeletesTotal:n0}";
			if (0 < _countNoChangesTotal) t.Suffix += $"; no_changes={_countNoChangesTotal:n0}";

			t.Stop();
		}

		/// <summary>
		/// An error that is only an end of stream at a record boundary still keeps ret true. Only
		/// then is the final batch processed, and only if the end index did not stop the read
		/// first.
		/// </summary>
		private bool FinalizeReadProcessingRecordsDuringException(Exception ex, bool ret, bool isDone, bool treatEndOfStreamExceptionAsFirstException, Func<bool> actionFinalize) {
			if (!(ex is EndOfStreamException) || treatEndOfStreamExceptionAsFirstException) {
				ret = false;
				FirstException = ex;
				HandleDbBulkExceptions(ex);
			}
			// PROCESS THE CURRENT BATCH OF RECORDS.
			if (ret && !isDone && null != actionFinalize) {
				try {
					ret = actionFinalize();
				} catch (Exception e) {
					ret = false;
					// careful of infinite recursion: only set this once.
					if (null == _firstException) {
						FirstException = e;
						HandleDbBulkExceptions(e);
					}
				}
			}
			return ret;
		}

		private bool WriteBinary() {
			// NOTE that you don't need a DB transaction wrapping this select, But add one if desired.

			BinaryFile fileData = null;
			BinaryWriter writer;
			bool ret = true;

			byte[] recordSeparatorBuffer = null;
			int fieldsCount = _fields.Count, fieldsIndex;
			DataField f;
			DbDataReader oReader = null;
			ILogger log = base.Log;
			var t = new LoggerTimer(log, "file='" + _dataFile + "'");
			_watch.Start();
			try {
				// seriously ignoring 'using' and trying with 'finally' so as better to immediately close the file reader in case of an exception.
				PrepareSelectCommand();

				if (0 < _recordSeparator.Length)
					recordSeparatorBuffer = GetRecordSeparatorBytes();

				fileData = new BinaryFile(_dataFile, _isCompressed);
				fileData.Log = log;
				fileData.OpenWrite();

				writer = fileData.Writer;

				oReader = _cmd.ExecuteReader();
				while (oReader.Read()) {
					for (fieldsIndex = 0; fieldsIndex < fieldsCount; fieldsIndex++) {
						f = _fields[fieldsIndex];
						f.ReadDB(oReader, fieldsIndex);
						f.DataObject.WriteBinary(writer);
					}
					// the recordSeparatorBuffer is a null object if '0 == _recordSeparator.Length'
					if (null != recordSeparatorBuffer)
						writer.Write(recordSeparatorBuffer);
					_countSelectsTotal++;
				}
				oReader.Close();
				oReader = null;

				fileData.Close();
			} catch (Exception e) {
				ret = false;
				FirstException = e;
				HandleDbBulkExceptions(e);
				// error: delete file, as it's bogus
				if (null != fileData && fileData.IsOpenWriting) {
					fileData.UseTempExtensionWhenWriting = false;
					fileData.Close(false); // close before attempting deletion.
					FileUtility.DeleteSafe(fileData.NameTemp);
				}
			} finally {
				// if we crashed during a read, we need to ensure we close the reader (otherwise we'll get "There is already an open DataReader associated with this Command which must be closed first." on the next run)
				if (null != oReader)
					oReader.Close();

				t.Counter = _countSelectsTotal;
				t.Suffix = ret ? "success" : "failure";
				t.Stop();
				_spanSelectTotalSec += _watch.Stop(false);
			}

			return ret;
		}

		private bool WriteText() {
			// NOTE that you don't need a DB transaction wrapping this select, But add one if desired.

			bool ret = true;

			int fieldsCount = _fields.Count, fieldsIndex;
			string fieldStr;
			DataField f;
			DbDataReader oReader = null;
			TextFile textFile = null;
			StreamWriter writer;
			ILogger log = base.Log;
			var t = new LoggerTimer(log, "file='" + _dataFile + "'");

			try {
				// seriously ignoring 'using' and trying with 'finally' so as better to immediately close the file reader in case of an exception.
				PrepareSelectCommand();

				textFile = new TextFile(_dataFile, _isCompressed, null, _recordSeparator, _textFieldSeparator, _textFieldEscaper);
				textFile.Log = log;
				textFile.OpenWrite();
				writer = textFile.Writer;

				oReader = _cmd.ExecuteReader();
				while (oReader.Read()) {
					for (fieldsIndex = 0; fieldsIndex < fieldsCount; fieldsIndex++) {
						if (0 < fieldsIndex)
							writer.Write(_textFieldSeparator);
						f = _fields[fieldsIndex];
						f.ReadDB(oReader, fieldsIndex);
						fieldStr = f.DataObject.ToString();
						writer.Write(fieldStr);
					}
					writer.Write(_recordSeparator);
					_countSelectsTotal++;
				}
				oReader.Close();
				oReader = null;

				textFile.Close();
			} catch (Exception e) {
				ret = false;
				FirstException = e;
				HandleDbBulkExceptions(e);
				// error: delete file, as it's bogus
				if (null != textFile && textFile.IsOpenWriting) {
					textFile.UseTempExtensionWhenWriting = false;
					textFile.Close(false); // close before attempting deletion.
					FileUtility.DeleteSafe(textFile.NameTemp);
				}
			} finally {
				// if we crashed during a read, we need to ensure we close the reader (otherwise we'll get "There is already an open DataReader associated with this Command which must be closed first." on the next run)
				if (null != oReader)
					oReader.Close();

				t.Counter = _countSelectsTotal;
				t.Suffix = ret ? "success" : "failure";
				t.Stop();
			}

			return ret;
		}

		/// <summary>
		/// Move the given control-file to either the archive ('DoArchive') or the bad-control-file archive directory.
		/// If isSuccess, then also copies the data-file into the output dir
		/// If !isSuccess, then copies a new control-file in the output dir and optionally the data-file too
		/// </summary>
		/// <param name="isSuccess">Move to success-folder. Move to failure-folder otherwise.</param>
		public void MoveToArchive(bool isSuccess) {
			// Success is archived under 'archive'. A failure whose type name and lowercased
			// message match the retry table goes to 'archive_retry', which RetryArchivedFiles
			// later copies back for input; anything else goes to 'archive_bad'.
			var isRetryable = false;
			if (null != _firstException)
				isRetryable = CheckFirstExceptionForRetry(_firstException);

			string dirArc;
			if (isSuccess)
				dirArc = FileUtility.GetRelativeDirectoryNameFromOtherFile(_controlFile, DirectoryArchive);
			else if (isRetryable)
				dirArc = FileUtility.GetRelativeDirectoryNameFromOtherFile(_controlFile, DirectoryArchiveRetry);
			else
				dirArc = FileUtility.GetRelativeDirectoryNameFromOtherFile(_controlFile, DirectoryArchiveBad);

			string controlFileTemp = _controlFile;
			ILogger log = base.Log;
			// With archiving off, a successful data file is deleted; failures are always kept.
			if (_doArchive || !isSuccess) {
				if (isSuccess) {
					FileUtility.CopyToDirectory(_controlFile, dirArc, true, true, log);
				} else {
					// A failed file is re-serialized into the archive with its start index set to
					// the processed count, so a retry skips records from committed batches. If
					// that write fails, the original control file is copied instead.
					var fileInfo = new FileInfo(_controlFile);
					_controlFile = FileUtility.ConcatenateDirectoryAndFile(dirArc, fileInfo.Name);
					_recordIndexStart = _recordIndexProcessed;
					try {
						Serialize();
					} catch (Exception e) {
						HandleDbBulkExceptions(e);
						FileUtility.CopyToDirectory(controlFileTemp, dirArc, true, true, log);
					}
				}
				if (!IsSelectable && File.Exists(_dataFile))
					FileUtility.CopyToDirectory(_dataFile, dirArc, true, true, log);
			} else if (!IsSelectable) {
				FileUtility.DeleteSafe(_dataFile);
			}

			// A retryable failure keeps its deadlock tracking in the controller, so repeated
			// deadlocks on the same file can escalate the logging level.
			if (isSuccess || !isRetryable)
				DbBulkJobControllerObject?.RemoveControlFileFromDeadlocks(_controlFile);

			// The input control file is removed in every case; its copy or rewritten version now
			// lives in the archive directory.
			FileUtility.DeleteSafe(controlFileTemp, log, LoggerLevel.Warn);
		}
	}
}
