/*
 * Runs the base global-variable cache job and then, when the snapshot policy enables it, copies
 * the most recently downloaded file into the policy's Location under a UTC-timestamped name. After
 * the copy it deletes the oldest snapshots until their combined size fits the policy's megabyte
 * limit. Init creates one process-wide instance under a lock and registers it with
 * MonitorQuerySingleton; Instance is null until then. DoWork drives the sequence: base work,
 * policy check, then TryWriteSnapshot. TryWriteSnapshot logs and swallows the listed file-system
 * exceptions, so a caught disk failure never changes DoWork's result. Retention runs only after a
 * successful copy, so the new file counts toward the size total.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    /// <summary>
    /// Extends DivisionGlobalVariableDataCacheJob with optional raw snapshot file writes
    /// to a configured location, with size-based retention of older snapshots.
    /// </summary>
    public class DivisionGlobalVariableDataCacheWithExtraLoggingJob : DivisionGlobalVariableDataCacheJob
    {
        #region Members

        /// <summary>
        /// 1024 * 1024; GetMaxRetentionBytes multiplies the policy's megabyte limit by this, so 5
        /// MB gives 5,242,880 bytes.
        /// </summary>
        private const uint BytesPerMegaByte = 1048576;
        private const string SnapshotFileNameFormat = "GlobalVariablesSnapshot{0}.json.gz";
        /// <summary>
        /// Matches every name SnapshotFileNameFormat produces; files in Location whose names do not
        /// fit this pattern are never counted or deleted by retention.
        /// </summary>
        private const string SnapshotFileSearchPattern = "GlobalVariablesSnapshot*.json.gz";
        /// <summary>
        /// Fixed width of 8 date digits, 'T', 6 time digits, 3 millisecond digits and 'Z', so names
        /// sort by time as plain strings. Two snapshots taken in the same millisecond get the same
        /// name.
        /// </summary>
        private const string SnapshotTimestampFormat = "yyyyMMdd'T'HHmmssfff'Z'";
        /// <summary>
        /// Guards creation of _instance in Init so two concurrent callers cannot both construct and
        /// register an instance.
        /// </summary>
        private static readonly object _lockObject = new();
        private static DivisionGlobalVariableDataCacheWithExtraLoggingJob _instance;

        protected IFileSystem FileSystem { get; }
        protected IGlobalVariablesSnapshotPolicy GlobalVariablesSnapshotPolicy { get; }
        #endregion Members

        #region Init & Singleton Support

        /// <summary>
        /// Protected so a subclass can supply its own policy and IFileSystem, while Init always
        /// passes the real FileSystem. Both are rejected when null because every snapshot step
        /// dereferences them.
        /// </summary>
        protected DivisionGlobalVariableDataCacheWithExtraLoggingJob(
            AvailableApplicationType appType,
            IGlobalVariablesSnapshotPolicy globalVariablesSnapshotPolicy,
            IFileSystem fileSystem) : base(appType)
        {
            ArgumentNullException.ThrowIfNull(globalVariablesSnapshotPolicy, nameof(globalVariablesSnapshotPolicy));
            ArgumentNullException.ThrowIfNull(fileSystem, nameof(fileSystem));
            GlobalVariablesSnapshotPolicy = globalVariablesSnapshotPolicy;
            FileSystem = fileSystem;
        }

        /// <summary>
        /// Builds the single instance, registers it with the monitor and returns it. Any later call
        /// throws SingletonAlreadyInitializedException instead of replacing the instance.
        /// </summary>
        public static DivisionGlobalVariableDataCacheWithExtraLoggingJob Init(
            AvailableApplicationType appType,
            IGlobalVariablesSnapshotPolicy globalVariablesSnapshotPolicy)
        {
            lock (_lockObject)
            {
                if (_instance != null)
                {
                    throw new Common.Core.Utility.SingletonAlreadyInitializedException(nameof(DivisionGlobalVariableDataCacheJob));
                }
                _instance = new DivisionGlobalVariableDataCacheWithExtraLoggingJob(
                    appType,
                    globalVariablesSnapshotPolicy,
                    new FileSystem());
                MonitorQuerySingleton.Instance.Add(_instance);
            }
            return _instance;
        }

        #endregion Init & Singleton Support

        #region Overrides

        /// <summary>
        /// Returns false only when the base work fails, and in that case writes no snapshot. A
        /// disabled policy, or a snapshot failure that TryWriteSnapshot catches and logs, still
        /// returns true.
        /// </summary>
        public override bool DoWork()
        {
            var workSucceeded = DoBaseWork();
            if (!workSucceeded)
            {
                Log?.From().Info("global variables snapshot skipped: base work failed");
                return false;
            }
            if (!GlobalVariablesSnapshotPolicy.EnableSnapshotLogging)
            {
                Log?.From().Info("global variables snapshot skipped: policy disabled");
                return true;
            }
            TryWriteSnapshot();
            return workSucceeded;
        }

        #endregion Overrides

        #region Instance (public)

        public static DivisionGlobalVariableDataCacheWithExtraLoggingJob Instance => _instance;

        #endregion Instance (public)

        #region Pseudo-override virtuals (testable seams)

        /// <summary>
        /// Overridable hook around base.DoWork, so a subclass can supply the base result without
        /// running the real cache work.
        /// </summary>
        protected virtual bool DoBaseWork()
        {
            return base.DoWork();
        }

        /// <summary>
        /// Produces Location combined with GlobalVariablesSnapshot&lt;timestamp&gt;.json.gz.
        /// Invariant culture keeps the digits and calendar of the name independent of the machine's
        /// locale.
        /// </summary>
        protected virtual string BuildSnapshotFilePath(DateTime snapshotTimestampUtc)
        {
            var snapshotFileName = string.Format(
                CultureInfo.InvariantCulture,
                SnapshotFileNameFormat,
                snapshotTimestampUtc.ToString(SnapshotTimestampFormat, CultureInfo.InvariantCulture));
            return FileSystem.Path.Combine(GlobalVariablesSnapshotPolicy.Location, snapshotFileName);
        }

        /// <summary>
        /// Deletes oldest snapshot files while total size exceeds maxRetentionBytes.
        /// Uses lexicographic order on the filename, which matches chronological order
        /// because the fixed-width timestamp in the name (e.g. 20260410T143015000Z) sorts correctly as a string.
        /// Returns the total size of remaining .gz files.
        /// </summary>
        protected virtual long EnforceSnapshotRetention(string location, long maxRetentionBytes)
        {
            // A missing directory means there is nothing to retain, so the method reports 0 and
            // does not create the directory.
            var directory = FileSystem.DirectoryInfo.FromDirectoryName(location);
            if (!directory.Exists) return 0;

            // Sorted oldest first; OrdinalIgnoreCase compares the timestamp digits by code point,
            // which preserves their chronological order.
            var snapshotFiles = directory
                .GetFiles(SnapshotFileSearchPattern)
                .OrderBy(file => file.Name, StringComparer.OrdinalIgnoreCase)
                .ToArray();

            var totalBytes = snapshotFiles.Sum(file => file.Length);

            // Deletes from the oldest end until the total fits. With a 10 MB limit and three 4 MB
            // files (12 MB), only the first is deleted, leaving 8 MB. A limit of 0 keeps deleting
            // until the total reaches 0, which can include the snapshot just written.
            foreach (var snapshotFile in snapshotFiles)
            {
                if (totalBytes <= maxRetentionBytes) break;
                var deletedFileBytes = snapshotFile.Length;
                snapshotFile.Delete();
                totalBytes -= deletedFileBytes;
            }

            return totalBytes;
        }

        #endregion Pseudo-override virtuals (testable seams)

        #region Snapshot (private)

        /// <summary>
        /// Performs the snapshot write and retention cleanup, catching and logging all file I/O
        /// failures. A transient disk error must never cause the agent to restart the job loop,
        /// as restarts do not fix the underlying disk problem and create restart-storm risk.
        /// </summary>
        private void TryWriteSnapshot()
        {
            // An empty or whitespace Location gives no target folder, so nothing is copied and
            // retention does not run.
            if (string.IsNullOrWhiteSpace(GlobalVariablesSnapshotPolicy.Location))
            {
                Log?.From().Warn("global variables snapshot skipped: location is empty");
                return;
            }

            // The source is the base job's most recent downloaded file for MaxChangeDatePrevUtc.
            // If it is absent, the run is skipped with a warning instead of an exception.
            var sourceFile = GetMostRecentDownloadedFileName(MaxChangeDatePrevUtc);
            if (!FileSystem.File.Exists(sourceFile))
            {
                Log?.From().Warn($"global variables snapshot skipped: source file missing path={sourceFile}");
                return;
            }

            // The timestamp is taken once, before the copy, and fixes the snapshot's name.
            var destinationFile = BuildSnapshotFilePath(DateTime.UtcNow);

            try
            {
                // CreateDirectory does nothing when the folder exists. Copy does not overwrite, so
                // a name collision raises IOException and is logged below.
                FileSystem.Directory.CreateDirectory(GlobalVariablesSnapshotPolicy.Location);
                FileSystem.File.Copy(sourceFile, destinationFile);
                var fileSizeBytes = FileSystem.FileInfo.FromFileName(destinationFile).Length;
                Log?.From().Info($"global variables snapshot file written: path={destinationFile}, bytes={fileSizeBytes}");
            }
            catch (DirectoryNotFoundException ex)
            {
                // The three IOException subclasses must come before the IOException catch, since
                // C# rejects a catch already covered by an earlier one. Every handler logs both
                // paths and returns, so retention is skipped after a failed copy.
                Log?.From().Warn(ex, $"global variables snapshot write failure: source={sourceFile}, destination={destinationFile}");
                return;
            }
            catch (FileNotFoundException ex)
            {
                Log?.From().Warn(ex, $"global variables snapshot write failure: source={sourceFile}, destination={destinationFile}");
                return;
            }
            catch (PathTooLongException ex)
            {
                Log?.From().Warn(ex, $"global variables snapshot write failure: source={sourceFile}, destination={destinationFile}");
                return;
            }
            catch (IOException ex)
            {
                Log?.From().Warn(ex, $"global variables snapshot write failure: source={sourceFile}, destination={destinationFile}");
                return;
            }
            catch (NotSupportedException ex)
            {
                Log?.From().Warn(ex, $"global variables snapshot write failure: source={sourceFile}, destination={destinationFile}");
                return;
            }
            catch (UnauthorizedAccessException ex)
            {
                Log?.From().Warn(ex, $"global variables snapshot write failure: source={sourceFile}, destination={destinationFile}");
                return;
            }

            try
            {
                // Cleanup failures are caught separately, so a problem deleting old files is
                // logged without affecting the snapshot already written.
                var retainedTotalBytes = EnforceSnapshotRetention(GlobalVariablesSnapshotPolicy.Location, GetMaxRetentionBytes());
                Log?.From().Info($"global variables snapshot retained_total_bytes={retainedTotalBytes}");
            }
            catch (DirectoryNotFoundException ex)
            {
                Log?.From().Warn(ex, $"global variables snapshot cleanup failure: location={GlobalVariablesSnapshotPolicy.Location}");
            }
            catch (FileNotFoundException ex)
            {
                Log?.From().Warn(ex, $"global variables snapshot cleanup failure: location={GlobalVariablesSnapshotPolicy.Location}");
            }
            catch (PathTooLongException ex)
            {
                Log?.From().Warn(ex, $"global variables snapshot cleanup failure: location={GlobalVariablesSnapshotPolicy.Location}");
            }
            catch (IOException ex)
            {
                Log?.From().Warn(ex, $"global variables snapshot cleanup failure: location={GlobalVariablesSnapshotPolicy.Location}");
            }
            catch (NotSupportedException ex)
            {
                Log?.From().Warn(ex, $"global variables snapshot cleanup failure: location={GlobalVariablesSnapshotPolicy.Location}");
            }
            catch (UnauthorizedAccessException ex)
            {
                Log?.From().Warn(ex, $"global variables snapshot cleanup failure: location={GlobalVariablesSnapshotPolicy.Location}");
            }
        }

        private long GetMaxRetentionBytes()
        {
            // Negative limits are clamped to 0. Limits at or above long.MaxValue / 1048576
            // (8,796,093,022,207 MB) return long.MaxValue instead of overflowing; smaller limits
            // are multiplied directly, so 100 MB gives 104,857,600 bytes.
            var retentionMegaBytes = Math.Max(0, GlobalVariablesSnapshotPolicy.MaxRetentionMegaBytes);
            return retentionMegaBytes >= (long.MaxValue / BytesPerMegaByte)
                ? long.MaxValue
                : retentionMegaBytes * BytesPerMegaByte;
        }

        #endregion Snapshot (private)
    }
}
