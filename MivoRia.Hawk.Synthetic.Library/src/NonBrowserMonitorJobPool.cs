/*
 * Runs the job pool for one non-browser monitor set. Tests routed from a schedule-server response
 * are first staged in a local list, then handed to the base pool's queue in one batch. The set id
 * is formatted with the invariant culture into the cache file name, the monitor name and the
 * description. The type bit flags decide whether the pool counts as enabled, and the pool reports
 * its state as an HTML key/value table. Callers stage tests with EnqueueNewTest, and they only
 * reach the base queue once EnqueueNewTests is called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Synthetic.Library
{
    public class NonBrowserMonitorJobPool : BaseTestJobPool<NonBrowserMonitorJob>
    {
        private const byte CurrentFileVersion = 62;

        /// <summary>
        /// Each monitor set gets its own cache file: set 7 gives
        /// non_browser_monitor_job_pool_7_cache.dat.gz.
        /// </summary>
        private const string CacheFileNameFormat = "non_browser_monitor_job_pool_{0}_cache.dat.gz";

        private const string MonitorDescriptionFormat = "Displays the current Non-Browser-Monitor job-pool-{0} details.";

        private const string MonitorNameFormat = "non-browser-monitor-job-pool-{0}";

        private byte _monitorSetId;

        private long _monitorTypeBitFlags;

        private string _monitorName;

        private string _monitorDescription;

        /// <summary>
        /// Staging list for tests routed from one response, filled by EnqueueNewTest and flushed by
        /// EnqueueNewTests, so it is empty again after each flush.
        /// </summary>
        private readonly List<SyntheticNodeTest> _listNewTests =
            new List<SyntheticNodeTest>(64);

        public NonBrowserMonitorJobPool(byte monitorSetId, long monitorTypeBitFlags, int maxParallelJobs)
            : base(CurrentFileVersion, string.Format(CultureInfo.InvariantCulture, CacheFileNameFormat, monitorSetId), maxParallelJobs)
        {
            _monitorSetId = monitorSetId;
            _monitorTypeBitFlags = monitorTypeBitFlags;
            _monitorName = string.Format(CultureInfo.InvariantCulture, MonitorNameFormat, monitorSetId);
            _monitorDescription = string.Format(CultureInfo.InvariantCulture, MonitorDescriptionFormat, _monitorSetId);
        }

        public int CountNewTests
        {
            get
            {
                return _listNewTests.Count;
            }
        }

        public byte MonitorSetId
        {
            get
            {
                return _monitorSetId;
            }
        }
        public long MonitorTypeBitFlags
        {
            get
            {
                return _monitorTypeBitFlags;
            }
        }
        /// <summary>
        /// Enabled state is not stored: it is recomputed from the type bit flags against the
        /// current configuration job on every read, so it can change while the pool runs.
        /// </summary>
        public override bool IsEnabled
        {
            get
            {
                return SyntheticNodeConfigurationJob
                    .IsEnabledForMonitorTypeBitFlags(_monitorTypeBitFlags);
            }
        }

        public override string MonitorDescription
        {
            get
            {
                return _monitorDescription;
            }
        }

        public override string MonitorName
        {
            get
            {
                return _monitorName;
            }
        }

        /// <summary>
        /// Builds the page from the shared title helper and a key/value table, and a disabled pool
        /// gets " (PAUSED)" added to its name. Active-Jobs is a count across every non-browser job,
        /// not just this pool.
        /// </summary>
        public override string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            HtmlWriter writer = new HtmlWriter();

            MonitorFormat format = default(MonitorFormat);
            string monitorName = MonitorName;

            if (!IsEnabled)
            {
                monitorName += " (PAUSED)";
            }

            writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, monitorName));
            writer.Table().TableKeyValueHeader();

            writer.TableKeyValueRecord("Monitor-Set-ID", _monitorSetId);
            writer.TableKeyValueRecord("Monitor-Type-Bit-Flags", SyntheticNodeUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags));
            writer.TableKeyValueRecord("Active-Jobs (across all non-browser jobs)", NonBrowserMonitorJob.ActiveJobs);
            writer.TableKeyValueRecord("Count-Jobs", CountJobs);
            writer.TableKeyValueRecord("Count-Queue", CountQueue);

            writer.TableEnd().BodyEndHtmlEnd();

            return writer.ToString();
        }

        internal void EnqueueNewTest(SyntheticNodeTest test)
        {
            _listNewTests.Add(test);
        }

        /// <summary>
        /// Passes the whole staged batch to the base Enqueue with true and then empties the list;
        /// with nothing staged the base is not called at all.
        /// </summary>
        internal void EnqueueNewTests()
        {
            if (0 < _listNewTests.Count)
            {
                Enqueue(_listNewTests, true);
                _listNewTests.Clear();
            }
        }
    }
}
