/*
 * Runs one trace-route at a time. A single loop sends pings with a rising TTL, and each hop that
 * answers is finished on its own background threads. Run() stores the target and the
 * TraceRouteData under _lockInUse and starts DoWork(). DoWork() resets state in Prepare(), then
 * for each TTL waits for a semaphore slot, pings, adds a PingData hop and hands it to ProcessHop()
 * and, from the second hop on, to ResolveIPAddress(). Every hop ends in SignalHopIsFinished(),
 * which frees the slot, may set the final error code and, together with the interlocked counters,
 * signals when all hop and resolve threads have finished. The loop stops once SetIsDone() fires
 * _eventIsDone, and WaitForDoneTotal() lets a caller block until DoWork() returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;

using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;



namespace MivoRia.Hawk.Synthetic.Library
    {
    /// <summary>
    /// Trace-route job that resolves each trace-route node asynchronously-in-parallel.
    /// </summary>
    public class TraceRouteAsyncJob : Job
        {
        #region Private member variables
        /// <summary>
        /// Floor for every wait in DoWork(): a configured timeout of 3000 ms still waits 10000 ms
        /// for a slot or for the hop threads.
        /// </summary>
        private const int MinTimeoutMSec = 10000;
        /// <summary>
        /// Set at most once per run by SetIsDone(). It is the second entry of _waitHandles, so
        /// WaitAny returning 1 means the trace has ended.
        /// </summary>
        private AutoResetEvent _eventIsDone = new AutoResetEvent(initialState: false);
        /// <summary>
        /// Set when the last hop thread finishes after the trace is done; DoWork() waits on it
        /// before returning.
        /// </summary>
        private AutoResetEvent _eventIsDoneHop = new AutoResetEvent(initialState: false);
        /// <summary>
        /// Set when the last reverse-lookup thread finishes after the trace is done; DoWork() waits
        /// on it after the hop event.
        /// </summary>
        private AutoResetEvent _eventIsDoneResolve = new AutoResetEvent(initialState: false);
        /// <summary>
        /// Reset by Run() and set in DoWork()'s finally block, so WaitForDoneTotal() returns once
        /// the run has ended, whether it succeeded or failed.
        /// </summary>
        private AutoResetEvent _eventIsDoneTotal = new AutoResetEvent(initialState: false);
        /// <summary>
        /// Counts how often each hop address has been seen in the current run; Prepare() clears it.
        /// </summary>
        private Dictionary<IPAddress, int> _dictionaryAddresses = new Dictionary<IPAddress, int>(17);  // prime size for greatest effectiveness
        private bool _isDone;
        private bool _isInUse;
        private int _countHopFailures;  // (lock obj: 'this._lockInUse')
        private int _countHopsDone;     // (lock obj: 'this._lockInUse')
        /// <summary>
        /// Hops that have been added but have not yet passed through SignalHopIsFinished(). The
        /// loop increments it once per hop, and each hop decrements it once.
        /// </summary>
        private int _countInUse;        // (interlocked counter)
        /// <summary>
        /// ResolveIPAddress() threads still running; only hops with a HopIndex above 1 increment
        /// it.
        /// </summary>
        private int _countInUseResolve; // (interlocked counter)
        private IPAddress _destination;
        private Logger _log;
        private object _lockIsDone = new object();
        private object _lockInUse = new object();
        private object _lockStopWatch = new object();
        /// <summary>
        /// TTL starts at 1 and rises by one per loop pass, so each ping expires one router further
        /// along the path.
        /// </summary>
        private PingOptions _pingOptions = new PingOptions(1, PingUtility.DontFragment);
        private short _pingAttempts;
        private short _pingBufferSizeOverride;
        /// <summary>
        /// Limits the hops in flight to TraceRouteUtility.MaxHopsInParallel. The loop takes a slot
        /// through WaitAny, and SignalHopIsFinished() gives it back.
        /// </summary>
        private Semaphore _semaphore;
        private StopWatch _stopWatch = new StopWatch();
        private TraceRouteData _traceRouteData;
        /// <summary>
        /// The order matters: index 0 is the semaphore and index 1 is _eventIsDone, which is what
        /// DoWork() checks on WaitAny's result.
        /// </summary>
        private WaitHandle[] _waitHandles;
        #endregion


        #region Properties
        /// <summary>
        /// Whether the current trace-route has finished.
        /// </summary>
        public bool IsDone
            {
            get { lock(_lockIsDone) { return _isDone;  } }
            set { lock(_lockIsDone) { _isDone = value; } }
            }

        /// <summary>
        /// Whether a trace-route is currently running.
        /// </summary>
        public bool IsInUse
            {
            get { lock(_lockInUse) { return _isInUse;  } }
            set { lock(_lockInUse) { _isInUse = value; } }
            }

        /// <summary>
        /// The additional ping attempts per hop.
        /// </summary>
        public short PingAttempts
            {
            get { return _pingAttempts; }
            }

        /// <summary>
        /// The trace route data being populated.
        /// </summary>
        public TraceRouteData TraceRoute
            {
            // Read and written under _lockInUse, the same lock the hop threads hold while they
            // update the data.
            get { lock(_lockInUse) { return _traceRouteData;  } }
            set { lock(_lockInUse) { _traceRouteData = value; } }
            }
        #endregion


        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public TraceRouteAsyncJob()
            {
            RunFrequencySec = 24 * 60 * 60;  // once per day
            int maxHopsInParallel = TraceRouteUtility.MaxHopsInParallel;
            // Starts with every slot free, so up to MaxHopsInParallel pings can be sent before any
            // hop thread finishes.
            _semaphore        = new Semaphore(maxHopsInParallel, maxHopsInParallel);
            _waitHandles      = new WaitHandle[]{_semaphore, _eventIsDone};
            }
        #endregion


        #region Public methods
        /// <summary>
        /// Asynchronously executes a trace-route.
        /// </summary>
        /// <param name="data">Trace route data to populate and return.</param>
        /// <param name="pingAttempts">The number of ping attempts per hop.</param>
        /// <param name="pingBufferSizeOverride">The ping buffer size to use.</param>
        public void Run(TraceRouteData data, short pingAttempts, short pingBufferSizeOverride)
            {
            lock(_lockInUse)
                {
                _isInUse              = true;
                // Kept one below the request because the loop already sends one ping per hop. For
                // pingAttempts 3, ProcessHop() sends 2 more; for 1 it sends none.
                _pingAttempts         = (short) (pingAttempts - 1);
                _pingBufferSizeOverride = pingBufferSizeOverride;
                _traceRouteData       = data;
                _destination          = _traceRouteData.Address;
                }

            // Cleared before work starts so that WaitForDoneTotal() waits for this run and does
            // not return on a signal left over from the previous one.
            _eventIsDoneTotal.Reset();

            // If the job is already initialized, Resume() is called on it; otherwise DoWork() runs
            // on the caller's thread, and Run() returns only after the trace ends.
            if (IsInitialized) { Resume(); }
            else               { DoWork(); }
            }


        /// <summary>
        /// BE EXTREMELY CAREFUL WHEN MODIFYING BELOW 'DoWork()'.
        /// </summary>
        public override bool DoWork()
            {
            // Without a pending Run() there is no target, so the pass does nothing and reports
            // false.
            if (!IsInUse) { return false; }

            bool   timedOut = false;
            int    timeoutMSec;
            IPAddress address;
            PingData pingData, testData;
            PingReply pingReply;
            AvailablePingErrorCode errorCode;

            timeoutMSec = TraceRouteUtility.TimeoutMSec;

            try
                {
                // Must run before the loop. It resets the counters, TTL, events and duplicate
                // table, refills the semaphore and starts the stopwatch that the remaining budget
                // is measured against.
                Prepare();

                while (!IsDone)
                    {
                    if (0 < timeoutMSec)
                        {
                        // Blocks until a hop slot comes free (index 0) or the trace is done (index
                        // 1), waiting at least MinTimeoutMSec.
                        int eventID = WaitHandle.WaitAny(_waitHandles,
                            Math.Max(MinTimeoutMSec, timeoutMSec));

                        // A timeout means no slot came free in time. Both that and a spent budget
                        // end the loop with All_Attempts_Timed_Out.
                        if      (WaitHandle.WaitTimeout == eventID)
                            { timedOut = true; break; }
                        else if (1 == eventID)  // '_eventIsDone'
                            break;
                        }
                    else { timedOut = true; }

                    if (timedOut)
                        {
                        SetErrorCode(AvailableTraceRouteErrorCode.All_Attempts_Timed_Out);
                        break;
                        }

                    // One ping at the current TTL. The reply address is the router where the TTL
                    // ran out, or the destination itself.
                    testData = PingUtility.Ping(_destination, _log, 1, out pingReply, false, true, 0, null, _pingOptions.Ttl);

                    address   = (null != pingReply) ? pingReply.Address : null;
                    // When there is no reply, the failure status of the ping result becomes the
                    // error code.
                    errorCode = (null != pingReply) ? (AvailablePingErrorCode) pingReply.Status : testData.FailureStatus;

                    pingData             = new PingData(address);
                    // HopIndex takes the TTL just used, then the TTL is raised. The first pass
                    // records hop 1 and the next ping goes out with TTL 2.
                    pingData.HopIndex    = _pingOptions.Ttl++;
                    _traceRouteData.Add(pingData);

                    Interlocked.Increment(ref _countInUse);
                    // Records the address. Seeing the same address a second time sets
                    // Next_Hop_Identified_Multiple_Times, which also marks the trace done, so the
                    // loop stops at its next check.
                    HasTooManyDuplicateAddresses(address);

                    // Only a reply that has an address and expired in transit or reached the
                    // target gets worker threads; every other hop is finished on this thread.
                    if (null != address &&
                        (   AvailablePingErrorCode.Success    == errorCode
                        || AvailablePingErrorCode.TtlExpired == errorCode)
                       )
                        {
                        // The hop keeps the first round-trip time of the probe ping; ProcessHop()
                        // may add more.
                        if (0 < testData.ListRoundTripTimes.Count)
                            { pingData.AddRoundTripTime(testData.ListRoundTripTimes[0]); }

                        LaunchBackgroundThreads(pingData);

                        // Reaching the target ends the loop, but hop threads already launched keep
                        // running and are waited for below.
                        if (address.Equals(_destination))
                            { SetIsDone(); }
                        }
                    else
                        {
                        pingData.FailureStatus = errorCode;
                        // Finishing here keeps the books balanced: _countInUse was incremented
                        // above, and WaitAny took a semaphore slot for this hop.
                        SignalHopIsFinished(pingData);
                        }

                    // The remaining budget is the timeout less the elapsed time since
                    // 'Prepare()'; once it reaches zero or below, the next pass reports a
                    // timeout.
                    lock(_lockStopWatch)
                        { timeoutMSec = TraceRouteUtility.TimeoutMSec - (int) _stopWatch.SpanMSec; }
                    }

                // Waits for the hop threads, then the resolve threads. Each wait lasts at least
                // MinTimeoutMSec even when the budget is spent, and a wait that times out is not
                // reported as an error.
                _eventIsDoneHop.WaitOne(Math.Max(timeoutMSec, MinTimeoutMSec));
                _eventIsDoneResolve.WaitOne(Math.Max(timeoutMSec, MinTimeoutMSec));
                }
            finally
                {
                // This runs even if the loop throws, so a waiting caller is released and IsInUse
                // no longer reports the finished run.
                IsInUse = false;

                // Signal: done
                _eventIsDoneTotal.Set();
                }

            return true;
            }

        /// <summary>
        /// Blocks until 'DoWork()' has finished, or until twice the trace-route timeout has elapsed.
        /// BE EXTREMELY CAREFUL WHEN MODIFYING BELOW 'WaitForDoneTotal()'.
        /// </summary>
        public void WaitForDoneTotal()
            {
            // Returns after at most twice TimeoutMSec even if DoWork() never signals. The result
            // of the wait is discarded, so the caller cannot tell the two cases apart.
            _eventIsDoneTotal.WaitOne(TraceRouteUtility.TimeoutMSec * 2);
            }
        #endregion


        #region Private methods
        private void Prepare()
            {
            // The logger is taken from the job's Log only once, when none is cached yet.
            if (null == _log)
                { _log = Log as Logger; }

            lock(_lockInUse)
                {
                _countHopsDone     = 0;
                _countHopFailures  = 0;
                _countInUse        = 0;

                _isDone = false;
                }

            _pingOptions.Ttl = 1;

            _eventIsDone.Reset();
            _eventIsDoneHop.Reset();
            _eventIsDoneResolve.Reset();

            _dictionaryAddresses.Clear();

            // Refills the semaphore for a new run. A release that would push the count past its
            // maximum throws, and that exception is discarded.
            try
                { _semaphore.Release(TraceRouteUtility.MaxHopsInParallel); }
            catch (Exception)
                { }

            // Starts the clock used for the remaining budget in DoWork() and for the span recorded
            // by each hop.
            lock(_lockStopWatch)
                { _stopWatch.Start(); }
            }


        private bool HasTooManyDuplicateAddresses(IPAddress address)
            {
            // Null addresses (no reply) are never counted, so repeated timeouts never raise the
            // duplicate error.
            if (null == address) { return false; }

            bool error = false;

            int count;
            // Example: an address first seen at hop 3 is stored with count 1. When hop 4 returns
            // it again, TryGetValue finds 1 and the error is raised.
            error = _dictionaryAddresses.TryGetValue(address, out count) && 1 <= count;
            if (!error) {_dictionaryAddresses[address] = ++count;}
            else
                { SetErrorCode(AvailableTraceRouteErrorCode.Next_Hop_Identified_Multiple_Times); }

            return error;
            }


        private void LaunchBackgroundThreads(PingData pingData)
            {
            Thread thread;

            // The first hop is not reverse-resolved. Hops 2 and later get a ResolveIPAddress()
            // thread, which is counted before it starts so the finish checks cannot see zero too
            // early.
            if (1 < pingData.HopIndex.GetValueOrDefault())
                {
                Interlocked.Increment(ref _countInUseResolve);

                thread = new Thread(ResolveIPAddress);
                thread.IsBackground = true;
                thread.Start(pingData);
                }

            // Every launched hop gets a ProcessHop() thread, which ends in SignalHopIsFinished().
            thread = new Thread(ProcessHop);
            thread.IsBackground = true;
            thread.Start(pingData);
            }


        private void SignalHopIsFinished(PingData pingData)
            {
            IPAddress pingDataAddress = pingData.Address;

            int timingMSec;
            // Elapsed time since Prepare(). Each hop that finishes writes it as the trace's span,
            // so the last hop to finish leaves the final value.
            lock(_lockStopWatch)
                { timingMSec = BaseWaterfallMetric.GetTimingMSec(_stopWatch.Span); }

            lock(_lockInUse)
                {
                // Hops that finish after DoWork() has cleared IsInUse, or that have no data
                // attached, change nothing here.
                if (_isInUse && null != _traceRouteData)
                    {
                    ++_countHopsDone;

                    _traceRouteData.SpanMSec = timingMSec;

                    // The checks run in priority order and the first match sets the code.
                    // SetErrorCode() is called while _lockInUse is held, which works because C#
                    // locks can be re-entered by the same thread.
                    if (null != pingDataAddress && pingDataAddress.Equals(_destination))
                        { SetErrorCode(AvailableTraceRouteErrorCode.Success); }
                    else if (!IsDone)
                        {
                        // An unreachable reply ends the trace at once. Other failed hops only
                        // count toward MaxHopFailures, and that counter goes up only when the hop
                        // has an error.
                        if (AvailablePingErrorCode.DestinationHostUnreachable == (AvailablePingErrorCode) pingData.FailureStatus ||
                            AvailablePingErrorCode.DestinationNetworkUnreachable == (AvailablePingErrorCode)pingData.FailureStatus)
                            {
                            SetErrorCode(AvailableTraceRouteErrorCode.Host_Unreachable);
                            }
                        else if (pingData.HasError &&
                            TraceRouteUtility.MaxHopFailures <= Interlocked.Increment(ref _countHopFailures))
                            {
                            // Example: with MaxHopFailures at 3, this is reached when the third
                            // failed hop finishes.
                            SetErrorCode(AvailableTraceRouteErrorCode.Network_Unreachable);
                            }
                        else if (TraceRouteUtility.MaxHops <= _countHopsDone)
                            { SetErrorCode(AvailableTraceRouteErrorCode.Failed_To_Reach_Destination); }
                        else if (timingMSec > TraceRouteUtility.TimeoutMSec)
                            { SetErrorCode(AvailableTraceRouteErrorCode.All_Attempts_Timed_Out); }
                        }
                    }
                }

            // Gives back the slot this hop took in DoWork(); an exception from releasing past the
            // maximum is discarded.
            try
                { _semaphore.Release(); }
            catch (Exception)
                { }

            // Only the last hop to finish after the trace is done signals. It also sets the
            // resolve event if no resolve threads remain, because ResolveIPAddress() makes the
            // mirror check and either side may finish last.
            if (0 == Interlocked.Decrement(ref _countInUse) && IsDone)
                {
                _eventIsDoneHop.Set();

                if (0 == Interlocked.Add(ref _countInUseResolve, 0))
                    { _eventIsDoneResolve.Set(); }
                }
            }


        private void SetIsDone()
            {
            bool setIsDone = false;
            lock(_lockIsDone)
                {
                // Keeps _eventIsDone from being set twice, since several hop threads and the loop
                // may all report the end.
                if (!_isDone)
                    {
                    setIsDone = true;
                    _isDone = true;
                    }
                }

            if (setIsDone)
                { _eventIsDone.Set(); }
            }


        private void SetErrorCode(AvailableTraceRouteErrorCode errorCode)
            {
            lock(_lockInUse)
                {
                // A code is written only while the data reports no error, so an error already
                // recorded is not overwritten; the trace is marked done either way.
                if (null != _traceRouteData && !_traceRouteData.HasError)
                    { _traceRouteData.ErrorCode = errorCode; }
                }

            SetIsDone();
            }


        /// <summary>
        /// Thread-procedure
        /// </summary>
        private void ProcessHop(object data)
            {
            PingData pingData = data as PingData;
            if (null != pingData)
                {
                // Extra pings at the hop's own TTL add round-trip times to pingData; when
                // _pingAttempts is 0, the hop keeps only the probe's time.
                if (0 < _pingAttempts)
                    {
                    PingReply pingReply;
                    /***********************************************************
                     * NOTE: We are not paying attention to 'out pingReply'
                     * because we are only interested in the hop's roundtrip-times.
                     **********************************************************/
                    PingUtility.Ping(_destination, _log, _pingAttempts, out pingReply, false, true,
                        _pingBufferSizeOverride, pingData, pingData.HopIndex.GetValueOrDefault());
                    }

                // Hands the hop's slot and counter back and evaluates whether the trace has ended.
                SignalHopIsFinished(pingData);
                }
            }


        /// <summary>
        /// Thread-procedure
        /// </summary>
        private void ResolveIPAddress(object data)
            {
            PingData pingData = data as PingData;
            if (null != pingData)
                {
                IPAddress address = pingData.Address;
                string host;
                // A cached name avoids a DNS query, and a fresh non-empty result is added to the
                // cache for later hops and runs.
                ReverseIPAddressLookupCacheJob lookupJob = ReverseIPAddressLookupCacheJob.Instance;

                if (null != address)
                    {
                    if (null != lookupJob && lookupJob.TryGet(address, out host))
                        { pingData.HostName = host; }
                    else
                        {
                        host = PingUtility.DoReverseDnsLookup(address);

                        if (!String.IsNullOrEmpty(host))
                            {
                            pingData.HostName = host;

                            if (null != lookupJob)
                                { lookupJob.Add(address, host); }
                            }
                        }
                    }
                }

            // The counter is decremented even when the data is not a PingData, matching the
            // increment made before the thread started.
            if (0 == Interlocked.Decrement(ref _countInUseResolve) && IsDone)
                {
                _eventIsDoneResolve.Set();

                if (0 == Interlocked.Add(ref _countInUse, 0))
                    { _eventIsDoneHop.Set(); }
                }
            }
        #endregion
        }
    }
