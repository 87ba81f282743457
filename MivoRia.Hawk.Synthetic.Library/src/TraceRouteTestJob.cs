/*
 * Runs synthetic network tests taken from a shared pool: Dequeue turns each test's flags into one
 * or more monitor types (FTP, SFTP, SSH, shell script or a trace-route variant), and Run sends the
 * current MonitorType to a private runner that stores its outcome in one of three data fields.
 * MonitorObject, PrepareNewTestResultsData, CalculateTotalTestTimeMSec and
 * TimeIntervalMetricPrefix later read back the field that matches the same MonitorType, so Run
 * must have filled it for that type first. Initialize needs the pool and schedule-request
 * singletons to exist unless in test mode. DoWork starts helper background jobs lazily, and Stop
 * shuts them down after the base job.
 */
using System;
using System.Threading;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Hawk.Common.BackEndDataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;

namespace MivoRia.Hawk.Synthetic.Library
{
    public class TraceRouteTestJob : BaseTestJob
    {
        #region members

        /// <summary>
        /// RunTraceRoute's loop tests "attemptsRemaining-- &gt; 0", so a value of 2 gives exactly
        /// two trace runs at most.
        /// </summary>
        private const short TraceRouteDefaultAttempts = 2;
        /// <summary>
        /// Random.Next excludes its upper bound, so a retry waits between 1000 and 24999 ms.
        /// </summary>
        private const short RetryDelayRandomizationMinMilliseconds = 1000;
        private const short RetryDelayRandomizationMaxMilliseconds = 25000;
        /// <summary>
        /// Set by RunFtp for both Ftp and Sftp, and read back by the members that switch on
        /// MonitorType.
        /// </summary>
        private FtpData _ftpData;
        /// <summary>
        /// Stays null until DoWork starts it; it is passed as it stands, possibly null, to
        /// TraceRouteUtility.Trace.
        /// </summary>
        private ReverseIPAddressLookupJob _reverseIPAddressLookupJob;
        /// <summary>
        /// Set by RunSsh for both Ssh and ShellScript monitor types.
        /// </summary>
        private SshData _sshData;
        private TraceRouteAsyncJob _traceRouteAsyncJob;
        /// <summary>
        /// Holds the result for every trace-route type, and is also the fallback object for
        /// FtpVerify and any unlisted type.
        /// </summary>
        private TraceRouteData _traceRouteData;
        private TraceRouteScheduleServerRequestJob _traceRouteScheduleServerRequestJob;
        private TraceRouteTestJobPool _traceRouteJobPool;

        #endregion

        #region constructors / Destructors

        public TraceRouteTestJob()
        {
            // nop
        }

        public static void ForceKillChildProcesses()
        {
        }

        #endregion

        #region public methods

        /// <summary>
        /// Because of the else-if, one call starts at most one helper: when both features are on,
        /// the async job starts on the first call and the reverse-lookup job on a later call.
        /// </summary>
        public override bool DoWork()
        {
            // This chunk of code sets up certain background jobs that will do some asynchronous work
            // in order to gather more information for the monitor.
            if (TraceRouteUtility.RunHopsInParallel && _traceRouteAsyncJob == null)
            {
                _traceRouteAsyncJob = new TraceRouteAsyncJob();
                // The helper gets this job's logger before Start, so it can log from its first
                // step.
                _traceRouteAsyncJob.Log = Log;
                _traceRouteAsyncJob.Start();
            }
            else if (ReverseIPAddressLookupJob.IsActive && _reverseIPAddressLookupJob == null)
            {
                _reverseIPAddressLookupJob = new ReverseIPAddressLookupJob();
                _reverseIPAddressLookupJob.Log = Log;
                _reverseIPAddressLookupJob.Start();
            }

            return base.DoWork();
        }

        /// <summary>
        /// The base job is stopped first, then each helper that DoWork created with the same
        /// timeout; helpers never started are still null and are skipped.
        /// </summary>
        public override void Stop(int timeoutMSec)
        {
            base.Stop(timeoutMSec);

            // Each helper job that was created is stopped here.
            if (_traceRouteAsyncJob != null)
            {
                _traceRouteAsyncJob.Stop(timeoutMSec);
            }

            if (_reverseIPAddressLookupJob != null)
            {
                _reverseIPAddressLookupJob.Stop(timeoutMSec);
            }

            ForceKillChildProcesses();
        }

        #endregion

        #region protected instance methods

        /// <summary>
        /// Verify-on-error applies only when the base allows it and the current type is FTP, SFTP,
        /// SSH or shell script; trace-route types never qualify.
        /// </summary>
        protected override bool IsReadyForVerifyOnError
        {
            get
            {
                return
                    base.IsReadyForVerifyOnError &&
                    (MonitorType ==
                     AvailableMonitorType.Ftp ||
                     MonitorType ==
                     AvailableMonitorType.Sftp ||
                     MonitorType ==
                     AvailableMonitorType.Ssh ||
                     MonitorType ==
                     AvailableMonitorType.ShellScript);
            }
        }

