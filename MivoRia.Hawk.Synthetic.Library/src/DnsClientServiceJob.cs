using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared.SafeRegex;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// This manages the start/stop actions for the Windows Service "DNS Client" (aka. Windows DNS Cache).
    /// </summary>
    public class DnsClientServiceJob : ListJob<DnsClientServiceJobStats>, IMonitorQuery
    {
        #region Variables (Private)

        /// <summary>
        /// This is the path to the default NET.EXE executable.
        /// </summary>
        private static readonly string DefaultFileNetExe = FileUtility.ConcatenateDirectoryAndFile(Environment.SystemDirectory, FileNetExe);

        /// <summary>
        /// Determines by default or not if the job will run normally when starting up.
        /// </summary>
        private static readonly bool ParameterIsEnabledDefault = !OsDetectionUtility.IsWindows2012OrLater;

        #endregion

        #region Variables (Private)

        /// <summary>
        /// The pattern matches both "stopped successfully" and "started successfully" in English
        /// output. If the service is already in the requested state, or net.exe prints its message
        /// in another language, no record is written.
        /// </summary>
        private static Regex RegexServiceMessageSuccess = new Regex("st(?:opp|art)ed\\ssuccessfully", System.Text.RegularExpressions.RegexOptions.Compiled);

        #endregion

        #region Variables (Static)

        private static DnsClientServiceJob _instance;

        private static object _lockStatic = new object();

        private static volatile bool _isEnabled = ParameterIsEnabledDefault;

        private static volatile bool _isRunning = false;

        #endregion

        #region Constants (Private)

        /// <summary>
        /// This is the filename that we use to cache the results.
        /// </summary>
        private const string CacheFileName = "dns_client_service_job_cache.dat.gz";

        /// <summary>
        /// This is the cache filename when we want to assign an index for testing.
        /// </summary>
        private const string CacheFileNameFormat = "dns_client_service_job_cache_{0}.dat.gz";

        /// <summary>
        /// This is the current version that is used to write the data file.
        /// </summary>
        private const byte CurrentFileVersion = 1;
        
        /// <summary>
        /// This is the name of the executable to control the services.
        /// </summary>
        private const string FileNetExe = "net.exe";

        /// <summary>
        /// This is the name of the DNS client service (aka. "Windows DNS Cache")
        /// </summary>
        private const string DnsClientServiceName = "dnscache";

        /// <summary>
        /// This is the (longest) parameters to send to the "Net.Exe" exe to start the service.
        /// </summary>
        private const string StartDnsClientServiceParameters = "start dnscache";

        /// <summary>
        /// This is the (longest) parameters to send to the "Net.Exe" exe to stop the service.
        /// </summary>
        private const string StopDnsClientServiceParameters = "stop dnscache";

        #endregion

        #region Constants (Static)

        /// <summary>
        /// This is an optional parameter to enable or disable this job.
        /// </summary>
        private const string ParameterIsEnabled = "DnsClientServiceJobIsEnabled";

        /// <summary>
        /// This is a description for the parameter to enable or disable this job.
        /// </summary>
        private const string ParameterIsEnabledDescription = "If set, enables this job to run normally. Otherwise, it is disabled. This is disable by default on Windows Server 2012 or later boxes, otherwise enabled by default.";

        /// <summary>
        /// This is an optional parameter to START or NOT the DNS client service every load of this monitor.
        /// </summary>
        private const string ParameterIsRunning = "DnsClientServiceJobIsRunning";

        /// <summary>
        /// This is a description for the parameter to START or NOT the DNS client service.
        /// </summary>
        private const string ParameterIsRunningDescription = "If set, it'll make sure the 'dnscache' service is running.  Otherwise, it'll make sure it's not running.";

        /// <summary>
        /// This is the default for the parameter to START or NOT the DNS client service.
        /// </summary>
        private const bool ParameterIsRunningDefault = false;

        #endregion

        #region Properties (Public) - Enumerated

        /// <summary>
        /// This is the unique instance of the monitor.
        /// </summary>
        public static DnsClientServiceJob Instance
        {
            get
            {
                return _instance;
            }
        }

        #endregion

        #region Properties (Public)

        /// <summary>
        /// This is the name of the monitor.  The '-' is used, because it forms a valid global name (in some URLs, and
        /// the Database which uses it often).
        /// </summary>
        public string MonitorName
        {
            get
            {
                return "dns-client-service-job";
            }
        }

        /// <summary>
        /// This is a brief description about this monitor.
        /// </summary>
        public string MonitorDescription
        {
            get
            {
                return "This displays the stats for the times in which the process activated or deactivated the 'DNS Client' service.";
            }
        }

        #endregion

        #region Methods (Public)

        /// <summary>
        /// This is called to create the unique instance.
        /// </summary>
        public static DnsClientServiceJob Init()
        {
            // An index of -1 selects the plain cache file name. Any other index is formatted into
            // the name, which lets tests keep separate files.
            return Init(-1);
        }

        /// <summary>
        /// This is called to create the unique instance.
        /// </summary>
        public static DnsClientServiceJob Init(int fileIndex)
        {
            // The lock makes creation happen only once across threads. A second call throws
            // instead of returning the existing instance.
            lock (_lockStatic)
            {
                if (null == _instance)
                {
                    // This is set first.
                    _instance = new DnsClientServiceJob(-1 == fileIndex ? CacheFileName : string.Format(CultureInfo.InvariantCulture, CacheFileNameFormat, fileIndex));

                    // Add this monitor to the resource manager to be called back through.
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new InvalidOperationException("The 'DnsClientServiceJob' has already been instantiated.");
                }
            }
            return _instance;
        }

        /// <summary>
        /// This is called to add parameters to the global parameters.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            ConfigParameter parameter;

            parameter = new ConfigParameter(ParameterIsEnabled, ParameterIsEnabledDescription, ParameterIsEnabledDefault);
            // Both handlers write volatile statics, so DoWork on the scheduler thread sees the new
            // values without taking a lock.
            parameter.OnSetValue += delegate(object sender_, EventArgs e_) { _isEnabled = ((ConfigParameter)sender_).ValueBool; };
            parameters.Add(parameter);

            parameter = new ConfigParameter(ParameterIsRunning, ParameterIsRunningDescription, ParameterIsRunningDefault);
            parameter.OnSetValue += new EventHandler(param_OnSetValueIsRunning);
            parameters.Add(parameter);
        }

        private static void param_OnSetValueIsRunning(object sender, EventArgs e)
        {
            _isRunning = ((ConfigParameter)sender).ValueBool;
        }

        /// <summary>
        /// This is called on a repeating interval to do any tasks.
        /// </summary>
        public override bool DoWork()
        {
            // Check if this is enabled.
            if (!_isEnabled)
            {
                // Returning false while disabled keeps the job from starting net.exe at all. This
                // is the default on Windows Server 2012 or later.
                return false;
            }

            // isSuccess never changes after this line, so the method returns true whenever the job
            // is enabled, even when the process fails or the output does not match.
            bool isSuccess = true;
            Logger log = Log as Logger;

            string stdOut = null;
            SyntheticNodeConfigurationData nodeConfiguration = SyntheticNodeConfigurationJob.ConfigurationDataCurrent;
            // The node configuration, when present, wins over the local parameter. The parameter
            // is used only until a configuration has been loaded.
            bool isRunning = (null != nodeConfiguration)
                ? nodeConfiguration.IsEnabledForDnsClientService
                : _isRunning;

            // The argument strings have to name the same service as DnsClientServiceName, because
            // that constant is not used to build them.
            string parameters = isRunning
                ? StartDnsClientServiceParameters
                : StopDnsClientServiceParameters;
            ProcessStartInfo info = new ProcessStartInfo(DefaultFileNetExe, parameters);
            info.CreateNoWindow = true;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;

            try
            {
                using (Process process = Process.Start(info))
                {
                    // The whole output is read before the process is disposed. Reading it all also
                    // keeps net.exe from stalling on a full output pipe.
                    stdOut = process.StandardOutput.ReadToEnd().Trim();

                    // Verify that the response matches the expected
                    if (RegexServiceMessageSuccess.Match(stdOut).Success)
                    {
                        // Only changes confirmed by the output are recorded, and each record is
                        // stamped in UTC at the moment the check is made.
                        Add(new DnsClientServiceJobStats(DateTime.UtcNow, isRunning));

                        if (null != log)
                        {
                            log.Info("DnsClientServiceJob.DoWork - {0}", stdOut);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors such as a missing net.exe are logged and swallowed, so the schedule keeps
                // running.
                log?.From().Error(exception);
            }

            return isSuccess;
        }

        /// <summary>
        /// This is a common monitor function which displays all related information about this monitor.
        /// </summary>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            HtmlWriter writer = new HtmlWriter();
            MonitorFormat format = MonitorFormat.Web;

            writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName));
            writer.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format));
            // Count is read here before the lock is taken, so it may differ from the rows rendered
            // below it.
            writer.TableKeyValueRecord("Count-Stats", Count);
            writer.TableEnd().Hr(2);

            // The list is read under the base class's lock, so the count check and the rendering
            // see the same contents while DoWork may be adding to it.
            lock (_lockList)
            {
                if (0 < Count)
                {
                    writer.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listData, true));
                }
            }

            writer.BodyEndHtmlEnd();

            return writer.ToString();
        }

        #endregion

        #region Methods (Protected)

        /// <summary>
        /// The only constructor.
        /// 
        /// NOTE: This is protected, such that test code can use this class.
        /// </summary>
        protected DnsClientServiceJob(string cacheFileName)
            : base(CurrentFileVersion, cacheFileName, FileUtility.DirectoryCache, 100)
        {
            
		}

        #endregion
    }

    /// <summary>
    /// This is a simple structure to store nominal information about the activation/deactivation of the DNS client service.
    /// </summary>
    public class DnsClientServiceJobStats : BaseVersionedData, IEquatable<DnsClientServiceJobStats>, IRandomize
    {
        #region Variables (Private)

        private bool _isRunning;

        private DateTime _timestampUtc;

        #endregion

        #region Properties (Public)

        /// <summary>
        /// Boolean value to determine how the DNS client service was to be started or closed. If TRUE, this means that
        /// the DNS client was opened/exposed. If FALSE, then the opposite.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            set
            {
                _isRunning = value;
            }
        }

        /// <summary>
        /// This is the timestamp in which the DNS client service was started or stopped.
        /// </summary>
        public DateTime TimestampUtc
        {
            get
            {
                return _timestampUtc;
            }
            set
            {
                _timestampUtc = value;
            }
        }

        #endregion

        #region Properties (Public)

        /// <summary>
        /// This is the current version of the data format.
        /// </summary>
        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        #endregion

        #region Constants (Public)

        public const byte CurrentVersionValue = 1;

        public const string RandomizeVersionKey = @"DnsClientServiceJobStats.Version";

        public const string RandomizeIsRunningKey = @"DnsClientServiceJobStats.IsRunning";

        public const string RandomizeTimestampUtcKey = @"DnsClientServiceJobStats.TimestampUtc";

        #endregion

        #region Variables (Private) - Static

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(
            RandomizeVersionKey,
            CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeIsRunning = new BooleanRandomizeParameter(
            RandomizeIsRunningKey);

        /// <summary>
        /// The values 1 and 100 bound the random timestamp used in tests. They are not a range that
        /// applies to real data.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTimestampUtc = new RandomizeParameter(
            RandomizeTimestampUtcKey,
            1L,
            100L);

        #endregion

        #region Methods (Public) - Static

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region Methods (Public)

        public DnsClientServiceJobStats()
        {

		}

        public DnsClientServiceJobStats(DateTime timestampUtc, bool isRunning)
        {
            _timestampUtc = timestampUtc;
            _isRunning = isRunning;
        }

        /// <summary>
        /// The field order here must match Read exactly. Changing the layout should come with a
        /// bump to CurrentVersionValue, so older files can still be recognised.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(_isRunning);
            BinaryFileUtility.WriteDateTime(writer, _timestampUtc);

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// The base part is read first, mirroring Write. The end-of-record marker is then checked
        /// so that a misaligned file is detected here.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            _isRunning = reader.ReadBoolean();
            BinaryFileUtility.ReadDateTime(reader, ref _timestampUtc);

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter(128);

            writer.Table().Tr().
                Th(HtmlUtility.Nobr("Timestamp (UTC)")).
                Th("Is-Running?").
                TrEnd();

            return writer.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter(128);

            writer.Tr().
                Td(HtmlUtility.Nobr(DateTimeUtility.GetString(_timestampUtc, DateTimeUtility.Format.HttpUtcDateTime))).
                Td(_isRunning).
                TrEnd();

            return writer.ToString();
        }

        #endregion

        #region Methods (Public) - IEquatable

        public bool Equals(DnsClientServiceJobStats other)
        {
            // base.Equals is evaluated first, so a null other is handled there before the fields
            // of other are accessed.
            return base.Equals(other) &&
            _isRunning.Equals(other._isRunning) &&
            _timestampUtc.Equals(other._timestampUtc);
        }

        #endregion

        #region Methods (Public) - IRandomize

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is randomized together with the fields, so tests cover records written
            // at every supported version.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _isRunning = RandomizeUtility.RandomBoolean(parameters, RandomizeIsRunning);
            _timestampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestampUtc);
        }

        #endregion
    }
}
