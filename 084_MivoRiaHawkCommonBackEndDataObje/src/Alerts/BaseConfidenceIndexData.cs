/*
 * Holds one report date's counts of tests and test failures, split by failure kind. It moves them
 * through a versioned binary record, protobuf, an HTML monitor table row, random test data and
 * running sums. Derived classes add their own key fields by overriding WriteNoEndOfRecord and
 * ReadNoEndOfRecord and calling the base version first. The base Write and Read then handle a
 * single end-of-record marker after everything. The version decides whether the wait, system-limit
 * and timeout counters exist in a record, and Write, Read and Randomize all branch on it the same
 * way. Aggregate adds another set of counts into this one without touching the date or keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Alerts
    {
    /// <summary>
    /// Serializable abstract base data object holding confidence index stats for feeders and data.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    [ProtoInclude(100, typeof(FeederReportSyntheticLocationDivisionStats))]
    [ProtoInclude(101, typeof(DivisionConfidenceIndexData))]
    public abstract class BaseConfidenceIndexData :
               BaseVersionedData,
               IBinaryReaderWriterNoEndOfRecord,
               IEquatable<BaseConfidenceIndexData>,
               IKey,
               IRandomize
        {
        /// <summary>
        /// Format version 2 adds the wait, system-limit and timeout counters after the version-1
        /// fields. Write, Read and Randomize each test Version &gt; 1 for them, so any further
        /// field needs a matching version test in all three.
        /// </summary>
        protected const byte CurrentVersionValue = 2;

        /// <summary>
        /// Default parameters for Randomize, each paired with a key string below and passed with
        /// the caller's dictionary to RandomizeUtility. For example, CountTests uses the bounds 20
        /// and 100, and the SSL, wait and system-limit failure counts use 0 and 2.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountFailuresConnection = new RandomizeParameter(RandomizeCountFailuresConnectionKey, 0, 5);
        private static readonly RandomizeParameter RandomizeCountFailuresDns = new RandomizeParameter(RandomizeCountFailuresDnsKey, 0, 5);
        private static readonly RandomizeParameter RandomizeCountFailuresOther = new RandomizeParameter(RandomizeCountFailuresOtherKey, 0, 5);
        private static readonly RandomizeParameter RandomizeCountFailuresResponse = new RandomizeParameter(RandomizeCountFailuresResponseKey, 0, 5);
        private static readonly RandomizeParameter RandomizeCountFailuresSsl = new RandomizeParameter(RandomizeCountFailuresSslKey, 0, 2);
        private static readonly RandomizeParameter RandomizeCountFailuresWait = new RandomizeParameter(RandomizeCountFailuresWaitKey, 0, 2);
        private static readonly RandomizeParameter RandomizeCountFailuresSystemLimit = new RandomizeParameter(RandomizeCountFailuresSystemLimitKey, 0, 2);
        private static readonly RandomizeParameter RandomizeCountFailuresTimeout = new RandomizeParameter(RandomizeCountFailuresTimeoutKey, 0, 5);
        private static readonly RandomizeParameter RandomizeCountTests = new RandomizeParameter(RandomizeCountTestsKey, 20, 100);
        private static readonly RandomizeParameter RandomizeCountTestsSsl = new RandomizeParameter(RandomizeCountTestsSslKey, 2, 10);
        private static readonly RandomizeParameter RandomizeReportDate = new RandomizeParameter(RandomizeReportDateKey, 1, 100);
        /// <summary>
        /// Unlike the two-bound counters above, the version parameter carries only
        /// CurrentVersionValue.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// Randomize keys are prefixed with this class name. Derived classes declare their own
        /// ClassName for their keys, so base and derived keys stay distinct.
        /// </summary>
        public const string ClassName = "BaseConfidenceIndexData";
        public const string RandomizeCountFailuresConnectionKey = ClassName + ".CountFailuresConnection";
        public const string RandomizeCountFailuresDnsKey = ClassName + ".CountFailuresDns";
        public const string RandomizeCountFailuresOtherKey = ClassName + ".CountFailuresOther";
        public const string RandomizeCountFailuresResponseKey = ClassName + ".CountFailuresResponse";
        public const string RandomizeCountFailuresSslKey = ClassName + ".CountFailuresSsl";
        public const string RandomizeCountFailuresWaitKey = ClassName + ".CountFailuresWait";
        public const string RandomizeCountFailuresSystemLimitKey = ClassName + ".CountFailuresSystemLimit";
        public const string RandomizeCountFailuresTimeoutKey = ClassName + ".CountFailuresTimeout";
        public const string RandomizeCountTestsKey = ClassName + ".CountTests";
        public const string RandomizeCountTestsSslKey = ClassName + ".CountTestsSsl";
        public const string RandomizeReportDateKey = ClassName + ".ReportDate";
        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// Counters for one report date. The setters do no range check, so negative values from a
        /// setter or a record are kept as given.
        /// </summary>
        private DateTime _reportDate = new DateTime();
        private int _countTests;
        private int _countTestsSsl;
        private int _countFailuresDns;
        private int _countFailuresConnection;
        private int _countFailuresResponse;
        private int _countFailuresSsl;
        private int _countFailuresOther;
        private int _countFailuresWait;
        private int _countFailuresSystemLimit;
        private int _countFailuresTimeout;


        /// <summary>
        /// Each derived class implements this through its copy constructor, so the copy keeps its
        /// concrete type and its key fields.
        /// </summary>
        public abstract object Clone();


        /// <summary>
        /// The timestamp of the event in UTC-0
        /// </summary>
        public DateTime ReportDate
            {
            get => _reportDate;

            set => _reportDate = value;
            }

        public int CountTests
            {
            get => _countTests;
            set => _countTests = value;
            }

        public int CountTestsSsl
            {
            get => _countTestsSsl;
            set => _countTestsSsl = value;
            }

        public int CountFailuresDns
            {
            get => _countFailuresDns;
            set => _countFailuresDns = value;
            }

        public int CountFailuresConnection
            {
            get => _countFailuresConnection;
            set => _countFailuresConnection = value;
            }

        public int CountFailuresResponse
            {
            get => _countFailuresResponse;
            set => _countFailuresResponse = value;
            }

        public int CountFailuresSsl
            {
            get => _countFailuresSsl;
            set => _countFailuresSsl = value;
            }

        public int CountFailuresOther
            {
            get => _countFailuresOther;
            set => _countFailuresOther = value;
            }

        public int CountFailuresWait
            {
            get => _countFailuresWait;
            set => _countFailuresWait = value;
            }

        public int CountFailuresSystemLimit
            {
            get => _countFailuresSystemLimit;
            set => _countFailuresSystemLimit = value;
            }

        public int CountFailuresTimeout
            {
            get => _countFailuresTimeout;
            set => _countFailuresTimeout = value;
            }

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// The report date formatted as a date string. The derived classes replace this with a
        /// tuple of the truncated date and their ids.
        /// </summary>
        public virtual object Key => _reportDate.GetString(DateTimeUtility.Format.Date);

        protected BaseConfidenceIndexData() { }

        protected BaseConfidenceIndexData(DateTime reportDate)
            {
            _reportDate = reportDate;
            }

        /// <summary>
        /// Copies counts from a ReportSyntheticLocationDivisionStats entity row. Its timeout count
        /// is nullable and a null becomes 0, so a row without a timeout value still builds.
        /// </summary>
        protected BaseConfidenceIndexData(ReportSyntheticLocationDivisionStats stats)
            {
            _countFailuresConnection = stats.CountFailuresConnection;
            _countFailuresDns = stats.CountFailuresDns;
            _countFailuresOther = stats.CountFailuresOther;
            _countFailuresResponse = stats.CountFailuresResponse;
            _countFailuresSsl = stats.CountFailuresSsl;
            _countFailuresSystemLimit = stats.CountFailuresSystemLimit;
            _countFailuresTimeout = stats.CountFailuresTimeout ?? 0;
            _countFailuresWait = stats.CountFailuresWait;
            _countTests = stats.CountTests;
            _countTestsSsl = stats.CountTestsSsl;
            _reportDate = stats.ReportDate;
            }

        /// <summary>
        /// Copies the date and every counter after the base class has copied its own state.
        /// </summary>
        protected BaseConfidenceIndexData(BaseConfidenceIndexData copyFrom) : base(copyFrom)
            {
            _reportDate = copyFrom._reportDate;
            _countTests = copyFrom._countTests;
            _countTestsSsl = copyFrom._countTestsSsl;
            _countFailuresDns = copyFrom._countFailuresDns;
            _countFailuresConnection = copyFrom._countFailuresConnection;
            _countFailuresResponse = copyFrom._countFailuresResponse;
            _countFailuresSsl = copyFrom._countFailuresSsl;
            _countFailuresOther = copyFrom._countFailuresOther;
            _countFailuresWait = copyFrom._countFailuresWait;
            _countFailuresSystemLimit = copyFrom._countFailuresSystemLimit;
            _countFailuresTimeout = copyFrom._countFailuresTimeout;
            }

        /// <summary>
        /// Delegates to RandomizeUtility with this class's version and version key. Derived classes
        /// call this first and then apply their own version key to the result, so one request
        /// reaches both levels.
        /// </summary>
        protected static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
            {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
            }

        /// <summary>
        /// Calls the virtual WriteNoEndOfRecord, so a derived override's extra fields also land
        /// before the single end-of-record marker written here.
        /// </summary>
        public override void Write(BinaryWriter writer)
            {
            WriteNoEndOfRecord(writer);
            BinaryFileUtility.WriteEndOfRecord(writer);
            }

        /// <summary>
        /// This order is the record layout that ReadNoEndOfRecord reads back: base class fields,
        /// date, seven Int32 counters, then the three version-2 counters only when Version &gt; 1.
        /// A version-1 record is therefore twelve bytes shorter here, and derived fields follow
        /// directly after whichever set was written.
        /// </summary>
        public virtual void WriteNoEndOfRecord(BinaryWriter writer)
            {
            base.Write(writer);
            BinaryFileUtility.WriteDateTime(writer, _reportDate, DateTimeUtility.Format.Date);
            writer.Write(_countTests);
            writer.Write(_countTestsSsl);
            writer.Write(_countFailuresDns);
            writer.Write(_countFailuresConnection);
            writer.Write(_countFailuresResponse);
            writer.Write(_countFailuresSsl);
            writer.Write(_countFailuresOther);
            if (Version > 1)
                {
                writer.Write(_countFailuresWait);
                writer.Write(_countFailuresSystemLimit);
                writer.Write(_countFailuresTimeout); 
                }
            }

        /// <summary>
        /// Mirrors Write: reads through the virtual ReadNoEndOfRecord, then consumes the
        /// end-of-record marker, so derived records stay aligned too.
        /// </summary>
        public override void Read(BinaryReader reader)
            {
            ReadNoEndOfRecord(reader);
            BinaryFileUtility.ReadEndOfRecord(reader);
            }
        public virtual void ReadNoEndOfRecord(BinaryReader reader)
            {
            // The Version test below depends on what base.Read has read, so this call must come
            // first, as in WriteNoEndOfRecord.
            base.Read(reader);
            BinaryFileUtility.ReadDateTime(reader, ref _reportDate, DateTimeUtility.Format.Date);
            _countTests = reader.ReadInt32();
            _countTestsSsl = reader.ReadInt32();
            _countFailuresDns = reader.ReadInt32();
            _countFailuresConnection = reader.ReadInt32();
            _countFailuresResponse = reader.ReadInt32();
            _countFailuresSsl = reader.ReadInt32();
            _countFailuresOther = reader.ReadInt32();

            // For a version-1 record these three counters are not read and keep the values the
            // object already held, which are 0 on a new instance.
            if (Version > 1)
                {
                _countFailuresWait = reader.ReadInt32();
                _countFailuresSystemLimit = reader.ReadInt32();
                _countFailuresTimeout = reader.ReadInt32();
                }
            }

        /// <summary>
        /// Header columns must stay in the same order as the cells in GetMonitorContent. The
        /// display order differs from the record order: SSL comes before Wait and Response, and the
        /// Object-Content-System column shows the system-limit count.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
            {
            HtmlWriter sb = new HtmlWriter();

            sb.Table().Tr()
                .Append(GetMonitorHeaderKeys(format))
                .Th("Tests")
                .Th("Tests<br/>SSL")
                .Th("Failures<br/>DNS")
                .Th("Failures<br/>Connection")
                .Th("Failures<br/>SSL")
                .Th("Failures<br/>Wait")
                .Th("Failures<br/>Response")
                .Th("Failures<br/>Timeout")
                .Th("Failures<br/>Object-Content-System")
                .Th("Failures<br/>Other")
                .TrEnd();

            return sb.ToString();
            }

        public override string GetMonitorContent(MonitorFormat format)
            {
            HtmlWriter sb = new HtmlWriter();

            // Counts use "n0" in the invariant culture, so 12345 shows as 12,345 whatever the
            // server culture.
            sb.Tr()
                .Append(GetMonitorContentKeys(format))
                .Td(_countTests.ToString("n0", CultureInfo.InvariantCulture))
                .Td(_countTestsSsl.ToString("n0", CultureInfo.InvariantCulture))
                .Td(_countFailuresDns.ToString("n0", CultureInfo.InvariantCulture))
                .Td(_countFailuresConnection.ToString("n0", CultureInfo.InvariantCulture))
                .Td(_countFailuresSsl.ToString("n0", CultureInfo.InvariantCulture))
                .Td(_countFailuresWait.ToString("n0", CultureInfo.InvariantCulture))
                .Td(_countFailuresResponse.ToString("n0", CultureInfo.InvariantCulture))
                .Td(_countFailuresTimeout.ToString("n0", CultureInfo.InvariantCulture))
                .Td(_countFailuresSystemLimit.ToString("n0", CultureInfo.InvariantCulture))
                .Td(_countFailuresOther.ToString("n0", CultureInfo.InvariantCulture))
                .TrEnd();

            return sb.ToString();
            }

        /// <summary>
        /// Compares the base class state, the date and every counter. The version-2 counters are
        /// compared even when Version is 1, which is why Randomize zeroes them for version 1: a
        /// Write/Read round trip into a new object then compares equal.
        /// </summary>
        public bool Equals(BaseConfidenceIndexData other)
            {
            return base.Equals(other) && _reportDate.Equals(other._reportDate) && _countTests.Equals(other._countTests) && _countTestsSsl.Equals(other._countTestsSsl) && _countFailuresDns.Equals(other._countFailuresDns) && _countFailuresConnection.Equals(other._countFailuresConnection) && _countFailuresResponse.Equals(other._countFailuresResponse) && _countFailuresSsl.Equals(other._countFailuresSsl) && _countFailuresOther.Equals(other._countFailuresOther) && _countFailuresWait.Equals(other._countFailuresWait) && _countFailuresSystemLimit.Equals(other._countFailuresSystemLimit) && _countFailuresTimeout.Equals(other._countFailuresTimeout);
            }

        /// <summary>
        /// Version is drawn first, because the method reads it back below to decide whether the
        /// three version-2 counters get random values.
        /// </summary>
        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
            {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _reportDate = RandomizeUtility.RandomDateTime(parameters, RandomizeReportDate);
            _countTests = RandomizeUtility.RandomInt(parameters, RandomizeCountTests);
            _countTestsSsl = RandomizeUtility.RandomInt(parameters, RandomizeCountTestsSsl);
            _countFailuresDns = RandomizeUtility.RandomInt(parameters, RandomizeCountFailuresDns);
            _countFailuresConnection = RandomizeUtility.RandomInt(parameters, RandomizeCountFailuresConnection);
            _countFailuresResponse = RandomizeUtility.RandomInt(parameters, RandomizeCountFailuresResponse);
            _countFailuresSsl = RandomizeUtility.RandomInt(parameters, RandomizeCountFailuresSsl);
            _countFailuresOther = RandomizeUtility.RandomInt(parameters, RandomizeCountFailuresOther);
            // The three later counters are reset to 0 before the test, so a version-1 object
            // matches what a new object holds after reading a version-1 record.
            byte version = Version;
            _countFailuresWait = 0;
            _countFailuresSystemLimit = 0;
            _countFailuresTimeout = 0;
            if (version > 1)
                {
                _countFailuresWait = RandomizeUtility.RandomInt(parameters, RandomizeCountFailuresWait);
                _countFailuresSystemLimit = RandomizeUtility.RandomInt(parameters, RandomizeCountFailuresSystemLimit);
                _countFailuresTimeout = RandomizeUtility.RandomInt(parameters, RandomizeCountFailuresTimeout);
                }
            }

        /// <summary>
        /// Hook for derived classes to add key columns. The shown overrides call this first, so the
        /// date column leads.
        /// </summary>
        protected virtual string GetMonitorHeaderKeys(MonitorFormat format)
            {
            return HtmlUtility.Th("Report-Date (UTC)");
            }

        /// <summary>
        /// Cell counterpart of GetMonitorHeaderKeys. Overrides must add their cells in the same
        /// order as their header columns.
        /// </summary>
        protected virtual string GetMonitorContentKeys(MonitorFormat format)
            {
            return HtmlUtility.Td(_reportDate.GetString(DateTimeUtility.Format.Date));
            }

        /// <summary>
        /// Adds an entity row's counts into this object, with a null timeout count adding 0. The
        /// report date and keys are neither compared nor changed, so the caller decides which rows
        /// belong together.
        /// </summary>
        public void Aggregate(ReportSyntheticLocationDivisionStats stats)
            {
            Aggregate(stats.CountTests,
                   stats.CountTestsSsl,
                   stats.CountFailuresDns,
                   stats.CountFailuresConnection,
                   stats.CountFailuresResponse,
                   stats.CountFailuresSsl,
                   stats.CountFailuresOther,
                   stats.CountFailuresWait,
                   stats.CountFailuresSystemLimit,
                   stats.CountFailuresTimeout ?? 0);
            }

        /// <summary>
        /// Reads the other object's fields directly, so its three version-2 counters are added
        /// whatever its Version is.
        /// </summary>
        public void Aggregate(BaseConfidenceIndexData confidenceData)
            {
            Aggregate(confidenceData._countTests,
                   confidenceData._countTestsSsl,
                   confidenceData._countFailuresDns,
                   confidenceData._countFailuresConnection,
                   confidenceData._countFailuresResponse,
                   confidenceData._countFailuresSsl,
                   confidenceData._countFailuresOther,
                   confidenceData._countFailuresWait,
                   confidenceData._countFailuresSystemLimit,
                   confidenceData._countFailuresTimeout);
            }

        /// <summary>
        /// Adds each argument to the matching counter with no range or sign check. For example, 40
        /// tests plus a row with 25 gives 65. The parameter order differs from the monitor column
        /// order, so callers must follow this signature.
        /// </summary>
        public void Aggregate(int countTests,
                              int countTestsSsl,
                              int countFailuresDns,
                              int countFailuresConnection,
                              int countFailuresResponse,
                              int countFailuresSsl,
                              int countFailuresOther,
                              int countFailuresWait,
                              int countFailuresSystemLimit,
                              int countFailuresTimeout)
            {
            _countTests += countTests;
            _countTestsSsl += countTestsSsl;
            _countFailuresDns += countFailuresDns;
            _countFailuresConnection += countFailuresConnection;
            _countFailuresResponse += countFailuresResponse;
            _countFailuresSsl += countFailuresSsl;
            _countFailuresOther += countFailuresOther;
            _countFailuresWait += countFailuresWait;
            _countFailuresSystemLimit += countFailuresSystemLimit;
            _countFailuresTimeout += countFailuresTimeout;
            }
        }
    }