        protected override object MonitorObject
        {
            get
            {
                object monitorObject = _traceRouteData;

                if (MonitorType == AvailableMonitorType.Ftp || MonitorType == AvailableMonitorType.Sftp)
                {
                    monitorObject = _ftpData;
                }
                else if (MonitorType == AvailableMonitorType.Ssh || MonitorType == AvailableMonitorType.ShellScript)
                {
                    monitorObject = _sshData;
                }

                return monitorObject;
            }
        }

        protected override void Initialize()
        {
            bool isInTestMode = IsInTestMode;

            // Instance is whatever TraceRouteTestJobPool.Init set, so it is null if Init was never
            // called; test mode accepts that null.
            _traceRouteJobPool = TraceRouteTestJobPool.Instance;
            if (!isInTestMode && _traceRouteJobPool == null)
            {
                throw new InvalidOperationException(
                    "The 'TraceRouteJobPool' has not been instantiated.");
            }

            _traceRouteScheduleServerRequestJob = TraceRouteScheduleServerRequestJob.Instance;
            if (!isInTestMode && _traceRouteScheduleServerRequestJob == null)
            {
                throw new InvalidOperationException(
                    "The 'TraceRouteScheduleServerRequestJob' has not bee instantiated.");
            }

            base.Initialize();
        }

        /// <summary>
        /// A new test is pulled only when IsReadyForDequeue; otherwise the current _test is kept
        /// and logged again. The return value says whether a test is held.
        /// </summary>
        protected override bool Dequeue()
        {
            if (IsReadyForDequeue)
            {
                _test = _traceRouteJobPool.Dequeue();

                if (_test != null)
                {
                    // Any FTP, SFTP, SSH or shell-script flag suppresses the trace-route types for
                    // this test; for example, DoFtp with DoTraceRouteUdp queues only Ftp.
                    var nonTraceRouteTest = _test.DoFtp ||
                                            _test.DoSftp ||
                                            _test.DoSsh ||
                                            _test.DoShellScript;
                    if (_test.DoFtp)
                    {
                        AddNextMonitorType(AvailableMonitorType.Ftp);
                    }

                    if (_test.DoSftp)
                    {
                        AddNextMonitorType(AvailableMonitorType.Sftp);
                    }

                    if (_test.DoSsh)
                    {
                        AddNextMonitorType(AvailableMonitorType.Ssh);
                    }

                    if (_test.DoShellScript)
                    {
                        AddNextMonitorType(AvailableMonitorType.ShellScript);
                    }

                    if (_test.DoTraceRouteUdp && !nonTraceRouteTest)
                    {
                        AddNextMonitorType(AvailableMonitorType.TraceRouteUdp);
                    }

                    if (_test.DoTraceRouteTcp && !nonTraceRouteTest)
                    {
                        AddNextMonitorType(AvailableMonitorType.TraceRouteTcp);
                    }

                    // Add trace-route monitor in order to do verify on error
                    if ((_test.DoTraceRoute && !nonTraceRouteTest) || !HasNextMonitorTypes)
                    {
                        AddNextMonitorType(AvailableMonitorType.TraceRoute);
                    }
                }
            }

            if (_test != null)
            {
                _test.LogTestStart(Log);
            }

            return _test != null;
        }

        protected override bool Run()
        {
            // PrepareNewTestResultsData later stamps the results with this start time.
            TestStartTime = DateTime.UtcNow;

            Log?.Info("NODE TEST TIME-BEGIN: id=" + _test.TestKey + ", beginTime=" + TestStartTime.ToString("o"));

            var retVal = true;

            switch (MonitorType)
            {
                case AvailableMonitorType.Ftp:
                case AvailableMonitorType.Sftp:
                    retVal = RunFtp();
                    break;

                case AvailableMonitorType.Ssh:
                case AvailableMonitorType.ShellScript:
                    retVal = RunSsh();
                    break;

                // FtpVerify runs no probe and reports failure, and leaves all data fields as they
                // were.
                case AvailableMonitorType.FtpVerify:
                    retVal = false;
                    break;

                default: // TraceRoute, TraceRouteUdp
                    retVal = RunTraceRoute();
                    break;
            }

            return retVal;
        }

        protected override BaseScheduleServerRequestJob ScheduleServerRequestJobObject
        {
            get
            {
                return _traceRouteScheduleServerRequestJob;
            }
        }

