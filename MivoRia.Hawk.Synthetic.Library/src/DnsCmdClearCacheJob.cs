/*
 * Runs the Windows dnscmd tool on a schedule to clear the local DNS server cache and to delete the
 * AAAA records it lists, saving each run as a stats entry. Init builds the single instance and
 * registers it for monitor queries only when dnscmd.exe exists. Static OnSetValue handlers copy
 * configuration into static fields that DoWork reads on each pass. DoWork runs DoClearCache and
 * then DoIPv6Deletions, which share one stats object and each check their own last-run time and
 * interval. The two Signal methods set auto-reset events and resume the job, and Initialize
 * restores last-run times from the newest saved entry.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Monitor;
using MivoRia.Common.Shared.SafeRegex;

using Regex = MivoRia.Common.Shared.SafeRegex.Regex;

#endregion

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// <para>
    /// This is a job that handles periodically cleaning up
    /// the OS's DNS caches.  Normally we use 'ipconfig /flushdns'
    /// command to do this; however, this command's full support
    /// is exposed as a part of the Windows Server environment.
    /// </para>
    /// <para>
    /// Therefore, we must use the command 'dnscmd.exe /clearcache'.
    /// </para>
    /// <para>
    /// We also try to 'fix' embedded IPV6 caching DNS entries in 
    /// the 'System' node.  Here we read the 'zoneprint' node, 
    /// and look for any 'AAAA' DNS names, and issue deletion 
    /// commands for those entries.
    /// </para>
    /// <para>
    /// The default system path for 'dnscmd.exe' will be:
    /// - C:\Windows\System32\dnscmd.exe
    /// 
    /// To obtain information about 'dnscmd.exe', see:
    /// - http://technet.microsoft.com/en-us/library/cc778524(WS.10).aspx
    /// </para>
    /// </summary>
    public class DnsCmdClearCacheJob : ListJob<DnsCmdClearCacheJobStats>, IMonitorQuery
    {
        // Constants
        #region Parameter Constants

        private const string ParameterDnsCmdExePath = "DnsCmdClearCacheExePath";
        private const string ParameterDnsCmdExePathDescription = "Specifies the path in which the 'dnscmd' executable resides.";

        private const string ParameterIsEnabledClearCache = "DnsCmdEnabledClearCache";
        private const string ParameterIsEnabledClearCacheDescription = "Indicates whether or not to allow full DNS cache clearing via the 'dnscmd' command.";
        /// <summary>
        /// Full clearing is off unless configured. With both this and IPv6 deletions off, DoWork
        /// does nothing and returns false.
        /// </summary>
        private const bool ParameterIsEnabledClearCacheDefault = false;

        private const string ParameterIsEnabledIPv6Deletions = "DnsCmdEnabledIPv6Deletions";
        private const string ParameterIsEnabledIPv6DeletionsDescription = "Indicates whether or not to allow IPv6 record deletions via the 'dnscmd' command.";
        /// <summary>
        /// IPv6 deletions are on unless configured off, but DoIPv6Deletions still skips them on
        /// hosts where MonitorNetworkData reports IPv6 enabled.
        /// </summary>
        private const bool ParameterIsEnabledIPv6DeletionsDefault = true;

        private const string ParameterMinFailuresToForceClearCache = "DnsCmdClearCacheMinFailuresToForceClearCache";
        private const string ParameterMinFailuresToForceClearCacheDescription = "Specifies the min #-of-times we have failures to LogServers and/or ScheduleServers before forcing the 'dnscmd /clearcache' command will occur.  This will help fix DNS caching problems to the LogServers and/or ScheduleServers.";
        /// <summary>
        /// The job's starting value comes from DefaultInt. SignalClearCache compares its running
        /// failure count against the configured value.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMinFailuresToForceClearCacheLimits = new ConfigParameterIntegerLimits(5, 1, 50);

        private const string ParameterRunFreqSec = "DnsCmdClearCacheRunFreqSec";
        private const string ParameterRunFreqSecDescription = "Specifies the frequency (in seconds) in which to run the 'dnscmd /clearcache' command.";
        /// <summary>
        /// Interval between unsignaled clear-cache runs, compared in DoClearCache against the
        /// seconds since LastRunTimeClearCacheUtc.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits = new ConfigParameterIntegerLimits(86400, 300, 604800);

        private const string ParameterRunFreqSecIPv6Deletions = "DnsCmdIPv6DeletionsRunFreqSec";
        private const string ParameterRunFreqSecIPv6DeletionsDescription = "Specifies the frequency (in seconds) in which to run the IPv6 'dnscmd' deletion commands.";
        /// <summary>
        /// Interval used both by DoIPv6Deletions and by SignalIPv6Deletions when deciding whether
        /// to set its event.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecIPv6DeletionsLimits = new ConfigParameterIntegerLimits(3600, 300, 604800);

        private const string ParameterSignaledFreqSec = "DnsCmdClearCacheSignaledFreqSec";
        private const string ParameterSignaledFreqSecDescription = "Specifies the frequency (in seconds) in which to run the 'dnscmd /clearcache' command.";
        /// <summary>
        /// Used in DoClearCache in place of the regular interval when the wait shows that
        /// SignalClearCache set the force event.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterSignaledFreqSecLimits = new ConfigParameterIntegerLimits(3600, 300, 604800);

        private const string ParameterSignaledFreqSecEnabled = "DnsCmdClearCacheSignaledFreqSecEnabled";
        private const string ParameterSignaledFreqSecEnabledDescription = "Indicates whether or not to allow signaling the DNS cache clearing.";
        /// <summary>
        /// When false, SignalClearCache returns at once, so failures are neither counted nor able
        /// to force a clear.
        /// </summary>
        private const bool ParameterSignaledFreqSecEnabledDefault = false;

        #endregion

        // Constants   
        #region File Constants

        private const string CacheFileName = "dns_cmd_clear_cache_job_cache.dat.gz";
        /// <summary>
        /// Used when Init gets a file index other than -1. Index 3 gives
        /// dns_cmd_clear_cache_job_cache_3.dat.gz.
        /// </summary>
        private const string CacheFileNameFormat = "dns_cmd_clear_cache_job_cache_{0}.dat.gz";
        /// <summary>
        /// Passed to the base list job together with the cache file name under which the stats
        /// entries are kept.
        /// </summary>
        private const byte CurrentFileVersion = 2;
        private const string FileDnsCmdExe = "dnscmd.exe";

        #endregion

        // Constants   
        #region Argument Constants

        private const string ArgumentsClearCache = "/clearcache";
        /// <summary>
        /// Its output is read line by line in DoIPv6Deletions and parsed with the two patterns
        /// below.
        /// </summary>
        private const string ArgumentsZonePrint = "/zoneprint .";
        /// <summary>
        /// {0} takes one host name collected from the zone print output. For host1 the arguments
        /// become /recorddelete . host1 AAAA /f.
        /// </summary>
        private const string ArgumentsRecordDeleteFormat = "/recorddelete . {0} AAAA /f";

        /// <summary>
        /// Environment.SystemDirectory, so by default the executable is looked for as dnscmd.exe in
        /// the system directory.
        /// </summary>
        private static readonly string ParameterDnsCmdExePathDefault = Environment.SystemDirectory;

        #endregion

        #region Regular Expressions

        /// <summary>
        /// Matches a record line that starts with a host token: a name, a number, the record type
        /// and one value. 'host1 3600 AAAA v' gives group 1 'host1' and group 2 'AAAA'. The name
        /// must start with a word character and be at least two characters long.
        /// </summary>
        private static readonly Regex RegexHostLine = new Regex(@"^\s*(\w\S+)\s+\d+\s+(\w+)\s+\S+\s*$", RegexOptions.Compiled);
        /// <summary>
        /// Matches a continuation line with no host token, such as '3600 AAAA v', whose group 1 is
        /// the record type. Such lines belong to the last host seen.
        /// </summary>
        private static readonly Regex RegexNoHostLine = new Regex(@"^\s*\d+\s+(\w+)\s+\S+\s*$", RegexOptions.Compiled);

        #endregion

   
        // Static
        #region Member Variables

        private static object _lockStatic = new object();

        /// <summary>
        /// Set only by Init. It stays null if the executable was missing, which lets a later Init
        /// try again.
        /// </summary>
        private static DnsCmdClearCacheJob _instance = null;

        /// <summary>
        /// Plain statics written by the parameter handlers and read on each DoWork pass.
        /// </summary>
        private static bool _isEnabledClearCache = false;
        private static bool _isEnabledIPv6Deletions = true;

        /// <summary>
        /// Counts SignalClearCache calls since the last forced signal or clear-cache run. It is
        /// guarded by _lockStatic.
        /// </summary>
        private static int _countFailures = 0;
        private static volatile bool _signaledFreqSecEnabled = false;
        /// <summary>
        /// These are written by the parameter handlers and read by the job thread without a lock,
        /// so they are volatile.
        /// </summary>
        private static volatile int _signaledFreqSec = ParameterSignaledFreqSecLimits.DefaultInt;
        private static volatile int _minFailuresToForceClearCache = ParameterMinFailuresToForceClearCacheLimits.DefaultInt;
        private static volatile int _runFreqSecStatic = ParameterRunFreqSecLimits.DefaultInt;
        private static volatile int _runFreqSecIPv6DeletionsStatic = ParameterRunFreqSecIPv6DeletionsLimits.DefaultInt;
        private static volatile string _dnsCmdExePath = ParameterDnsCmdExePathDefault;

        #endregion

        #region Member Variables

        /// <summary>
        /// DateTime.MinValue means the task has never run, which makes the next pass run it right
        /// away without waiting for the event.
        /// </summary>
        private DateTime _lastRunTimeClearCacheUtc = DateTime.MinValue;
        private DateTime _lastRunTimeIPv6DeletionsUtc = DateTime.MinValue;

        /// <summary>
        /// Captured once per DoWork so both tasks compare against, and stamp, the same time.
        /// </summary>
        private DateTime _utcNow = DateTime.MinValue;
        /// <summary>
        /// Created by whichever task runs first in a pass. DoWork adds it to the list only if one
        /// of the tasks ran.
        /// </summary>
        private DnsCmdClearCacheJobStats _stats = null;
        /// <summary>
        /// Built from the static exe path when the instance is constructed. The path parameter must
        /// therefore be set before Init, and later changes never reach this instance.
        /// </summary>
        private string _dnsCmdExeFilePath = Path.Combine (_dnsCmdExePath, FileDnsCmdExe);

        /// <summary>
        /// Auto-reset: a successful WaitOne in DoClearCache clears it, so one SignalClearCache call
        /// forces at most one check.
        /// </summary>
        private AutoResetEvent _eventForceDnsCmdClearCache = new AutoResetEvent(false);
        private AutoResetEvent _eventForceDnsCmdIPv6Deletions = new AutoResetEvent(false);

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the single instance of the job, or null 
        /// if it has not been initialized.
        /// </summary>
        public static DnsCmdClearCacheJob Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// This indicates whether or not full cache clearing is enabled.
        /// </summary>
        public static bool IsEnabledClearCache
        {
            get
            {
                return _isEnabledClearCache;
            }
        }

        /// <summary>
        /// This indicates whether or not IPv6 deletions are enabled.
        /// </summary>
        public static bool IsEnabledIPv6Deletions
        {
            get
            {
                return _isEnabledIPv6Deletions;
            }
        }

        /// <summary>
        /// This keeps track of the last time the cache-clearing job was executed.
        /// </summary>
        public DateTime LastRunTimeClearCacheUtc
        {
            get
            {
                // Guarded by the static lock so GetMonitorResults can snapshot both times and the
                // failure count together.
                lock (_lockStatic)
                {
                    return _lastRunTimeClearCacheUtc;
                }
            }
            set
            {
                lock (_lockStatic)
                {
                    _lastRunTimeClearCacheUtc = value;
                }
            }
        }

        /// <summary>
        /// This keeps track of the last time the IPv6 deletion job was executed.
        /// </summary>
        public DateTime LastRunTimeIPv6DeletionsUtc
        {
            get
            {
                lock (_lockStatic)
                {
                    return _lastRunTimeIPv6DeletionsUtc;
                }
            }
            set
            {
                lock (_lockStatic)
                {
                    _lastRunTimeIPv6DeletionsUtc = value;
                }
            }
        }

        /// <summary>
        /// Gets the name of the monitor.
        /// </summary>
        /// <value>The name of the monitor.</value>
        public string MonitorName
        {
            get
            {
                return "dns-cmd-clear-cache-job";
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string MonitorDescription
        {
            get
            {
                return "This displays the stats for the times in which the process performed the 'dnscmd' commands.";
            }
        }

        #endregion

        #region Construction / Destruction
        
        /// <summary>
        /// Instantiates the <see cref="DnsCmdClearCacheJob"/> object.
        /// </summary>
        protected DnsCmdClearCacheJob (string cacheFileName)
            : base (CurrentFileVersion, cacheFileName, FileUtility.DirectoryCache, 100)
        {
            // Sets the inherited run frequency. The per-task intervals are enforced separately
            // inside DoClearCache and DoIPv6Deletions.
            RunFrequencySec = 300;
        }

        #endregion

        // Static Methods
        #region Parameter Wiring

        /// <summary>
        /// Adds the parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public static void AddParameters (ConfigParameterContainer parameters)
        {
            // Each parameter is wired to a handler that copies its value into a static field, so a
            // new value applies from the next DoWork pass.
            ConfigParameter parameter = null;
            parameter = new ConfigParameter (ParameterMinFailuresToForceClearCache, ParameterMinFailuresToForceClearCacheDescription, ParameterMinFailuresToForceClearCacheLimits);
            parameter.OnSetValue += param_OnSetValueMinFailuresToForceClearCache;
            parameters.Add (parameter);

            // Only affects instances created after the value is set, since the full executable
            // path is fixed at construction.
            parameter = new ConfigParameter (ParameterDnsCmdExePath, ParameterDnsCmdExePathDescription, ParameterDnsCmdExePathDefault);
            parameter.OnSetValue += param_OnSetValueDnsCmdExePath;
            parameters.Add (parameter);

            parameter = new ConfigParameter (ParameterIsEnabledClearCache, ParameterIsEnabledClearCacheDescription, ParameterIsEnabledClearCacheDefault);
            parameter.OnSetValue += param_OnSetValueIsEnabledClearCache;
            parameters.Add (parameter);

            parameter = new ConfigParameter (ParameterIsEnabledIPv6Deletions, ParameterIsEnabledIPv6DeletionsDescription, ParameterIsEnabledIPv6DeletionsDefault);
            parameter.OnSetValue += param_OnSetValueIsEnabledClearCacheIPv6Deletions;
            parameters.Add (parameter);

            parameter = new ConfigParameter (ParameterRunFreqSec, ParameterRunFreqSecDescription, ParameterRunFreqSecLimits);
            parameter.OnSetValue += param_OnSetValueRunFreqSec;
            parameters.Add (parameter);

            parameter = new ConfigParameter (ParameterRunFreqSecIPv6Deletions, ParameterRunFreqSecIPv6DeletionsDescription, ParameterRunFreqSecIPv6DeletionsLimits);
            parameter.OnSetValue += param_OnSetValueRunFreqSecIPv6Deletions;
            parameters.Add (parameter);

            parameter = new ConfigParameter (ParameterSignaledFreqSec, ParameterSignaledFreqSecDescription, ParameterSignaledFreqSecLimits);
            parameter.OnSetValue += param_OnSetValueSignaledFreqSec;
            parameters.Add (parameter);

            parameter = new ConfigParameter (ParameterSignaledFreqSecEnabled, ParameterSignaledFreqSecEnabledDescription, ParameterSignaledFreqSecEnabledDefault);
            parameter.OnSetValue += param_OnSetValueSignaledFreqSecEnabled;
            parameters.Add (parameter);
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Instantiates the <see cref="DnsCmdClearCacheJob"/> instance variable.
        /// </summary>
        /// <returns></returns>
        public static DnsCmdClearCacheJob Init ()
        {
            return Init (-1);
        }

        /// <summary>
        /// Instantiates the <see cref="DnsCmdClearCacheJob"/> instance variable.
        /// for a given cache file index.
        /// </summary>
        /// <param name="fileIndex"></param>
        /// <returns></returns>
        public static DnsCmdClearCacheJob Init (int fileIndex)
        {
            // Holding the static lock keeps two callers from both seeing a null instance and
            // creating two jobs.
            lock (_lockStatic)
            {
                if (null == _instance)
                {
                    // -1 selects the default cache file name; any other index is formatted into
                    // CacheFileNameFormat.
                    string cacheFileName = (-1 == fileIndex) ? CacheFileName :
                        string.Format (CultureInfo.InvariantCulture, CacheFileNameFormat, fileIndex);

                    _instance = new DnsCmdClearCacheJob (cacheFileName);

                    // The job is registered for monitor queries only when dnscmd.exe exists.
                    // Otherwise the instance is dropped and Init returns null, so callers must
                    // check for null.
                    if (File.Exists (_instance._dnsCmdExeFilePath))
                    {
                        MonitorQuerySingleton.Instance.Add (_instance);
                    }
                    else
                    {
                        _instance = null;
                    }
                }
                else
                {
                    // A second successful Init is an error. After a failed one (missing
                    // executable) the instance is null again, so Init can be retried.
                    throw new InvalidOperationException ("The 'DnsCmdClearCacheJob' has already been instantiated.");
                }
            }
            return _instance;
        }

        #endregion

        #region Parameter Event Handlers

        private static void param_OnSetValueIsEnabledClearCache (object sender, EventArgs e)
        {
            // Read by DoWork, DoClearCache and the public property, so a change is seen on the
            // next pass.
            _isEnabledClearCache = ((ConfigParameter)sender).ValueBool;
        }

        private static void param_OnSetValueIsEnabledClearCacheIPv6Deletions (object sender, EventArgs e)
        {
            _isEnabledIPv6Deletions = ((ConfigParameter)sender).ValueBool;
        }

        private static void param_OnSetValueSignaledFreqSecEnabled (object sender, EventArgs e)
        {
            _signaledFreqSecEnabled = ((ConfigParameter)sender).ValueBool;
        }

        private static void param_OnSetValueSignaledFreqSec (object sender, EventArgs e)
        {
            _signaledFreqSec = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMinFailuresToForceClearCache (object sender, EventArgs e)
        {
            _minFailuresToForceClearCache = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueDnsCmdExePath (object sender, EventArgs e)
        {
            // Stored for jobs created afterwards; an existing instance keeps the path it built
            // into its own field.
            _dnsCmdExePath = ((ConfigParameter)sender).ValueString;
        }

        private static void param_OnSetValueRunFreqSec (object sender, EventArgs e)
        {
            _runFreqSecStatic = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueRunFreqSecIPv6Deletions (object sender, EventArgs e)
        {
            _runFreqSecIPv6DeletionsStatic = ((ConfigParameter)sender).ValueInt;
        }

        #endregion

        // Public Methods
        #region IJob Methods

        /// <summary>
        /// This executes the job.
        /// </summary>
        /// <returns>true = did job; false = did not job</returns>
        public override bool DoWork ()
        {
            // With both tasks disabled nothing runs and false is returned. Otherwise true is
            // returned even when neither task's interval has elapsed.
            if (false == _isEnabledClearCache &&
                false == _isEnabledIPv6Deletions)
            {
                return false;
            }

            _utcNow = DateTime.UtcNow;
            // Reset so that a stats entry from an earlier pass is never added twice.
            _stats = null;

            // If clear-cache runs, it creates _stats and sets only TimestampClearCacheUtc, and
            // DoIPv6Deletions then fills in the same object.
            DoClearCache ();
            DoIPv6Deletions ();

            if (null != _stats)
            {
                // Reached only when at least one task ran in this pass.
                this.Add (_stats, true);
            }
            return true;
        }

        private void DoClearCache ()
        {
            if (false == _isEnabledClearCache)
            {
                return;
            }

            DateTime lastRunTimeClearCacheUtc = this.LastRunTimeClearCacheUtc;
            // The first run ever (MinValue) skips both the wait and the interval check.
            if (false == DateTime.MinValue.Equals (lastRunTimeClearCacheUtc))
            {
                // Waits up to one second for SignalClearCache. A successful wait consumes the
                // signal, even if the signaled interval check below then returns early.
                if (this._eventForceDnsCmdClearCache.WaitOne (1000) == false)
                {
                    // Example: with an interval of 86400, a run 3600 seconds ago returns here. A
                    // signaled pass with _signaledFreqSec of 3600 would go ahead at that same age,
                    // since 3600 < 3600 is false.
                    if ((_utcNow - lastRunTimeClearCacheUtc).TotalSeconds < _runFreqSecStatic)
                    {
                        return;
                    }
                }
                else
                {
                    if ((_utcNow - lastRunTimeClearCacheUtc).TotalSeconds < _signaledFreqSec)
                    {
                        return;
                    }
                }
            }

            if (null == _stats)
            {
                _stats = new DnsCmdClearCacheJobStats ();
                _stats.TimestampClearCacheUtc = _utcNow;
            }
            // Stamped before dnscmd runs, so a failed run still counts as a run for the interval.
            this.LastRunTimeClearCacheUtc = _utcNow;

            Logger log = base.Log as Logger;
            LoggerTimer loggerTimer = new LoggerTimer (log);

            string msg = null;
            // msg receives dnscmd's full standard output, which becomes the timer's log suffix
            // when it is not empty.
            bool successStatus = RunDnsCmd (ArgumentsClearCache, log, ref msg);

            if (successStatus)
            {
                // Counter 1 marks a successful clear; otherwise it keeps the timer's default.
                loggerTimer.Counter = 1;
            }
            if (false == string.IsNullOrEmpty (msg))
            {
                loggerTimer.Suffix = string.Format (CultureInfo.InvariantCulture, "msg=\"{0}\"", msg);
            }

            loggerTimer.Stop ();
            _stats.SpanClearCache = loggerTimer.Span;
            _stats.IsFullClearCacheSuccess = successStatus;

            lock (_lockStatic)
            {
                // Any clear-cache run, successful or not, restarts the failure count used by
                // SignalClearCache.
                _countFailures = 0;
            }
        }

        private void DoIPv6Deletions ()
        {
            // Test to see if this host supports IPv6, if it does, then don't do anything!
            if (false == _isEnabledIPv6Deletions ||
                MonitorNetworkData.IsIPv6Enabled)
            {
                return;
            }

            // The gating matches DoClearCache, except that both the unsignaled and the signaled
            // branches compare against the IPv6 deletion interval. SignalIPv6Deletions checks that
            // same interval before setting the event.
            DateTime lastRunTimeIPv6DeletionsUtc = LastRunTimeIPv6DeletionsUtc;
            if (false == DateTime.MinValue.Equals(lastRunTimeIPv6DeletionsUtc))
            {
                // The wait consumes any pending signal from SignalIPv6Deletions.
                if (this._eventForceDnsCmdIPv6Deletions.WaitOne(1000) == false)
                {
                    if ((_utcNow - lastRunTimeIPv6DeletionsUtc).TotalSeconds < _runFreqSecIPv6DeletionsStatic)
                    {
                        return;
                    }
                }
                else
                {
                    if ((_utcNow - lastRunTimeIPv6DeletionsUtc).TotalSeconds < _runFreqSecIPv6DeletionsStatic)
                    {
                        return;
                    }
                }
            }

            // Reuses the stats object if DoClearCache already created it in this pass. Only a
            // newly created object gets the IPv6 timestamp here.
            if (null == _stats)
            {
                _stats = new DnsCmdClearCacheJobStats();
                _stats.TimestampIPv6DeletionsUtc = _utcNow;
            }
            // Stamped before any command runs, so a pass whose zone print or deletions fail still
            // counts toward the interval.
            this.LastRunTimeIPv6DeletionsUtc = _utcNow;

            Logger log = base.Log as Logger;
            LoggerTimer loggerTimer = new LoggerTimer(log);

            string msg = null;
   
            List<string> hostNames = null;
            try
            {
                // CreateProcess returns null if dnscmd could not start, which leaves hostNames
                // null and the deletion count at zero.
                using (var p = CreateProcess (ArgumentsZonePrint, log))
                {
                    if (null != p)
                    {
                        // Host from the latest host line. It is null until one is seen, and again
                        // after that host's AAAA record was taken.
                        string name = null;

                        string line;
                        StreamReader sr = null;

                        hostNames = new List<string> ();
                        sr = p.StandardOutput;

                        // ReSharper disable AssignNullToNotNullAttribute
                        while ((line = sr.ReadLine ()) != null)
                        {
                            // Example: 'host1 3600 A v' sets name to host1 with type A. A
                            // following '3600 AAAA v' matches the no-host pattern, yields AAAA and
                            // adds host1.
                            Match m = RegexHostLine.Match (line);
                            string theName;
                            if (m.Success)
                            {
                                name = m.Groups[1].ToString ();
                                theName = m.Groups[2].ToString ();
                            }
                            else if (null != name)
                            {
                                // Continuation lines count only while a host name is pending.
                                // Lines before any host line, or after the host's AAAA was taken,
                                // are skipped.
                                m = RegexNoHostLine.Match (line);
                                if (false == m.Success)
                                {
                                    continue;
                                }

                                theName = m.Groups[1].ToString ();
                            }
                            else
                            {
                                continue;
                            }

                            if (string.Equals (theName, "AAAA", StringComparison.OrdinalIgnoreCase))
                            {
                                hostNames.Add (name);
                                // Clearing the name means each host line adds at most one entry,
                                // even when it has several AAAA records.
                                name = null;
                            }
                        }
                        // ReSharper restore AssignNullToNotNullAttribute
                    }
                }
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch (EndOfStreamException)
            {}
            catch (Exception ex)
            {
                // Other errors are logged, and any names collected before the error are still
                // deleted below.
                log?.From().Error(ex);
            }

            // n is zero when the process never started.
            int n = (null == hostNames)? 0 :
                hostNames.Count;
            for (int id = 0; (id < n); id++)
            {
                string name = hostNames[id];
                string arg = string.Format (CultureInfo.InvariantCulture, ArgumentsRecordDeleteFormat, name);

                // Passes a null logger, so an exception during one deletion is not logged. Each
                // outcome only raises the success or the failure count.
                bool successStatus = RunDnsCmd (arg, null, ref msg);
                if (successStatus)
                {
                    _stats.CountIPv6DeletionSuccesses ++;
                }
                else
                {
                    _stats.CountIPv6DeletionFailures ++;
                }
            }

            // The timer counter records how many deletions were attempted, not how many succeeded.
            loggerTimer.Counter = n;
            loggerTimer.Stop ();
            _stats.SpanIPv6Deletions = loggerTimer.Span;
        }

        #endregion

        #region IMonitorQuery

        /// <summary>
        /// Gets the monitor results.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="responseContext">The response context.</param>
        /// <returns></returns>
        public string GetMonitorResults (IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            // Builds an HTML page: a key/value table of counters and last-run times, then the
            // stored stats entries when there are any.
            HtmlWriter writer = new HtmlWriter ();
            MonitorFormat format = MonitorFormat.Html;

            int countFailures = 0;

            DateTime lastRunTimeClearCacheUtc;
            DateTime lastRunTimeIPv6DeletionsUtc;
            // Snapshot taken under the same lock the properties and SignalClearCache use, so the
            // three values are read together.
            lock (_lockStatic)
            {
                countFailures = _countFailures;
                lastRunTimeClearCacheUtc = _lastRunTimeClearCacheUtc;
                lastRunTimeIPv6DeletionsUtc = _lastRunTimeIPv6DeletionsUtc;
            }
            writer.Append (MonitorQuerySingleton.GetMonitorResultsTitle (format, MonitorName));
            writer.Append (MonitorQuerySingleton.GetMonitorHeaderKeyValue (format));
            writer.TableKeyValueRecord ("Count-Stats", Count);
            writer.TableKeyValueRecord ("Current-Count-Failures", countFailures);
            writer.TableKeyValueRecord ("Last-Run-Time-Clear-Cache", DateTimeUtility.GetString (lastRunTimeClearCacheUtc, DateTimeUtility.Format.Read));
            writer.TableKeyValueRecord ("Last-Run-Time-IPv6-Deletions", DateTimeUtility.GetString (lastRunTimeIPv6DeletionsUtc, DateTimeUtility.Format.Read));
            writer.TableEnd ().Hr (2);

            // _listData is read under the list lock so that entries added by DoWork cannot change
            // it while it is rendered.
            lock (_lockList)
            {
                if (0 < Count)
                {
                    writer.Append (
                        MonitorQuerySingleton.GetMonitorHeaderContentFooter (format, _listData, true, -1, 
                        null, 
                        null));
                }
            }
            writer.BodyEndHtmlEnd ();

            return writer.ToString ();
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Called when [initialize].
        /// </summary>
        protected override void Initialize ()
        {
            base.Initialize ();

            DnsCmdClearCacheJobStats stats = null;

            lock (_lockList)
            {
                // The newest entry is the last one. An empty list leaves both last-run times at
                // MinValue, so both tasks run on the first pass.
                if (0 < _listData.Count)
                {
                    stats = _listData[_listData.Count - 1];
                }
            }

            if (null != stats)
            {
                // Restoring the times keeps the intervals counting across restarts instead of
                // running both tasks immediately.
                this.LastRunTimeClearCacheUtc = stats.TimestampClearCacheUtc;
                this.LastRunTimeIPv6DeletionsUtc = stats.TimestampIPv6DeletionsUtc;
            }
        }
        private Process CreateProcess (string arguments, ILogger log)
        {
            Process p = null;
            try
            {
                // Uses the full path fixed when this instance was constructed.
                ProcessStartInfo psi = new ProcessStartInfo (_dnsCmdExeFilePath, arguments);

                psi.CreateNoWindow = true; 
                // Redirecting standard output requires UseShellExecute to be false, and callers
                // read StandardOutput to get dnscmd's results.
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true; 
                p = Process.Start (psi);
            }
            catch (Exception ex)
            {
                // A failure to start is logged when a logger is given and reported to the caller
                // as a null return.
                log?.Exception (ex);
            }
            return p;
        }

        private bool RunDnsCmd (string arguments, ILogger log, ref string msg)
        {
            bool result = false;
            try
            {
                using (Process p = CreateProcess (arguments, log))
                {
                    if (null != p)
                    {
                        // ReadToEnd blocks until dnscmd closes its output, so the command finishes
                        // before its result is judged.
                        msg = p.StandardOutput.ReadToEnd ();

                        const string COMPLETED_SUCCESSFULLY = "completed successfully";

                        // Success is judged only by the text, not the exit code: any output
                        // containing 'completed successfully', in any letter case, counts.
                        result = (0 <= msg.IndexOf (COMPLETED_SUCCESSFULLY, StringComparison.OrdinalIgnoreCase));
                    }
                }
            }
            catch (Exception ex)
            {
                log?.From().Error(ex);
            }

            return result;
        }

        #endregion

        #region DnsCmd Policy Methods

        /// <summary>
        /// Perform a clearing of the DNS caches.
        /// </summary>
        public void SignalClearCache ()
        {
            // With signaling disabled, failures are not counted at all.
            if (false == _signaledFreqSecEnabled)
            {
                return;
            }

            // Keep track of the number of times we're failing.
            bool doSignal = false;
            lock (_lockStatic)
            {
                // Example with a threshold of 5: calls one to four only raise the count, and the
                // fifth resets it to 0 and signals.
                if (++_countFailures >= _minFailuresToForceClearCache)
                {
                    doSignal = true;
                    _countFailures = 0;
                }
            }

            if (doSignal)
            {
                // This will cause the job to kick off the DnsCmd clear cache immediately!
                this._eventForceDnsCmdClearCache.Set();

                // Resume the job.
                this.Resume();
            }
        }

        /// <summary>
        /// Performs an immediate IPv6 Deletions
        /// </summary>
        public void SignalIPv6Deletions()
        {
            // Signals only if deletions never ran or the IPv6 interval has passed. The enabled
            // flags are left for DoIPv6Deletions to check.
            DateTime lastRunTimeIPv6DeletionsUtc = this.LastRunTimeIPv6DeletionsUtc;
            DateTime utcNow = DateTime.UtcNow;

            bool doSignal = DateTime.MinValue.Equals (lastRunTimeIPv6DeletionsUtc) || 
                ((utcNow - lastRunTimeIPv6DeletionsUtc).TotalSeconds >= _runFreqSecIPv6DeletionsStatic);
            if (doSignal)
            {
                // This will cause the job to kick off the DnsCmd IPv6 deletions immediately!
                this._eventForceDnsCmdIPv6Deletions.Set();

                // Resume the job.
                this.Resume();
            }
        }

        #endregion
    }
}
