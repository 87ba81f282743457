/*
 * Resolves host names for trace-route hop records in the background: callers enqueue PingData,
 * DoWork drains the queue and fills each HostName from the shared cache or a reverse DNS lookup,
 * and WaitForIsDone blocks until the queue is empty or the configured timeout passes. The queue
 * and the done event share one lock, so the event is reset on every enqueue and set only when
 * Dequeue finds the queue empty. The settings are static, so all instances share them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// Per trace-route job helper that resolves the host names of the hops while the trace goes
    /// on: the tracer enqueues each hop's <see cref="PingData"/>, this job fills in its HostName
    /// (through the shared <see cref="ReverseIPAddressLookupCacheJob"/>), and the tracer waits
    /// for the queue to drain with <see cref="WaitForIsDone"/>.
    /// </summary>
    public class ReverseIPAddressLookupJob : Job
    {
        #region Parameters

        private const string ParameterIsActive = "ReverseIPAddressLookupIsActive";
        private const string ParameterIsActiveDescription = "Specifies whether the host names of trace-route hops are resolved while tracing.";
        private const string ParameterWaitForIsDoneMSec = "ReverseIPAddressLookupWaitForIsDoneMSec";
        private const string ParameterWaitForIsDoneMSecDescription = "Specifies the max-#-of milliseconds a trace-route waits for its pending host name lookups.";
        private static readonly ConfigParameterIntegerLimits ParameterWaitForIsDoneMSecLimits = new ConfigParameterIntegerLimits(10000, 0, 60000);

        private static bool _isActive = true;
        private static int _waitForIsDoneMSec = ParameterWaitForIsDoneMSecLimits.DefaultInt;

        #endregion

        #region Local Storage

        private readonly Queue<PingData> _queue = new Queue<PingData>();
        /// <summary>
        /// Starts signaled, so WaitForIsDone returns true at once when nothing was ever queued.
        /// </summary>
        private readonly ManualResetEvent _eventIsDone = new ManualResetEvent(true);
        private readonly object _lockQueue = new object();

        #endregion

        public static bool IsActive
        {
            get { return _isActive; }
        }

        public ReverseIPAddressLookupJob()
        {
            // Runs when resumed by a trace-route; the frequency only bounds an idle wait.
            RunFrequencySec = 60;
        }

        public static void AddParameters(ConfigParameterContainer parameters)
        {
            var param = new ConfigParameter(ParameterIsActive, ParameterIsActiveDescription, _isActive);
            // The handlers write the static fields, so a changed setting reaches every job on its
            // next read.
            param.OnSetValue += (sender, e) => _isActive = ((ConfigParameter)sender).ValueBool;
            parameters.Add(param);

            param = new ConfigParameter(ParameterWaitForIsDoneMSec, ParameterWaitForIsDoneMSecDescription, ParameterWaitForIsDoneMSecLimits);
            param.OnSetValue += (sender, e) => _waitForIsDoneMSec = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);
        }

        /// <summary>
        /// Queues a hop for its host name lookup and wakes the job.
        /// </summary>
        public void Enqueue(PingData pingData)
        {
            if (pingData == null || pingData.Address == null)
            {
                return;
            }

            lock (_lockQueue)
            {
                _queue.Enqueue(pingData);
                // Resetting inside the lock keeps it ordered with Dequeue's Set, so a waiter
                // cannot see the job as done while this hop sits in the queue.
                _eventIsDone.Reset();
            }

            // Without Resume the hop stays queued and the event stays reset until DoWork next
            // runs.
            if (IsInitialized)
            {
                Resume();
            }
        }

        /// <summary>
        /// Waits until every queued hop was looked up, at most ReverseIPAddressLookupWaitForIsDoneMSec.
        /// </summary>
        public bool WaitForIsDone()
        {
            // A zero setting only checks the event without blocking; false means hops were still
            // pending when the time ran out.
            return _eventIsDone.WaitOne(_waitForIsDoneMSec);
        }

        public override bool DoWork()
        {
            PingData pingData;
            // Dequeue sets the event only after the previous hop's Resolve has returned, so every
            // HostName is written before waiters are released.
            while (null != (pingData = Dequeue()))
            {
                // A failed lookup is logged and skipped, so the loop still reaches the empty queue
                // and sets the event.
                try
                {
                    Resolve(pingData, Log);
                }
                catch (Exception ex)
                {
                    Log?.Warn("ReverseIPAddressLookupJob.DoWork - address={0}, message=\"{1}\"", pingData.Address, ex.Message);
                }
            }

            return true;
        }

        private PingData Dequeue()
        {
            lock (_lockQueue)
            {
                if (0 < _queue.Count)
                {
                    return _queue.Dequeue();
                }

                _eventIsDone.Set();
                return null;
            }
        }

        private static void Resolve(PingData pingData, ILogger log)
        {
            IPAddress address = pingData.Address;
            ReverseIPAddressLookupCacheJob cacheJob = ReverseIPAddressLookupCacheJob.Instance;
            string host;

            // With no cache instance, every hop goes to DNS and nothing is stored.
            if (cacheJob != null && cacheJob.TryGet(address, out host))
            {
                pingData.HostName = host;
                return;
            }

            host = PingUtility.DoReverseDnsLookup(address, log);
            // A null or empty result leaves HostName unchanged and is not cached, so the same
            // address is looked up again next time.
            if (!string.IsNullOrEmpty(host))
            {
                pingData.HostName = host;
                cacheJob?.Add(address, host);
            }
        }
    }
}
