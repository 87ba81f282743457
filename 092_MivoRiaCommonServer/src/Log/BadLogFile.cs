using System;
using System.Web;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;

namespace MivoRia.Common.Server.Log
{
    /// <summary>
    /// Bad http-listener log file
    /// </summary>
    public class BadLogFile : LogFile<Core.IO.BaseFileHeader, BadLogData>
    {
        /// <summary>
        /// URL segment
        /// </summary>
        public const string TimeIntervalKey = "bad-log";
        /// <summary>
        /// Directory name
        /// </summary>
        private const string FilePrefix = "bad";
        /// <summary>
        /// Description for TimeIntervalKey
        /// </summary>
        private const string TimeIntervalKeyDescription = "This counts the bad-log activity for all requests.";

        private long _logCounter;

        /// <summary>
        /// The number of log entries logged so far this run
        /// </summary>
        public long LogCounter
        {
            // Adding 0 with Interlocked gives an atomic 64-bit read, which a plain long read does
            // not guarantee on 32-bit platforms.
            get { return System.Threading.Interlocked.Add(ref _logCounter, 0 /* LogCounter */); }
        }

        private long _logFrequency = LogFrequencyLimits.Default;

        /// <summary>
        /// The frequency in which a log item is written to the log file.
        /// An value of 1 means every log item, a 100 means every 100th log item,
        /// a 1000 means every 1000th log item, etc.
        /// </summary>
        public long LogFrequency
        {
            get
            {
                lock (_lockBadLog)
                {
                    return _logFrequency;
                }
            }
            set
            {
                lock (_lockBadLog)
                {
                    // Values are clamped by LogFrequencyLimits, which allows 1 to Int64.MaxValue
                    // and defaults to 1, so the value can never be 0.
                    _logFrequency = LogFrequencyLimits.Validate(value);
                }
            }
        }

        /// <summary>
        /// Creates hourly bad-log files in the given directory
        /// </summary>
        /// <param name="directory"></param>
        public BadLogFile(String directory) : this(directory, FilePrefix, LogInterval.Hourly, false, null)
        {
        }

        /// <summary>
        /// Creates bad-log files in the given directory and interval
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="interval"></param>
        public BadLogFile(String directory, LogInterval interval) : this(directory, FilePrefix, interval, false, null)
        {
        }

        /// <summary>
        /// Creates bad-log files in the given directory and interval
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="interval"></param>
        /// <param name="isCompressed">Vote in | favor of compress file during read / write</param>
        /// <param name="header"></param>
        public BadLogFile(String directory, LogInterval interval, bool isCompressed, Core.IO.BaseFileHeader header)
            : this(directory, FilePrefix, interval, isCompressed, header)
        {
        }

        /// <summary>
        /// Metric value for the given additional identifier
        /// </summary>
        /// <param name="value">Additional identifier</param>
        /// <returns>Metric value (= additional identifier)</returns>
        public static string GetTimeIntervalKey(int value)
        {
            // For example, a value of 5 gives "bad-log-5".
            return TimeIntervalKey + String.Format("-{0}", value);
        }

        /// <summary>
        /// Metric value for the given additional string identifier
        /// </summary>
        /// <param name="value">Additional string identifier</param>
        /// <returns>Metric value (= additional identifier)</returns>
        public static string GetTimeIntervalKey(string value)
        {
            return TimeIntervalKey + "-" + value;
        }

        /// <summary>
        /// Description for metric value for the given additional identifier
        /// </summary>
        /// <param name="value">Additional identifier</param>
        /// <returns>Description for metric value (= additional identifier)</returns>
        public static string GetTimeIntervalKeyDescription(string value)
        {
            return "This counts the bad-log activity for '" + value + "' requests.";
        }

        private readonly Object _lockBadLog = new Object();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="directory">See <see cref="LogFile.Directory"/>.</param>
        /// <param name="filePrefix">See <see cref="MivoRia.Common.Core.IO.BaseFile.FilePrefix"/>.</param>
        /// <param name="interval">See <see cref="LogFile.Interval"/>.</param>
        /// <param name="isCompressed">See <see cref="MivoRia.Common.Core.IO.BaseFile.IsCompressed"/>.</param>
        /// <param name="header">See <see cref="MivoRia.Common.Core.IO.BaseFile{TBaseFileHeader}.Header"/>.</param>
        public BadLogFile(String directory, String filePrefix, LogInterval interval, bool isCompressed, Core.IO.BaseFileHeader header)
            : base(directory, filePrefix, interval, isCompressed, header)
        {
            // The static configured frequency is copied once at construction, so later
            // configuration changes do not reach this instance.
            _logFrequency = BadLogFileSingleton.BadLogFrequencyStatic;
        }

        /// <summary>
        /// Writes a bad-log record to disk based on the <see cref="LogFrequency"/>
        /// and doesn't guarantee write to disk if an exception occurs.
        /// It writes a metric to disk (using the time interval).
        /// </summary>
        /// <param name="utcNow">Current time</param>
        /// <param name="badLogData">Bad log data to write</param>
        /// <param name="timeIntervalKeyOverride">Optional. Change the default time interval key.</param>
        /// <param name="id">Optional. Main metric id (for example, server farm id).</param>
        /// <param name="descriptionOverride">Optional. Change the default description for the time interval key.</param>
        /// <param name="idNameOverride">Optional. Override the board id name.</param>
        /// <param name="addTimeinteval"></param>
        public void WriteData(DateTime utcNow, BadLogData badLogData,
            string timeIntervalKeyOverride = null, int id = 0,
            string descriptionOverride = null, string idNameOverride = null,
            bool addTimeinteval = true)
        {
            // The counter increases on every call, and only every n-th call is written; with a
            // frequency of 100, calls 100, 200 and so on are written. The metric below is still
            // added on every call.
            if (System.Threading.Interlocked.Increment(ref _logCounter) % _logFrequency == 0)
            {
                base.WriteData(badLogData);
            }
            if (addTimeinteval)
            {
                var timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
                // When no metric job instance exists, the metric is skipped without an error.
                if (timeIntervalMetricJob != null)
                {
                    string key = timeIntervalKeyOverride ?? TimeIntervalKey;
                    string description = descriptionOverride ?? TimeIntervalKeyDescription;
                    timeIntervalMetricJob.AddMetric(key, utcNow, id, 
                        true, 0, false, null, idNameOverride, description);
                }
            }
        }

        /// <summary>
        /// The arguments are taken as default 1, minimum 1 and maximum Int64.MaxValue, which
        /// matches the documented meaning of 1 as every item.
        /// </summary>
        internal static readonly ConfigParameterIntegerLimits LogFrequencyLimits = new ConfigParameterIntegerLimits(1, 1, Int64.MaxValue);

    } // class BadLogFile
} // namespace MivoRia.Common.Server.Log
