/*
 * Queues Results items for a pool of TJob workers and stamps each accepted item with the seconds
 * elapsed on a stopwatch that starts when the pool is built. The derived jobs later use that stamp
 * to judge how old an add-on test is. Configuration values are static and named after TJob, so
 * each closed generic type has its own settings. The pool can also render a small HTML status
 * page, skips its cache file in test mode, and raises OnJobDone for listeners when asked.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace MivoRia.Hawk.Synthetic.Library
{
    public abstract class BaseResultsJobPool<TJob> : QueueJobPool<Results, TJob>, IMonitorQuery where TJob : Job, new()
    {

        public event EventHandler<ResultsEventArgs> OnJobDone;

        /*
         * Implement configurable adjustment parameters
         */
        public int MaxTestsToRequest
        {
            get
            {
                // This is the number of jobs minus the number of queued items, never below zero.
                // With 4 jobs and 1 queued item it returns 3; with 2 jobs and 5 queued items it
                // returns 0.
                return Math.Max(0, CountJobs - CountQueue);
            }
        }


        /*
         * Configurable adjustment parameters
         */
        private static readonly string TJobTypeName = typeof(TJob).Name;
        /// <summary>
        /// Removes every "Job" in the type name, so DnsTraceJob would give DnsTrace and a parameter
        /// named DnsTraceMaxAddOnTestAgeSec.
        /// </summary>
        private static readonly string CleanTJobTypeName = TJobTypeName.Replace("Job", string.Empty);

        private static readonly string ParameterMaxAddOnTestAgeSec = $"{CleanTJobTypeName}MaxAddOnTestAgeSec";
        private static readonly string ParameterMaxAddOnTestAgeSecDescription = $"Specifies the maximum age in seconds that an add-on test for the {TJobTypeName} worker job may remain in the pending processing queue before being considered expired, its execution skipped and the primary test results being queued up for return to Core without attached add-on test results. Set to 0 to disable add-on test expiration.";
        /// <summary>
        /// The upper value, 24 * 60 * 60, is 86400 seconds, one day.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxAddOnTestAgeSecLimits = new ConfigParameterIntegerLimits(30, 0, 24 * 60 * 60);

        /// <summary>
        /// Starts at the limits' default and is changed only through the setter callback that
        /// AddParameters registers.
        /// </summary>
        public static int MaxAddOnTestAgeSec { get; private set; } = ParameterMaxAddOnTestAgeSecLimits.DefaultInt;

        private static readonly string ParameterMaxAllowedJobs = $"{CleanTJobTypeName}MaxAllowedJobs";
        private static readonly string ParameterMaxAllowedJobsDescription = $"Specifies the absolute cap limit of total number of {TJobTypeName} worker jobs that will be created.";
        private static readonly ConfigParameterIntegerLimits ParameterMaxAllowedJobsLimits = new ConfigParameterIntegerLimits(10, 1, 100);

        public static int MaxAllowedJobs { get; private set; } = ParameterMaxAllowedJobsLimits.DefaultInt;

        private static readonly string ParameterMaxJobsPerCore = $"{CleanTJobTypeName}MaxJobsPerCore";
        private static readonly string ParameterMaxJobsPerCoreDescription = $"Specifies the number of background processing {TJobTypeName} parallel worker jobs that will be created per CPU core (as defined by dynamic config settings) and capped by the {ParameterMaxAllowedJobs} configuration setting.";
        private static readonly ConfigParameterIntegerLimits ParameterMaxJobsPerCoreLimits = new ConfigParameterIntegerLimits(2, 1, 10);
        public static int MaxJobsPerCore { get; private set; } = ParameterMaxJobsPerCoreLimits.DefaultInt;

        /// <summary>
        /// Each callback writes a static property, so a new value applies to every pool instance of
        /// the same TJob.
        /// </summary>
        protected static void AddParameters(ConfigParameterContainer parameters)
        {
            new IntConfigParameter(ParameterMaxAddOnTestAgeSec, ParameterMaxAddOnTestAgeSecDescription, ParameterMaxAddOnTestAgeSecLimits, ConfigParameter.InputTypes.ReadWriteReadOnly, v_ => MaxAddOnTestAgeSec = v_).AddTo(parameters);
            new IntConfigParameter(ParameterMaxAllowedJobs, ParameterMaxAllowedJobsDescription, ParameterMaxAllowedJobsLimits, ConfigParameter.InputTypes.ReadWriteReadOnly, v_ => MaxAllowedJobs = v_).AddTo(parameters);
            new IntConfigParameter(ParameterMaxJobsPerCore, ParameterMaxJobsPerCoreDescription, ParameterMaxJobsPerCoreLimits, ConfigParameter.InputTypes.ReadWriteReadOnly, v_ => MaxJobsPerCore = v_).AddTo(parameters);
        }

        /// <summary>
        /// This is the clock that Enqueue stamps into each item's PartitionId; it never resets
        /// while the pool lives.
        /// </summary>
        protected Stopwatch AddOnTestsEnqueueTimeBase { get; } = new Stopwatch();   // For calculation of add-on tests age in pooled tests

        protected BaseResultsJobPool(byte currentFileVersion, string cacheFileName, int maxParallelJobs) : base(currentFileVersion, cacheFileName, FileUtility.DirectoryCache, maxParallelJobs)
        {
            AddOnTestsEnqueueTimeBase.Start();
        }

        /// <summary>
        /// Truncates to whole seconds, so 12.9 s elapsed gives 12.
        /// </summary>
        public virtual int TimeBaseElapsedSeconds => (int)AddOnTestsEnqueueTimeBase.Elapsed.TotalSeconds;


        public abstract string MonitorDescription { get; }

        public abstract string MonitorName { get; }

        /// <summary>
        /// Ignores both arguments and always returns HTML with three rows: the maximum queue size,
        /// the job count and the queue count.
        /// </summary>
        public virtual string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            HtmlWriter writer = new HtmlWriter();
            MonitorFormat format = MonitorFormat.Html;
            writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName));
            writer.Table().TableKeyValueHeader();
            writer.TableKeyValueRecord("Max-Queue", MaxQueueSize);
            writer.TableKeyValueRecord("Count-Jobs", CountJobs);
            writer.TableKeyValueRecord("Count-Queue", CountQueue);
            writer.TableEnd().BodyEndHtmlEnd();
            return writer.ToString();
        }

        public override bool Enqueue(Results item, bool doResume)
        {
            bool result = false;
            // The capacity check and the stamp are done under _lockQueue, so other enqueues that
            // take the same lock cannot fill the last free slot between them.
            lock (_lockQueue)
            {
                if (_queueData.Count < MaxQueueSize)
                {
                    // The stamp is written to the item before base.Enqueue runs.
                    BaseResultsJob.SetAddOnTestSubmissionTimeOffset(item, TimeBaseElapsedSeconds);
                    result = base.Enqueue(item, doResume);
                }
            }
            // Every false result is logged, whether the queue was full or base.Enqueue refused the
            // item.
            if (!result)
            {
                Log?.Warn("{0}.Enqueue - Not enough capacity (id={1}, m={2})", GetType().Name, item.TestId, (byte)item.MonitorTypeValue);
            }
            return result;
        }

        // For the results job pool, nothing is read from or written to the cache file while in test mode.
        public override void ReadWrite(bool read)
        {
            if (!BaseJob.IsInTestMode)
                base.ReadWrite(read);
        }

        public void DoOnJobDone(Results results)
        {
            // Does nothing when there are no subscribers; otherwise the pool is the sender and the
            // results are wrapped in ResultsEventArgs.
            if (OnJobDone != null)
                OnJobDone(this, new ResultsEventArgs(results));
        }
    }
}