        /// <summary>
        /// Wraps the data field that matches MonitorType in its results type; FtpVerify and any
        /// unlisted type get the trace-route wrapper.
        /// </summary>
        protected override PrimaryBaseSyntheticNodeTestResultsData PrepareNewTestResultsData()
        {
            PrimaryBaseSyntheticNodeTestResultsData results = null;

            switch (MonitorType)
            {
                case AvailableMonitorType.Ftp:
                case AvailableMonitorType.Sftp:
                    var ftpResults = new SyntheticNodeFtpTestResultsData(true);
                    ftpResults.Ftp = _ftpData;
                    results = ftpResults;
                    break;

                case AvailableMonitorType.Ssh:
                case AvailableMonitorType.ShellScript:
                    var sshResults = new SyntheticNodeSshTestResultsData(true);
                    sshResults.Ssh = _sshData;
                    results = sshResults;
                    break;

                case AvailableMonitorType.TraceRouteTcp:
                case AvailableMonitorType.TraceRouteUdp:
                case AvailableMonitorType.TraceRoute:
                case AvailableMonitorType.FtpVerify:
                default:
                    var traceRouteResults = new SyntheticNodeTraceRouteTestResultsData(true);
                    traceRouteResults.TraceRoute = _traceRouteData;
                    results = traceRouteResults;
                    break;
            }

            SyntheticNodeCheckUtility.SetTemporaryNodeTestTimeFromTestStartTime(results, TestStartTime);

            return results;
        }

        /// <summary>
        /// Reads SpanMSec from the same field that Run filled for this monitor type.
        /// </summary>
        protected override int CalculateTotalTestTimeMSec()
        {
            var totalTestTime = 0;

            switch (MonitorType)
            {
                case AvailableMonitorType.Ftp:
                case AvailableMonitorType.Sftp:
                    totalTestTime = _ftpData.SpanMSec;
                    break;

                case AvailableMonitorType.Ssh:
                case AvailableMonitorType.ShellScript:
                    totalTestTime = _sshData.SpanMSec;
                    break;

                case AvailableMonitorType.TraceRouteTcp:
                case AvailableMonitorType.TraceRouteUdp:
                case AvailableMonitorType.TraceRoute:
                default:
                    totalTestTime = _traceRouteData.SpanMSec;
                    break;
            }

            return totalTestTime;
        }

        protected override string TimeIntervalMetricPrefix
        {
            get
            {
                // "TraceRoute" is kept for the plain trace-route type and for any type not listed
                // below, such as FtpVerify.
                string sMetricPrefix = "TraceRoute";

                switch (MonitorType)
                {
                    case AvailableMonitorType.Ftp:
                        sMetricPrefix = "Ftp";
                        break;
                    case AvailableMonitorType.Sftp:
                        sMetricPrefix = "Sftp";
                        break;
                    case AvailableMonitorType.ShellScript:
                        sMetricPrefix = "ShellScript";
                        break;
                    case AvailableMonitorType.Ssh:
                        sMetricPrefix = "Ssh";
                        break;
                    case AvailableMonitorType.TraceRouteTcp:
                        sMetricPrefix = "TraceRouteTcp";
                        break;
                    case AvailableMonitorType.TraceRouteUdp:
                        sMetricPrefix = "TraceRouteUdp";
                        break;

                    default: // TraceRoute
                        break;
                }

                return sMetricPrefix;
            }
        }


        public override AvailableMonitorType MonitorTypeDefault
        {
            get { return AvailableMonitorType.TraceRoute; }
        }

        /// <summary>
        /// Results go back to the pool only when a test-mode run has finished; otherwise Close does
        /// nothing.
        /// </summary>
        internal override void Close()
        {
            if (IsTestModeRunDone)
            {
                _traceRouteJobPool.DoOnJobDone(_results);
            }
        }

        #endregion

        #region private instance methods

