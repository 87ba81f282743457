using System;
using System.Threading;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;

namespace MivoRia.Common.Server.Log
{
    /// <summary>
    /// The bad log file.
    /// </summary>
    public class BadLogFile : LogFile<BaseFileHeader, BadLogData>
    {
        /// <summary>
        /// The time interval key
        /// </summary>
        public const string TimeIntervalKey = "bad-log";

        /// <summary>
        /// The file prefix.
        /// </summary>
        private const string FilePrefix = @"bad";

        /// <summary>
        /// The key description.
        /// </summary>
        private const string TimeIntervalKeyDescription = @"This counts the bad-log activity for all requests.";

        /// <summary>
        /// The log counter
        /// </summary>
        private long _logCounter;

        /// <summary>
        /// Gets the log counter.
        /// </summary>
        public long LogCounter => Interlocked.Add(ref _logCounter, 0);

        /// <summary>
        /// Setting LogFrequency passes the value through these limits. A frequency of 1 writes
        /// every failure, and N writes one failure in N.
        /// </summary>
        internal static readonly ConfigParameterIntegerLimits LogFrequencyLimits = new ConfigParameterIntegerLimits(1, 1, long.MaxValue);

        /// <summary>
        /// The log frequency.
        /// </summary>
        private long _logFrequency = LogFrequencyLimits.Default;

        /// <summary>
        /// This lock guards _logFrequency. Reads and writes of a long are not guaranteed to be
        /// atomic on 32-bit platforms.
        /// </summary>
        private object _lockBadLog = new object();

        /// <summary>
        /// Gets or sets the log frequency.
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
                    _logFrequency = LogFrequencyLimits.Validate(value);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BadLogFile" /> class.
        /// </summary>
        /// <param name="directory">
        /// The directory.
        /// </param>
        public BadLogFile(string directory)
            : this(directory, FilePrefix, LogInterval.Hour, false, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BadLogFile" /> class.
        /// </summary>
        /// <param name="directory">
        /// The directory.
        /// </param>
        /// <param name="interval">
        /// The interval.
        /// </param>
        public BadLogFile(string directory, LogInterval interval)
            : this(directory, FilePrefix, interval, false, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BadLogFile" /> class.
        /// </summary>
        /// <param name="directory">
        /// The directory.
        /// </param>
        /// <param name="interval">
        /// The interval.
        /// </param>
        /// <param name="isCompressed">
        /// is set to true when the log file is compressed and should read as such
        /// </param>
        /// <param name="header">
        /// The header.
        /// </param>
        public BadLogFile(string directory, LogInterval interval, bool isCompressed, BaseFileHeader header)
            : this(directory, FilePrefix, interval, isCompressed, header)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BadLogFile" /> class.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <param name="filePrefix">
        /// The file Prefix.
        /// </param>
        /// <param name="interval">
        /// The interval.
        /// </param>
        /// <param name="isCompressed">
        /// is set to true when the log file is compressed and should read as such
        /// </param>
        /// <param name="header">
        /// The file header to use instead of the binary version of this object, when binary version is the default constructor is called
        /// </param>
        public BadLogFile(string directory, string filePrefix, LogInterval interval, bool isCompressed, BaseFileHeader header)
            : base(directory, filePrefix, interval, isCompressed, header)
        {
            // Every instance starts with the frequency held in BadLogFileSingleton, which
            // overrides the field initializer's default. This value is not passed through
            // LogFrequencyLimits.
            _logFrequency = BadLogFileSingleton.BadLogFrequencyStatic;
        }

        #region Public Methods

        /// <summary>
        /// Gets the time interval key.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static string GetTimeIntervalKey(int value)
        {
            // For a value of 5, this returns "bad-log-5".
            return TimeIntervalKey + $"-{value}";
        }

        /// <summary>
        /// Gets the time interval key.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static string GetTimeIntervalKey(string value)
        {
            return TimeIntervalKey + "-" + value;
        }

        /// <summary>
        /// Gets the time interval key description.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static string GetTimeIntervalKeyDescription(string value)
        {
            // This replaces every "all" in the description. For "api", the result is "This counts
            // the bad-log activity for 'api' requests."
            return TimeIntervalKeyDescription.Replace(@"all", "'" + value + "'");
        }

        /// <summary>
        /// Write Data
        /// </summary>
        /// <param name="utcNow">The UTC now.</param>
        /// <param name="badLogData">The bad log data.</param>
        /// <param name="timeIntervalKeyOverride">The time interval key override.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="descriptionOverride">The description override.</param>
        /// <param name="idNameOverride">The identifier name override.</param>
        /// <param name="addTimeinteval">if set to <c>true</c> [add timeinteval].</param>
        public void WriteData(DateTime utcNow, BadLogData badLogData, string timeIntervalKeyOverride = null, int id = 0, string descriptionOverride = null, string idNameOverride = null, bool addTimeinteval = true)
        {
            // The counter goes up on every call, and only multiples of the frequency are written.
            // With a frequency of 10, the 10th, 20th and 30th calls are written. The first call is
            // written only when the frequency is 1.
            if (Interlocked.Increment(ref _logCounter) % _logFrequency == 0)
            {
                base.WriteData(badLogData);
            }
            // The metric is counted for every failure, whether or not it was sampled into the
            // file. It is skipped when no TimeIntervalMetricJob instance exists.
            if (addTimeinteval)
            {
                TimeIntervalMetricJob.Instance?.AddMetric(timeIntervalKeyOverride ?? TimeIntervalKey, utcNow, id, true, 0, false, null, idNameOverride, descriptionOverride ?? TimeIntervalKeyDescription);
            }
        }

        #endregion Public Methods
    }
}