        /// <summary>
        /// Runs the trace that matches MonitorType up to twice, under host contention prevention,
        /// and retries after a random delay when the trace returns neither hops nor an error. It
        /// then attaches ASN or router-host data and returns true when no error was recorded.
        /// </summary>
        private bool RunTraceRoute()
        {
            var log = Log as Logger;
            var host = _test.Url;
            var attemptsRemaining = TraceRouteDefaultAttempts;

            // Default value, usually used for TraceRouteUdp testing active in production (Date: 2014-07-09)
            short pingAttempts = PingUtility.AttemptsLight;

            // If the test has defined its own Ping-Attempts count, use that instead of the default
            if (0 < _test.PingAttempts)
            {
                pingAttempts = _test.PingAttempts;
            }

            // Only the plain TraceRoute call uses the buffer size.
            var bufferSize = _test.PingBufferSize;

            // All test jobs that have PARIS disabled flag set, this might this be a special test
            // we do not want to have a large performance imapct on. EG: The PARIS identification
            // test.
            var disableParis = _test.IsInstantaneousTest || _test.DoDisableParisTraceRoute;

            var monitorType = MonitorType;

            // Sometimes, trace-route returns no hops, and no error. With some testing, it has been 
            // determined that the issue seems temporary, and a simple retry after a short delay
            // will return the desired result. This issue seems to be partially solved with the
            // introduction of CnC API Key for the trace-route command, but there's still certainly a number
            // of issues we are running into due to contention.

            while (attemptsRemaining-- > 0)
            {
                // Our sanity check acts as the fail-safe for no hops and no error condition
                bool isTraceRouteDataSane = TraceRouteUtility.WithHostContentionPrevention(host, monitorType, () =>
                {
                    try
                    {
                        // Any other monitor type leaves _traceRouteData as it was.
                        switch (monitorType)
                        {
                            case AvailableMonitorType.TraceRouteTcp:
                                _traceRouteData = TraceRouteUtility.TcpTrace(host, log, pingAttempts, disableParis);
                                break;
                            case AvailableMonitorType.TraceRouteUdp:
                                _traceRouteData = TraceRouteUtility.UdpTrace(host, log, pingAttempts, disableParis);
                                break;
                            case AvailableMonitorType.TraceRoute:
                                _traceRouteData = TraceRouteUtility.Trace(host, log, pingAttempts, bufferSize, _reverseIPAddressLookupJob, _traceRouteAsyncJob, disableParis);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        log?.Exception(ex);
                        // An exception becomes UnknownError data; because that error is not
                        // NoError, it passes the sanity check and is not retried.
                        _traceRouteData = new TraceRouteData();
                        _traceRouteData.ErrorCode = AvailableTraceRouteErrorCode.UnknownError;
                    }

                    if (_traceRouteData.CountHops > 0 || _traceRouteData.ErrorCode != AvailableTraceRouteErrorCode.NoError)
                    {
                        return true;
                    }

                    if (attemptsRemaining <= 0)
                    {
                        throw new InvalidOperationException("TraceRouteUtility execution failed because no hops and no error were " +
                                                            $"returned for {host} (monitor type: {monitorType}). 65535 Unknown Error.");
                    }

                    return false;
                });

                if (isTraceRouteDataSane)
                {
                    break;
                }

                // A new Random is created for each retry, and the delay spreads retries out over
                // about 1 to 25 seconds.
                var rnd = new Random();
                var retryDelay = rnd.Next(RetryDelayRandomizationMinMilliseconds, RetryDelayRandomizationMaxMilliseconds);

                // attemptsRemaining has already been decremented, so after the first failed run
                // the message says 1 more attempt.
                log?.Warn($"Retrying TraceRouteUtility execution in {retryDelay}ms because no hops and no error were " +
                          $"returned for {host} (monitor type:{monitorType}). Will attempt up to {attemptsRemaining} more times.");

                Thread.Sleep(retryDelay);
            }

            // With ASN lookup active, ASN values are assigned to the hops; otherwise router host
            // data is assigned directly.
            if (AsnLookupJob.IsActive)
            {
                AsnLookupJob.AssignAsnValues(_traceRouteData, true);
            }
            else
            {
                _traceRouteData.AssignRouterHostData();
            }

            return !_traceRouteData.HasError;
        }

        /// <summary>
        /// FTP and SFTP both go through FtpUtility.Ftp with the whole test. An exception is logged
        /// as a warning and stored as UnknownError, so the method returns false.
        /// </summary>
        private bool RunFtp()
        {
            var log = Log as Logger;

            try
            {
                _ftpData = FtpUtility.Ftp(_test, log);
            }
            catch (Exception ex)
            {
                log?.Warn(ex);
                _ftpData = new FtpData();
                _ftpData.ErrorCode = AvailableFtpErrorCode.UnknownError;
            }

            return !_ftpData.HasError;
        }

        /// <summary>
        /// Sends Ssh to SshUtility.Ssh and ShellScript to SshUtility.ShellScript. The default
        /// branch throws into the local catch, so any other type also ends as UnknownError data and
        /// a false result.
        /// </summary>
        private bool RunSsh()
        {
            var log = Log as Logger;
            var monitorType = MonitorType;

            try
            {
                switch (monitorType)
                {
                    case AvailableMonitorType.Ssh:
                        _sshData = SshUtility.Ssh(_test, log);
                        break;
                    case AvailableMonitorType.ShellScript:
                        _sshData = SshUtility.ShellScript(_test, log);
                        break;
                    default:
                        throw new InvalidOperationException(GetType().Name + ".RunSsh - Error : " +
                                                            "Unexpected Monitor Type : " + monitorType);
                }
            }
            catch (Exception ex)
            {
                log?.Exception(ex);
                _sshData = new SshData() { ErrorCode = AvailableSshErrorCode.UnknownError };
            }

            return !_sshData.HasError;
        }

        #endregion
    }
}
