using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using ICSharpCode.SharpZipLib.Zip;
using Mono.Unix;
using Mono.Unix.Native;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Install;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared.SafeRegex;
using Mivoria.Hawk.Agent.Common.Utility;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;
using Regex = MivoRia.Common.Shared.SafeRegex.Regex;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Synthetic.Library
{
#pragma warning disable CA1031 // Suppressed, since this codeblock requires catching any/all exceptions for reasons of reliability/resilience

    /// <summary>
    /// The 'ChromeBrowserAutoInstall' class checks for Auto-Installs on a timer interval and performs them.
    /// </summary>
    /// <remarks>
    /// This class is a singleton design pattern.
    /// </remarks>
    public class ChromeBrowserAutoInstall : ListJob<AutoInstallStats>, IMonitorQuery
    {
        #region Constants (defaults)

        // Caller file given to the logger's From and LoggerTimer.Stop.
        private const string LogLocation = "ChromeBrowserAutoInstall.cs";
        private const byte CurrentFileVersion = 1;
        private const int SockReadSize = 4096;
        private const string CachedFileName = "chrome_browser_auto_install_cache.dat.gz";
        private const string ApplicationName = "mivoria_chrome_linux";
        /// <summary>
        /// The tar name is derived by replacing ".7z", so changing this extension needs that
        /// replacement changed too.
        /// </summary>
        private const string ApplicationExtension = "7z";
        /// <summary>
        /// Both the early return in DownloadBytes and the catch in DownloadChromeAndInstall use
        /// this text to recognise the "nothing new" case.
        /// </summary>
        private const string AppUnchanged = "version and timestamp are unchanged";
        /// <summary>
        /// Seconds allowed for each single Read of the response stream, separate from the overall
        /// max-url-time.
        /// </summary>
        private const int MaxReadTime = 30;
        /// <summary>
        /// Used both for new downloads and for the first-run resume lookup, so both always name the
        /// same directory.
        /// </summary>
        private const string PendingInstallTempDirectory = "TempPendingChrome";

        #endregion

        #region Constants (configuration)

        /// <summary>
        /// This is the 'is active' parameter.
        /// </summary>
        private const string ParameterIsActive = "ChromeBrowserAutoInstallIsActive";

        /// <summary>
        /// This is the parameter description for 'is active'.
        /// </summary>
        private const string ParameterIsActiveDescription = "Used for turning on or off the ChromeBrowserAutoInstall functionality.";

        /// <summary>
        /// This is the value for the <see cref="ChromeBrowserAutoInstall"/> 'is active' parameter default.
        /// </summary>
        private const bool ParameterIsActiveDefault = true;

        /// <summary>
        /// This is the parameter for 'last-download-checkpoint-utc'.
        /// </summary>
        private const string ParameterLastDownloadCheckpointUtc = "ChromeBrowserAutoInstallLastDownloadCheckpointUtc";

        /// <summary>
        /// This is the parameter description for 'last-download-checkpoint-utc'.
        /// </summary>
        private const string ParameterLastDownloadCheckpointUtcDescription = "Specifies the last time a ChromeBrowser download from a publisher server took place.";

        /// <summary>
        /// This is the parameter 'max-bytes-per-url'.
        /// </summary>
        private const string ParameterMaxBytesPerUrl = "ChromeBrowserAutoInstallWinHttpMaxBytesPerUrl";

        /// <summary>
        /// This is the parameter description for 'max-bytes-per-url'.
        /// </summary>
        private const string ParameterMaxBytesPerUrlDescription = "Specifies the max-allowable-bytes-per-URL for downloading from the Auto-Install publishing server, whereby if exceeded, the download will stop.";

        /// <summary>
        /// This is the parameter for 'max-cached-stats'.
        /// </summary>
        private const string ParameterMaxCachedStats = "ChromeBrowserAutoInstallMaxCachedStats";

        /// <summary>
        /// This is the parameter description for 'max-cached-stats'.
        /// </summary>
        private const string ParameterMaxCachedStatsDescription = "Specifies the max-#-of-chrome-browser auto-install stats to cache.";

        /// <summary>
        /// This is the parameter 'max-url-time-sec'.
        /// </summary>
        private const string ParameterMaxUrlTimeSec = "ChromeBrowserAutoInstallWinHttpMaxUrlTimeSec";

        /// <summary>
        /// This is the parameter description for 'max-url-time-sec'.
        /// </summary>
        private const string ParameterMaxUrlTimeSecDescription = "Specifies the max-allowable-seconds to download from the Auto-Install publishing server, whereby if exceeded, the download will timeout.";

        /// <summary>
        /// This is the parameter 'max-tar-time-sec'.
        /// </summary>
        private const string ParameterMaxTarTimeSec = "ChromeBrowserAutoInstallWinHttpMaxTarTimeSec";

        /// <summary>
        /// This is the parameter description for 'max-tar-time-sec'.
        /// </summary>
        private const string ParameterMaxTarTimeSecDescription = "Specifies the max-allowable-seconds to extract the tar package, whereby if exceeded, tar process will timeout";

        /// <summary>
        /// This is the 'run-frequency' parameter.
        /// </summary>
        private const string ParameterRunFrequencySec = "ChromeBrowserAutoInstallRunFrequencySec";

        /// <summary>
        /// This is the parameter description is 'run frequency'.
        /// </summary>
        private const string ParameterRunFrequencySecDescrption = "Used for setting the frequency (in seconds) of how often the ChromeBrowserAutoInstall checking should occur.";

        #endregion

        #region Constants (configuration limits)

        /// <summary>
        /// This is the configuration parameter limits for 'max-bytes-per-url'.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxBytesPerUrlLimits = new ConfigParameterIntegerLimits(75000000, 60000000, 150000000);

        /// <summary>
        /// This is the configuration parameter limits for 'max-cached-stats'.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxCachedStatsLimits = new ConfigParameterIntegerLimits(100, 10, 1000);

        /// <summary>
        /// This is the configuration parameter limits for 'max-url-time-sec'.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxUrlTimeSecLimits = new ConfigParameterIntegerLimits(900, 300, 1800);

        /// <summary>
        /// This is the configuration parameter limits for 'max-tar-time-sec'.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxTarTimeSecLimits = new ConfigParameterIntegerLimits(120, 10, 300);

        /// <summary>
        /// This is the configuration parameter limits for 'run-frequency-sec'.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterChromeBrowserAutoInstallRunFrequencySecLimits = new ConfigParameterIntegerLimits(900, 180, 3600);

        /// <summary>
        /// This is the pattern for a 4-part version (e.g. "51.34.56.0").
        /// </summary>
        private static readonly Regex RegexVersion = new Regex(@"^(\d+\.\d+\.\d+\.\d+)\.?", RegexOptions.Compiled);

        /// <summary>
        /// This is the pattern for a 5-part version (e.g. "51.34.56.0.123").
        /// </summary>
        private static readonly Regex RegexVersionMore = new Regex(@"^(\d+\.\d+\.\d+\.\d+\.\d+)\.?", RegexOptions.Compiled);
        #endregion

        #region Fields (configuration)

        /// <summary>
        /// This is the 'is-active' flag.
        /// </summary>
        private static bool _isActive = ParameterIsActiveDefault;

        /// <summary>
        /// This is the 'max-bytes-per-url' value.
        /// </summary>
        /// <remarks>
        /// This value is in bytes.
        /// </remarks>
        private static int _maxBytesPerUrl = ParameterMaxBytesPerUrlLimits.DefaultInt;

        /// <summary>
        /// This is the 'max-cached-stats' value.
        /// </summary>
        private static int _maxCachedStats = ParameterMaxCachedStatsLimits.DefaultInt;

        /// <summary>
        /// This is the 'max-url-time-sec' value.
        /// </summary>
        /// <remarks>
        /// This value is in seconds.
        /// </remarks>
        private static int _maxUrlTimeSec = ParameterMaxUrlTimeSecLimits.DefaultInt;

        /// <summary>
        /// This is the 'max-tar-time-sec' value.
        /// </summary>
        /// <remarks>
        /// This value is in seconds.
        /// </remarks>
        private static int _maxTarTimeSec = ParameterMaxTarTimeSecLimits.DefaultInt;

        /// <summary>
        /// This is the 'run-frequency' value.
        /// </summary>
        /// <remarks>
        /// This is in seconds.
        /// </remarks>
        private static int _runFreqSec = ParameterChromeBrowserAutoInstallRunFrequencySecLimits.DefaultInt;

        #endregion

        #region Fields (static)

        /// <summary>
        /// This is the singleton instance of the <see cref="ChromeBrowserAutoInstall"/> class.
        /// </summary>
        private static ChromeBrowserAutoInstall _instance;

        /// <summary>
        /// This is the lock-object used for the only singleton creation.
        /// </summary>
        private static object _lockObject = new object();

        /// <summary>
        /// This is the <see cref="ConfigParameterContainer"/> for all parameters that are linked to this instance that are also
        /// defined in the node.xml file.  This is used for any access to parameter values such as the dynamic configuration
        /// of this instance.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        /// <summary>
        /// This is the static instance for the last checkpoint time (regardless of success or failure) in UTC.
        /// </summary>
        private static DateTime _lastDownloadCheckpointUtc;

        #endregion

        #region Fields

        /// <summary>
        /// Is true on first iteration of DoWork().
        /// </summary>
        private bool _isFirstIteration = true;

        /// <summary>
        /// This is the timestamp for the last install.
        /// </summary>
        private DateTime _lastInstallTimeUtc;

        /// <summary>
        /// Newest installed version, set by CheckLastInstallTimestamp. It stays null until the
        /// first general check and is compared in ValidateResponseHeaders.
        /// </summary>
        private string _chromeVersionWithLatestTimestamp;
        private object _lockChromeVersionWithLatestTimestamp = new object();

        /// <summary>
        /// Each entry pairs a required version with the matching installed one, or with null; a
        /// null entry marks the general check.
        /// </summary>
        private ConcurrentQueue<Tuple<string, string>> _chromeVersionsToCheckQueue = new ConcurrentQueue<Tuple<string, string>>();

        #endregion

        #region Properties

        /// <summary>
        /// This is the instance of the class (singleton design pattern).
        /// </summary>
        public static ChromeBrowserAutoInstall Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// This is static flag indicating if the 'ChromeBrowserAutoInstall.Instance' is active.  This is useful
        /// for checking even when 'ChromeBrowserAutoInstall.Instance' is null (not configured).
        /// </summary>
        public static bool IsActive
        {
            get
            {
                return _isActive;
            }
            private set
            {
                _isActive = value;
            }
        }

        /// <summary>
        /// This is the timestamp for the last download checkpoint time in UTC.
        /// </summary>
        public static DateTime LastDownloadCheckpointUtc
        {
            get
            {
                return _lastDownloadCheckpointUtc;
            }
            private set
            {
                var utcNow = DateTime.UtcNow;
                // Values later than the current UTC time are ignored and the previous checkpoint
                // is kept. At 12:00, a value of 12:05 leaves the field unchanged. This applies
                // both to configuration loads and to UpdateLastDownloadCheckpointUtc.
                if (utcNow >= value)
                {
                    _lastDownloadCheckpointUtc = value;
                }
            }
        }

        /// <summary>
        /// This is the chrome browser version based on last install timestamp.
        /// </summary>
        public string ChromeVersionWithLatestCreationTimestamp
        {
            get
            {
                lock (_lockChromeVersionWithLatestTimestamp)
                {
                    return _chromeVersionWithLatestTimestamp;
                }
            }
            set
            {
                lock (_lockChromeVersionWithLatestTimestamp)
                {
                    _chromeVersionWithLatestTimestamp = value;
                }
            }
        }

        /// <summary>
        /// This gets the monitor name.
        /// </summary>
        public string MonitorName
        {
            get
            {
                return "chrome-browser-auto-install";
            }
        }

        /// <summary>
        /// This gets the monitor description.
        /// </summary>
        public string MonitorDescription
        {
            get
            {
                return "Displays the most recent historical chrome-browser auto-install data.";
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// This constructor initializes the new instance of the <see cref="ChromeBrowserAutoInstall"/> class.
        /// </summary>
        protected ChromeBrowserAutoInstall()
            : base(CurrentFileVersion, CachedFileName, FileUtility.DirectoryCache, _maxCachedStats)
        {
            // The run frequency is read here and again in Start, so a changed value takes effect
            // on the next Start. The base constructor receives _maxCachedStats by value at
            // construction, and this class does not pass later changes of that field on.
            RunFrequencySec = _runFreqSec;
        }

        #endregion

        #region Methods (enable)

        /// <summary>
        /// This method allows the user to enable the <see cref="ChromeBrowserAutoInstall"/> class.
        /// </summary>
        /// <returns>
        /// This method always returns the 'ChromeBrowserAutoInstall.Instance', even when not set, so be sure to use
        /// the 'ChromeBrowserAutoInstall.IsActive' to determine if the enabled instance has been created.
        /// </returns>
        public static ChromeBrowserAutoInstall Init()
        {
            lock (_lockObject)
            {
                if (_instance == null)
                {
                    // The instance is created and registered with the monitor query even when
                    // IsActive is false; Start, Pause, Resume, Stop and DoWork then do nothing.
                    _instance = new ChromeBrowserAutoInstall();

                    //-------------------------------------------------------
                    // Set the singleton class object for the monitor query.
                    //-------------------------------------------------------

                    MonitorQuerySingleton.Instance.Add(_instance);

                    //------------------------------
                    // Return the instance of this.
                    //------------------------------
                    // - NOTE: If 'IsActive' is false, then this is just a blank shell that must be created for other logic to work
                    //   as expected, but it is not actually used - the 'IsActive' check controls the actual initialization.
                    //------------------------------

                    return _instance;
                }
                else
                {
                    // A second call throws instead of returning the existing instance.
                    throw new InvalidOperationException("The 'ChromeBrowserAutoInstall' has already been initialized!");
                }
            }
        }

        #endregion

        #region Methods (add parameters)

        /// <summary>
        /// This method adds parameters for this instance to the given 'ConfigParameterContainer'.
        /// </summary>
        /// <param name="parameters">
        /// This is the <see cref="ConfigParameterContainer"/> to add parameters to.
        /// </param>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // Save statically for later parameter access.
            _parameters = parameters;

            //-------------------------------------------------------------
            // Add parameters to parameter container.
            //-------------------------------------------------------------

            // Add the 'this' parameter to control dynamic creation/destruction of the instance of this object.
            new BoolConfigParameter(ParameterIsActive, ParameterIsActiveDescription, ParameterIsActiveDefault, ConfigParameter.InputTypes.ReadOnly, isActive => IsActive = isActive).AddTo(parameters);

            //------------------------------------------
            // Add the 'last-download-checkpoint-utc'.
            //------------------------------------------

            var parameterLastDownloadCheckpointUtc = new ConfigParameter(ParameterLastDownloadCheckpointUtc, ParameterLastDownloadCheckpointUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
            parameterLastDownloadCheckpointUtc.OnSetValue += param_OnSetValueLastDownloadCheckpointUtc;
            parameters.Add(parameterLastDownloadCheckpointUtc);

            //---------------------------------
            // Add the 'max-bytes-per-url'.
            //---------------------------------

            var parameterMaxBytesPerUrl = new ConfigParameter(ParameterMaxBytesPerUrl, ParameterMaxBytesPerUrlDescription, ParameterMaxBytesPerUrlLimits);
            parameterMaxBytesPerUrl.OnSetValue += param_OnSetValueMaxBytesPerUrl;
            parameters.Add(parameterMaxBytesPerUrl);

            //-----------------------------
            // Add the 'max-url-time-sec'.
            //-----------------------------

            var parameterMaxUrlTimeSec = new ConfigParameter(ParameterMaxUrlTimeSec, ParameterMaxUrlTimeSecDescription, ParameterMaxUrlTimeSecLimits);
            parameterMaxUrlTimeSec.OnSetValue += param_OnSetValueMaxUrlTimeSec;
            parameters.Add(parameterMaxUrlTimeSec);

            //-----------------------------
            // Add the 'max-tar-time-sec'.
            //-----------------------------

            var parameterMaxTarTimeSec = new ConfigParameter(ParameterMaxTarTimeSec, ParameterMaxTarTimeSecDescription, ParameterMaxTarTimeSecLimits);
            parameterMaxTarTimeSec.OnSetValue += (sender, e) => _maxTarTimeSec = ((ConfigParameter)sender).ValueInt;

            parameters.Add(parameterMaxTarTimeSec);

            //-------------------------------
            // Add the 'max-cached-stats'.
            //-------------------------------

            var parameterMaxCachedStats = new ConfigParameter(ParameterMaxCachedStats, ParameterMaxCachedStatsDescription, ParameterMaxCachedStatsLimits);
            parameterMaxCachedStats.OnSetValue += param_OnSetValueMaxCachedStats;
            parameters.Add(parameterMaxCachedStats);

            //-----------------------------
            // Add the 'run-frequency-sec'.
            //-----------------------------

            var parameterRunFrequencySec = new ConfigParameter(ParameterRunFrequencySec, ParameterRunFrequencySecDescrption, ParameterChromeBrowserAutoInstallRunFrequencySecLimits);
            parameterRunFrequencySec.OnSetValue += param_OnSetValueRunFrequencySec;
            parameters.Add(parameterRunFrequencySec);
        }

        /// <summary>
        /// This method builds the install file name for the given application version.
        /// </summary>
        /// <param name="appVersion">
        /// This is the application version; when null, a wildcard version is used.
        /// </param>
        /// <returns>
        /// This method returns the install file name.
        /// </returns>
        public static string GetInstallFileName(string appVersion)
        {
            // "51.0.2704.103" gives "mivoria_chrome_linux_51.0.2704.103.7z", and null gives
            // "mivoria_chrome_linux_*.*.*.*.7z".
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}.{2}", ApplicationName, appVersion ?? "*.*.*.*", ApplicationExtension);
        }

        #endregion

        #region Methods (events)

        /// <summary>
        /// This is the event called when 'max-bytes-per-url' changes value.
        /// </summary>
        /// <param name="sender">
        /// This is the object instance that raised the event.
        /// </param>
        /// <param name="e">
        /// This is the <see cref="EventArgs"/> for the specified event.
        /// </param>
        private static void param_OnSetValueMaxBytesPerUrl(object sender, EventArgs e)
        {
            _maxBytesPerUrl = ((ConfigParameter)sender).ValueInt;
        }

        /// <summary>
        /// This is the event called when 'max-url-time-sec' changes value.
        /// </summary>
        /// <param name="sender">
        /// This is the object instance that raised the event.
        /// </param>
        /// <param name="e">
        /// This is the <see cref="EventArgs"/> for the specified event.
        /// </param>
        private static void param_OnSetValueMaxUrlTimeSec(object sender, EventArgs e)
        {
            _maxUrlTimeSec = ((ConfigParameter)sender).ValueInt;
        }

        /// <summary>
        /// This is the event called when the 'max-cached-stats' changes value.
        /// </summary>
        /// <param name="sender">
        /// This is the object that called this method.
        /// </param>
        /// <param name="e">
        /// This is the event data.
        /// </param>
        private static void param_OnSetValueMaxCachedStats(object sender, EventArgs e)
        {
            //------------------------------------------------
            // Store the new 'max-cached-stats' for efficency.
            //------------------------------------------------

            _maxCachedStats = ((ConfigParameter)sender).ValueInt;
        }

        /// <summary>
        /// This is the event called when the 'last-download-checkpoint-utc' changes value.
        /// </summary>
        /// <param name="sender">
        /// This is the object that called this method.
        /// </param>
        /// <param name="e">
        /// This is the event data.
        /// </param>
        private static void param_OnSetValueLastDownloadCheckpointUtc(object sender, EventArgs e)
        {
            //------------------------------------------------------------------------------
            // Store the new 'last-download-checkpoint-utc' in the local utility value.
            //------------------------------------------------------------------------------

            LastDownloadCheckpointUtc = ((ConfigParameter)sender).ValueDateTime;
        }

        /// <summary>
        /// This is the event called when the 'run-frequency-sec' changes value.
        /// </summary>
        /// <param name="sender">
        /// This is the object that called this method.
        /// </param>
        /// <param name="e">
        /// This is the event data.
        /// </param>
        private static void param_OnSetValueRunFrequencySec(object sender, EventArgs e)
        {
            //----------------------------------------------
            // Store the new 'run-frequency-sec' in memory.
            //----------------------------------------------

            _runFreqSec = ((ConfigParameter)sender).ValueInt;
        }

        #endregion

        #region Methods

        /// <summary>
        /// This method updates the 'last-download-checkpoint-utc' in both the dynamic config (memory) as well as on disk via
        /// the <see cref="ConfigParameterContainer"/> class.
        /// </summary>
        /// <param name="lastDownloadCheckpointUtc">
        /// This is the new <see cref="DateTime"/> value in UTC for the download checkpoint.
        /// </param>
        private static void UpdateLastDownloadCheckpointUtc(DateTime lastDownloadCheckpointUtc)
        {
            LastDownloadCheckpointUtc = lastDownloadCheckpointUtc;

            // _parameters is assigned in AddParameters, which must run before the first download.
            // This check only covers a container without this parameter.
            if (_parameters[ParameterLastDownloadCheckpointUtc] != null)
            {
                _parameters[ParameterLastDownloadCheckpointUtc].Value = _lastDownloadCheckpointUtc;
            }
        }

        /// <summary>
        /// Validates that the given version is installed on the system.
        /// </summary>
        /// <param name="version">
        /// Version to check for.
        /// </param>
        /// <returns>
        /// Name of chrome directory that is installed that this version is valid.
        /// </returns>
        private static string ValidateChromeDirectory(string version)
        {
            // Only builds "<Chrome program files directory>/<version>"; the caller checks whether
            // it exists.
            var chromeProgramFilesExtractionDir = ChromeBrowserManagerJob.GetChromeProgramFilesDirectory();

            return FileUtility.ConcatenateDirectoryAndFile(chromeProgramFilesExtractionDir, version);
        }

        /// <summary>
        /// Unzips the source file to the output dir.
        /// </summary>
        /// <param name="zipFile">
        /// Zip file to read from.
        /// </param>
        /// <param name="zipEntry">
        /// Zip entry to read from.
        /// </param>
        /// <param name="dirOutput">
        /// Output dir to install to.
        /// </param>
        /// <param name="log">
        /// Logger.
        /// </param>
        /// <param name="totalUnzippedBytes">
        /// Number of Bytes unzipped.  Only valid upon succesful execution of this method call.
        /// </param>
        /// <returns>
        /// Success.
        /// </returns>
        public static bool SaveZipEntryToDisk(ZipFile zipFile, ZipEntry zipEntry, string dirOutput, ILogger log, ref long totalUnzippedBytes)
        {
            var success = true;

            try
            {
                // Zip entry names use '/', which is mapped to the platform separator before
                // joining with dirOutput.
                var fileOut = FileUtility.ConcatenateDirectoryAndFile(dirOutput, zipEntry.Name.Replace('/', Path.DirectorySeparatorChar));
                // The entry is written to a ".tmp" sibling first, so a failure while reading the
                // zip stream leaves no partial file under the final name.
                var fileTmp = fileOut + ".tmp";

                FileUtility.CreateDirectoryFromFileName(fileOut);

                // write to temp before swapping to actual
                using (var fs = new FileStream(fileTmp, FileMode.Create, FileAccess.Write))
                {
                    using (var istm = zipFile.GetInputStream(zipEntry))
                    {
                        istm.CopyTo(fs);
                    }

                    // Assigned, not added: after the call this holds this entry's size only, and
                    // it is unchanged if an exception occurred earlier.
                    totalUnzippedBytes = fs.Length;
                }

                // An existing target file is overwritten.
                FileUtility.Copy(fileTmp, fileOut, true, log);
            }
            catch (Exception ex)
            {
                success = false;
                log?.From(LogLocation).Error(ex);
            }

            return success;
        }

        /// <summary>
        /// Sends one command over a Unix domain socket and returns the reply text. Any error is
        /// logged, not rethrown, and gives an empty string. Messages in both directions are a
        /// 4-byte length prefix followed by the UTF-8 body.
        /// </summary>
        public static string SendPrivilegedCmd(string cmd, ILogger log)
        {
            try
            {
                using (var sc = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP))
                {
                    const string socketFilePath = "/var/run/mivoria/cp_admin.sock";
                    var hervep = new UnixEndPoint(socketFilePath);
                    sc.Connect(hervep);

                    var msgBinary = Encoding.UTF8.GetBytes(cmd);

                    // BitConverter uses the machine's byte order, so the peer must read the prefix
                    // in that same order.
                    var msgLength = BitConverter.GetBytes(msgBinary.Length);

                    sc.SendTimeout = 5000;

                    sc.Send(msgLength);
                    sc.Send(msgBinary);

                    const int bufLength = 100000;
                    sc.ReceiveTimeout = 5000;
                    var buf = new byte[bufLength];
                    // The reply starts with its own 4-byte length; fewer bytes in this first
                    // Receive count as an error.
                    var bytesRead = sc.Receive(buf, 4, SocketFlags.None);

                    if (bytesRead != 4)
                    {
                        throw new InvalidDataException($"expected 4 bytes but got {bytesRead}");
                    }

                    var bytesExpected = BitConverter.ToInt32(buf, 0);
                    // Clamped to 0..100000 so the length never exceeds the buffer. A prefix of -5
                    // becomes 0, and 250000 becomes 100000.
                    bytesExpected = Math.Min(Math.Max(0, bytesExpected), bufLength);


                    bytesRead = sc.Receive(buf);

                    // The body must arrive in this one Receive and match the announced length
                    // exactly; a prefix of 12 needs exactly 12 bytes here.
                    if (bytesExpected != bytesRead)
                    {
                        throw new InvalidDataException($"expected {bytesExpected} bytes but got {bytesRead}");
                    }

                    return Encoding.UTF8.GetString(buf.Take(bytesExpected).ToArray());
                }
            }
            catch (Exception e)
            {
                log?.From(LogLocation).Error(e, "command " + cmd + " may have failed");
            }

            return string.Empty;
        }

        /// <summary>
        /// This method starts, or continues running, the 'this.Thread' object.  If a 'pause' is in effect, then
        /// this method merely resumes the object.  Note that each call to 'Start(...)' implicitly calls 'Resume(...)'.
        /// </summary>
        public override void Start()
        {
            // Start, Pause, Resume and Stop pass through to the base only while active.
            if (_isActive)
            {
                // Store the run-frequency.
                RunFrequencySec = _runFreqSec;

                base.Start();
            }
        }

        /// <summary>
        /// This method pauses the 'this.Thread' object if it is already running.
        /// </summary>
        public override void Pause()
        {
            if (_isActive)
            {
                // Pause it.
                base.Pause();
            }
        }

        /// <summary>
        /// This method resumes the 'this.Thread' object if it is already running and paused.  If it is
        /// already running and not paused, nothing is done.
        /// </summary>
        public override void Resume()
        {
            if (_isActive)
            {
                // Call base to resume, if paused.
                base.Resume();
            }
        }

        /// <summary>
        /// This method stops the 'this.Thread' object if it is already running.
        /// </summary>
        /// <param name="timeoutMSec">
        /// This is the timeout in milliseconds to wait for a thread to end before aborting.
        /// </param>
        public override void Stop(int timeoutMSec)
        {
            if (_isActive)
            {
                // Stop it.
                base.Stop(timeoutMSec);
            }
        }

        /// <summary>
        /// This method contains the <see cref="ChromeBrowserAutoInstall"/> implementation logic for thread execution.  Here
        /// is where user/custom code would go.
        /// </summary>
        /// <returns>
        /// This method returns true upon success, otherwise it returns false.
        /// </returns>
        public override bool DoWork()
        {
            // Default to no error caught.
            var success = true;

            // Set class-level logging.
            var log = this.Log;

            //--------------------------
            // Was this synth enabled?
            //--------------------------

            if (IsActive)
            {
                try
                {
                    // Resume runs only on the first DoWork, and the flag is cleared before it. An
                    // exception during resume also skips this run's version check, and the resume
                    // is not retried.
                    if (_isFirstIteration)
                    {
                        _isFirstIteration = false;
                        // Is a chrome browser package downloaded but not un-tar'd/installed due to a restart before the install could be completed?
                        var isPendingInstalled = this.CheckForPendingChromeInstallation();
                        if (isPendingInstalled != null)
                        {
                            var chromePendingInstallVersion = isPendingInstalled.Item1;
                            if (log != null)
                            {
                                log.From(LogLocation).Info("pending Chrome " + chromePendingInstallVersion + " installation detected, resuming installation");
                            }
                            // The pending archive's file name and creation time decide which
                            // archive is unpacked and the timestamp given to the version folder.
                            UnarchivePendingChromePackageAndInstall(isPendingInstalled.Item2, chromePendingInstallVersion);
                        }
                    }

                    // True for queued required versions and false for the general check below.
                    var isExactVersionStampCheck = true;

                    var chromeVersionToCheckTup = GetNextChromeVersionToCheck();
                    if (chromeVersionToCheckTup == null)
                    {
                        // Refreshes the newest installed version and _lastInstallTimeUtc before
                        // each general check.
                        CheckLastInstallTimestamp();
                        chromeVersionToCheckTup = new Tuple<string, string>(null, ChromeVersionWithLatestCreationTimestamp ?? "0.0.0.0");
                        isExactVersionStampCheck = false;
                    }
                    else
                    {
                        if (log != null)
                        {
                            log.From(LogLocation).Info("checking for any avaliable updates to Chrome version " + (chromeVersionToCheckTup.Item2 ?? chromeVersionToCheckTup.Item1));
                        }
                    }

                    DownloadChromeAndInstall(chromeVersionToCheckTup, isExactVersionStampCheck);
                }
                catch (Exception ex)
                {
                    // The dequeued entry is not put back, so the next run moves on to the
                    // following entry.
                    success = false;
                    if (log != null)
                    {
                        log.From(LogLocation).Warn(ex);
                    }
                }
            }

            return success;
        }

        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            //------------------------------
            // Create the web-page results.
            //------------------------------

            var writer = new HtmlWriter();

            //-----------------------------------------
            // By default, we always use HTML format.
            //-----------------------------------------

            var format = MonitorFormat.Html;

            writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, this.MonitorName));

            //-----------------------------------
            // Write monitor data to the writer.
            //-----------------------------------

            var countStats = this.Count;

            writer.Table();
            writer.TableKeyValueHeader();
            writer.TableKeyValueRecord("Count-Stats", "" + countStats.ToString("n0", CultureInfo.InvariantCulture));
            writer.TableEnd().Hr(2);

            // The detail records are written only when at least one stats entry exists.
            if (0 < countStats)
            {
                writer.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, this._listData));
            }

            //---------------------
            // Finish formatting.
            //---------------------

            writer.BodyEndHtmlEnd();

            //------------------------------
            // Return the web page results.
            //------------------------------

            return writer.ToString();
        }

        private Tuple<string, string> CheckForPendingChromeInstallation()
        {
            DateTime utcLastChanged;

            string pendingChromeArchiveFilename = null;
            var mostRecentChromePackageDownloadVersionStr = ChromeBrowserManagerJob.GetMostRecentDownloadedChromeVersion(out utcLastChanged, out pendingChromeArchiveFilename, isPending: true, tempPendingInstallDir: PendingInstallTempDirectory);
            if (mostRecentChromePackageDownloadVersionStr == null)
            {
                return null;
            }

            return Tuple.Create(mostRecentChromePackageDownloadVersionStr, pendingChromeArchiveFilename);
        }

        private bool CheckLastInstallTimestamp()
        {
            string _;

            // _lastInstallTimeUtc stays DateTime.MinValue when no installed version is found.
            this.ChromeVersionWithLatestCreationTimestamp = ChromeBrowserManagerJob.GetMostRecentDownloadedChromeVersion(out _lastInstallTimeUtc, out _);

            return !_lastInstallTimeUtc.Equals(DateTime.MinValue);
        }

        private static Tuple<string, WebHeaderCollection> DownloadBytes(string url, string file, long maxBytes, int maxSeconds, Func<string, string, bool> fnNoUpdatesAvailableCallback,  params Tuple<string, string>[] headers)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Method = "GET";
            // The request timeout and the overall task timeout both come from maxSeconds; 900
            // gives 900,000 ms. Each single Read is further limited to MaxReadTime seconds.
            webRequest.Timeout = 1000 * maxSeconds;
            WebHeaderCollection responseHdrs = null;

            if (headers != null)
            {
                Array.ForEach(headers, (hdr) =>
                {
                    webRequest.Headers.Add(hdr.Item1, hdr.Item2);
                });
            }

            // responseHdrs is assigned inside this delegate and stays null when GetResponse fails.
            // The caller throws on a non-empty error before it reads the headers.
            Func<CancellationToken, string> funcWebRequest = ct =>
            {
                var validationError = string.Empty;

                try
                {
                    // Send the request and wait for the response
                    using (var response = (HttpWebResponse) webRequest.GetResponse())
                    {
                        // Store the response-headers.
                        responseHdrs = response.Headers;

                        var responseVersionStampStr = responseHdrs.Get("version");
                        var responseTimeStampStr = responseHdrs.Get("timestamp");

                        // If we have no effective change to the application version and timestamp then just do not update the new file.
                        if (fnNoUpdatesAvailableCallback.Invoke(responseVersionStampStr, responseTimeStampStr))
                        {
                            // Returned before the response stream is read or the output file is
                            // created. The caller turns this text into the exception that its
                            // catch treats as "nothing new".
                            return AppUnchanged;
                        }

                        using (var src = response.GetResponseStream())
                        {
                            using (var dest = File.Create(file))
                            {
                                // Only wait MaxReadTime seconds for a '.Read()' to complete instead of using an infinite timeout.
                                src.ReadTimeout = MaxReadTime * 1000;

                                var bytesRead = (long) 0;
                                var buffer = new byte[SockReadSize];

                                ct.ThrowIfCancellationRequested();
                                int len;
                                while ((len = src.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    ct.ThrowIfCancellationRequested();

                                    bytesRead += len;
                                    // The count is compared before writing, so the chunk that
                                    // crosses maxBytes is never written. With a limit of
                                    // 75,000,000, a read that takes the total from 74,999,000 to
                                    // 75,003,096 stops the copy and returns the limit message.
                                    if (bytesRead > maxBytes)
                                    {
                                        validationError = string.Format(CultureInfo.InvariantCulture, "byte limits exceeded {0} > {1}", bytesRead, maxBytes);
                                        break;
                                    }

                                    dest.Write(buffer, 0, len);
                                    ct.ThrowIfCancellationRequested();
                                }
                            }
                        }
                    }
                }
                catch (TimeoutException)
                {
                    validationError = string.Format(CultureInfo.InvariantCulture, "file download exceeded timeout value {0}", maxSeconds);
                }
                catch (AggregateException exAgg)
                {
                    var dumpStackTrace = new StringBuilder();

                    try
                    {
                        foreach (var ex in exAgg.Flatten().InnerExceptions)
                        {
                            dumpStackTrace.AppendLine("AggregateException.InnerExceptions: " + ex.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        dumpStackTrace.AppendLine("Additional exception processing AggregateException's InnerExceptions. " + ex.Message.ToString());
                    }

                    validationError = dumpStackTrace.ToString();
                }
                catch (WebException webEx)
                {
                    validationError = "Call to GetResponse in ChromeBrowserAutoInstall.DownloadBytes threw exception WebException: " + webEx.Message;
                }
                catch (Exception ex)
                {
                    validationError = "ChromeBrowserAutoInstall threw exception: " + ex.GetType().FullName + ": " + ex.Message + ":";
                }

                // An empty string means the download finished within its limits. Any other text is
                // an error, including the limit and timeout messages and the exception texts
                // above.
                return validationError;
            };

            var tokenSource = new CancellationTokenSource();
            var errMsg = TaskUtility.TaskWithTimeout(funcWebRequest, 1000*maxSeconds, tokenSource, false);

            return Tuple.Create(errMsg, responseHdrs);
        }

        private bool DownloadChromeAndInstall(Tuple<string, string> chromeVersionToCheck, bool isExactVersion)
        {
            //-------------------------------------------------
            // Return if there is no publishing-server URL.
            //-------------------------------------------------

            var publishingServerUrl = AutoInstall.PublishingServerUrl;
            // With no server configured, the method returns before the try block, so neither the
            // checkpoint nor the stats are touched.
            if (publishingServerUrl == null)
            {
                return false;
            }

            // Initialize the return value.
            var installSucceeded = false;

            FileInfo fileInfo;
            var bytesDownloaded = (long) 0;

            // The cast yields null when Log is not a Logger; later uses go through "?." or the
            // LoggerTimer.
            var log = this.Log as Logger;

            var tmpFileDownload = string.Empty;
            var urlStr = (string)null;

            //-----------------------------------------------
            // Must use timer to capture any exception size.
            //-----------------------------------------------

            var logTimer = new LoggerTimer(log);
            // Empty means no detail yet. The catch uses this to decide whether to log a warning
            // and whether to fill in the exception text.
            var statsErrorDetail = string.Empty;
            var chromeArchiveLocation = string.Empty;
            // Stays empty until the pending path is known, and the cleanup in finally checks its
            // length, so a failure before that point deletes nothing.
            var installTempDir = string.Empty;

            try
            {
                #region Build the parameterized URL.

                string currentVersion, currentStampStr;
                string versionSpecificityParams;

                // Exact check: "vod" carries the required version and "v" the installed one, if
                // any, as in "vod=51&v=51.0.2704.103". With nothing installed, only "vod=51" is
                // sent.
                if (isExactVersion)
                {
                    currentVersion = chromeVersionToCheck.Item2 ?? chromeVersionToCheck.Item1;

                    versionSpecificityParams = string.Format(CultureInfo.InvariantCulture, "{0}={1}", "vod", chromeVersionToCheck.Item1);
                    if (chromeVersionToCheck.Item2 != null)
                    {
                        versionSpecificityParams = string.Format(CultureInfo.InvariantCulture, "{0}&{1}={2}", versionSpecificityParams, "v", chromeVersionToCheck.Item2);
                    }


                }
                else
                {
                    currentVersion = chromeVersionToCheck.Item2;
                    versionSpecificityParams = string.Format(CultureInfo.InvariantCulture, "{0}={1}", "v", currentVersion);
                }

                // Exact checks send the MinValue timestamp, so the request is not tied to the last
                // install time; general checks send the last install time. The query then reads
                // "?a=mivoria_chrome_linux&<version params>&t=<stamp>&e=7z".
                currentStampStr = DateTimeUtility.GetString(isExactVersion ? DateTime.MinValue : _lastInstallTimeUtc, DateTimeUtility.Format.YearMonthDayHourMinuteSec);

                // Use the 'publishingServerUrl' to query for any new packages.
                urlStr = string.Format(CultureInfo.InvariantCulture, "{0}?{1}={2}&{3}&{4}={5}&{6}={7}", publishingServerUrl, "a", ApplicationName, versionSpecificityParams, "t", currentStampStr, "e", ApplicationExtension);

                // Create the encrypted header identifier for backend servers.
                var encryptedHeaderStr = HttpHeaderUtility.CreateSimpleEncryptedHeaderMachineIdentifier(includeTimeAndTag: true) + HttpHeaderUtility.CreateSimpleEncryptedHeaderMACAddressIdentifier();

                // The header text is split into lines, and each line is split at its colons. Every
                // line needs at least one colon, and only the text between the first and second
                // colon is used as the value.
                var encryptedHeaders = encryptedHeaderStr.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                var encryptedHeaderTuples = new System.Collections.Generic.List<Tuple<string, string>>();

                Array.ForEach(encryptedHeaders, hdrPair =>
                {
                    var hdrPairTokens = hdrPair.Split(':');
                    encryptedHeaderTuples.Add(Tuple.Create(hdrPairTokens[0].Trim(), hdrPairTokens[1].Trim()));
                });

                #endregion

                // Returns true when the response carries no version and timestamp, or the same ones as requested.
                Func<string, string, bool> fnValidationPreWriteToFile = (vers, tstamp) =>
                {
                    // When this returns true, DownloadBytes returns AppUnchanged before the output
                    // file is created. For exact checks currentStampStr is built from
                    // DateTime.MinValue, so the timestamp half only matches when the server echoes
                    // that same text.
                    return (vers == null && tstamp == null) || (vers == currentVersion && tstamp == currentStampStr);
                };

                #region Download the file.

                // Create a temp file in the same format.
                try
                {
                    // Create a similar nomenclature file stem to the source temp path for the temp file for each download.
                    tmpFileDownload = Path.GetTempPath() + "cpsns_" + Path.GetRandomFileName();
                }
                catch (Exception ex)
                {
                    log?.From(LogLocation).Warn("Write chrome temporary file to current folder due to the error: " + ex.Message);
                    // The fallback is a relative name, so the file lands in the process's current
                    // directory.
                    tmpFileDownload = Path.GetRandomFileName();
                }

                var responseHdrTup = DownloadBytes(urlStr, tmpFileDownload, _maxBytesPerUrl, _maxUrlTimeSec, fnValidationPreWriteToFile, encryptedHeaderTuples.ToArray());

                // If the call threw an exception it shows up here instead.
                var validationResult = responseHdrTup.Item1;
                if (validationResult.Length > 0)
                {
                    // Every non-empty result from DownloadBytes becomes this exception type,
                    // including the AppUnchanged text. The one-argument constructor takes the text
                    // as the parameter name, and Message still contains it. The catch below
                    // recognises the unchanged case by this type plus
                    // Message.Contains(AppUnchanged), so changing either the type or the constant
                    // stops that no-op case from being recognised.
                    throw new ArgumentOutOfRangeException(validationResult);
                }

                // To determine if a new version of the Chrome browser package was downloaded, only compare the response headers from
                // the publishing-server to avoid any issues with certain download configurations on the endpoint, such as an HTTP-PROXY
                // performing some kind of correction to the download outside of the knowledge of this downloading service, causing false
                // positive checks.
                var responseHeaders  = responseHdrTup.Item2;
                // The validation text goes into statsErrorDetail before the throw below, so the
                // catch keeps it as the stats status instead of the exception text.
                var responseHdrValidationResult = this.ValidateResponseHeaders(responseHeaders, isExactVersion);
                var responseVersionStampStr = responseHdrValidationResult.Item1;
                statsErrorDetail = responseHdrValidationResult.Item2;
                var downloadTimestampUtc = responseHdrValidationResult.Item3;

                if (!string.IsNullOrEmpty(statsErrorDetail))
                {
                    throw new InvalidOperationException(statsErrorDetail);
                }

                // It is important that some validation was found to protect for bogus responses or race conditions with endpoints downloading against this to early.
                if (downloadTimestampUtc == DateTime.MinValue)
                {
                    throw new ArgumentOutOfRangeException("timestamp is min value, download has failed");
                }

                // Set the creation-time with what the response-header said.
                fileInfo = new FileInfo(tmpFileDownload);
                // The downloaded copy carries the server's timestamp rather than the local
                // download time.
                fileInfo.CreationTimeUtc = downloadTimestampUtc;
                fileInfo.LastWriteTimeUtc = downloadTimestampUtc;
                bytesDownloaded = fileInfo.Length;

                #endregion

                #region Install the server re-directed publishing server file.

                // Determine the install file version first for comparison with the current file version.
                var chromePublishedInstallFilename = GetInstallFileName(responseVersionStampStr);

                // Generate an appropriate temp directory.

                installTempDir = ChromeBrowserManagerJob.GetChromeProgramFilesDirectory();
                // This is the same directory name that CheckForPendingChromeInstallation passes on
                // the first run. A package copied here but not installed before a restart is
                // therefore resumed by the next DoWork.
                installTempDir = FileUtility.ConcatenateDirectoryAndFile(installTempDir, PendingInstallTempDirectory);

                // Check for a leftover clean-up from last endpoint restart.
                if (Directory.Exists(installTempDir))
                {
                    // It's probably safer to rename this directory to a "leftover" folder vs. not rename the directory and have the below file copy routine just
                    // overwrite files if they exist in both directories.  This allows for a full clean environment each time this monitor installs a Chrome version.
                    try
                    {
                        // Moving the leftover aside gives each install an empty pending directory
                        // instead of mixing files from two packages. The FileTimeUtc suffix makes
                        // every leftover name unique. If the move fails, nothing is installed this
                        // run, but the finally block still runs.
                        Directory.Move(installTempDir, installTempDir + "_LEFTOVER_PENDING_" + DateTime.Now.ToFileTimeUtc());
                    }
                    catch (Exception ex)
                    {
                        log?.From(LogLocation).Info(ex, "Unable to move an existing folder at " + installTempDir + ", and therefore cannot extract Chrome securely.");
                        return false;
                    }
                }

                Directory.CreateDirectory(installTempDir);

                // Set the temp-directory attribute to what the response-header said.
                var di = new DirectoryInfo(installTempDir);
                di.CreationTimeUtc = downloadTimestampUtc;
                di.LastWriteTimeUtc = downloadTimestampUtc;

                // Need to copy additionally rename the temp output file to the installation path with a version name.
                chromeArchiveLocation = FileUtility.ConcatenateDirectoryAndFile(installTempDir, chromePublishedInstallFilename);

                FileUtility.Copy(tmpFileDownload, chromeArchiveLocation, overwrite: true, logger: log);

                // Stats are added before unarchiving, so a failed install still leaves a stats
                // record.
                var pendingChromePackageArchiveFileNameDynamic = chromeArchiveLocation;

                // Collect for stats.
                this.AddStats(pendingChromePackageArchiveFileNameDynamic);

                // Combine:
                //      1. Unarchive the package contents to a temp destination on disk.
                //      2. Extract the contained tar package into the temp destination.
                //      3. Overwrite the existing directory (if any) allowing for downgrading of Chrome versions based off the configuration of the chrome versions server portal (Publishing Server Url).
                this.UnarchivePendingChromePackageAndInstall(pendingChromePackageArchiveFileNameDynamic, responseVersionStampStr);

                // Only the general check writes the latest-version value here; exact checks may
                // install older versions.
                if (!isExactVersion)
                {
                    this.ChromeVersionWithLatestCreationTimestamp = currentVersion;
                }

                // This install was successful.
                installSucceeded = true;

                #endregion

                #region Set the detailed log data.

                // Read the version from the response headers.
                responseVersionStampStr = responseHeaders["version"];

                // Get the downloaded file summary data.
                if (responseVersionStampStr == null)
                {
                    logTimer.Level = LoggerLevel.Info;
                    statsErrorDetail = "No response data was found in the publishing-server response.";
                }
                else
                {
                    logTimer.Level = LoggerLevel.Debug;
                    statsErrorDetail = string.Format(CultureInfo.InvariantCulture, "new-version={0}, bytes={1}", responseVersionStampStr, bytesDownloaded);
                }

                #endregion
            }
            catch (Exception ex)
            {
                // True when no detail text was set before the throw, meaning the failure happened
                // before or outside header validation. When ValidateResponseHeaders did set a
                // detail, such as "matches the currently installed version", that text is kept as
                // the stats status and no warning is logged.
                bool exceptionMatchesNoopIndicator = (statsErrorDetail == null || statsErrorDetail.Length == 0);

                // The unchanged case is an ArgumentOutOfRangeException whose message carries
                // AppUnchanged. Every other exception counts as a real failure and raises the
                // timer level to Info.
                if (!(ex is ArgumentOutOfRangeException) || !ex.Message.Contains(AppUnchanged))
                {
                    if (exceptionMatchesNoopIndicator)
                    {
                        log?.From(LogLocation).Warn(ex);
                    }

                    // Something bad happened in out internal processing (not during a processing error while doing a download).
                    logTimer.Level = LoggerLevel.Info;

                    if (exceptionMatchesNoopIndicator)
                    {
                        statsErrorDetail = string.Format(CultureInfo.InvariantCulture, "{0} - {1}", ex.GetType().Name, ex.Message);
                    }
                }
                else
                {
                    // Install/update was successful the version on the publishing-service matched the installed version.
                    statsErrorDetail = exceptionMatchesNoopIndicator ? AppUnchanged : statsErrorDetail;
                }
            }
            finally
            {
                // Remove the temp file.
                FileUtility.DeleteSafe(tmpFileDownload, log, LoggerLevel.Info);

                // Set the error detail when everything worked out to be OK.
                logTimer.Suffix = string.Format(CultureInfo.InvariantCulture, "status=\"{0}\", url=\"{1}\"", statsErrorDetail, urlStr);
                logTimer.Counter = (installSucceeded ? 1 : 0);
                // The counter is 1 only for a completed install; unchanged and failed checks count
                // 0. The checkpoint update below runs on every path that enters the try, with the
                // timer's start time.
                logTimer.Stop(LogLocation, "DownloadChromeAndInstall");

                // Update the download timestamp regardless of success or failure.
                UpdateLastDownloadCheckpointUtc(logTimer.UtcStartTime);

                // Clean-up temp installation directory.
                if ((installTempDir.Length > 0) && Directory.Exists(installTempDir))
                {
                    // The pending directory still exists only when the install did not reach the
                    // final move; after success it has become the version folder.
                    DirectoryUtility.ForceDeleteDirectory(installTempDir, true, null);
                }
            }

            return installSucceeded;
        }

        /// <summary>
        /// Gets the Chrome versions required by the dynamic configuration, paired with the matching installed versions.
        /// </summary>
        /// <returns>
        /// Pair where 
        /// .Item1 - required chrome version,
        /// .Item2 - installed chrome version, or null if none is installed
        /// </returns>
        private IEnumerable<Tuple<string, string>> GetCombinedChromeRequiredAndInstalledVersionsList()
        {
            IEnumerable<Tuple<string, string>> chromeVersionPairs = null;

            IDictionary<string, string> chromeInstalledVersionPairs = ChromeBrowserManagerJob.GetListChromeVersionsToUse();
            var installedVersions = chromeInstalledVersionPairs != null
                ? chromeInstalledVersionPairs.Keys.OrderByDescending(ver_ =>
                {
                    var vn = ver_.Split('.').Select(str_ => Convert.ToInt32(str_).ToString("D8")).Aggregate((vn1_, vn2_) => vn1_ + "." + vn2_);

                    return vn;}).ToList()
                : null;

            var hasInstalledVersions = installedVersions != null ? installedVersions.Any() : false;

            //--------------------------
            // Get dynamic config data.
            //--------------------------

            var chromeRequiredVersions = this.GetRequiredChromeVersionsListsFromDynamicConfig();

            // Without required versions the result is null even when versions are installed, so a
            // round holds only the general check.
            if (chromeRequiredVersions != null && hasInstalledVersions)
            {
                // We have config versions and installed versions, so merge them.
                var installedVersionPairs = new List<Tuple<string, string>>();

                foreach (var chromeRequiredVersion in chromeRequiredVersions)
                {
                    var majorVersionComponent = chromeRequiredVersion + ".";
                    // installedVersions is sorted newest first, so the highest installed version
                    // in the required line is the one chosen. The trailing dot keeps "5" from
                    // matching "51.0.2704.103". The result is null when nothing installed matches,
                    // and the queued entry then asks the server for that version with no installed
                    // version attached.
                    var installedVersion = installedVersions.Where(installedVersion_ => installedVersion_.StartsWith(majorVersionComponent)).FirstOrDefault();
                    installedVersionPairs.Add(new Tuple<string, string>(chromeRequiredVersion, installedVersion));
                }

                chromeVersionPairs = installedVersionPairs;
            }
            else if (chromeRequiredVersions != null)
            {
                // We have no installed chrome versions, only config versions, so place them all together.
                chromeVersionPairs = chromeRequiredVersions.Select(reqVer_ => new Tuple<string, string>(reqVer_, null));
            }

            // Log issues.
            if (Log != null && chromeVersionPairs != null && chromeVersionPairs.Any())
            {
                // Just log any packages that need an install.
                var chromeInstallVersionOnlyPairs = chromeVersionPairs.Where(versionPair => versionPair.Item2 == null).Select(versionPair => versionPair.Item1);

                if (chromeInstallVersionOnlyPairs.Any())
                {
                    var installRequired = chromeInstallVersionOnlyPairs.Aggregate((v1_, v2_) => v1_ + ", " + v2_);

                    Log?.From(LogLocation).Info("missing required Chrome versions: " + installRequired + " - checking for download and install");
                }
            }

            return chromeVersionPairs;
        }

        /// <summary>
        /// Dequeue the next chrome version to check for updates in the publishing server.
        /// </summary>
        /// <returns>
        /// Required chrome version and installed version in the tuple Item1 and Item2 respectivley.
        /// </returns>
        /// <remarks>
        /// This version checker will cause either 1 of, OR 2 of the following, to occur in an automated round robin fashion at configurable intervals:
        ///
        ///     1. New "exact" chrome updates that the endpoint needs to support.  Once this portion is satisifed, then item #2 below kicks in.
        ///     2. Periodic checks for new/update chrome versions supported by the publishing server.
        ///
        /// </remarks>
        private Tuple<string, string> GetNextChromeVersionToCheck()
        {
            Tuple<string, string> chromeVersionTuple;

            if (_chromeVersionsToCheckQueue.IsEmpty)
            {
                // Add the combined entries.
                var chromeVersionsCombinedRequiredAndInstalledList = this.GetCombinedChromeRequiredAndInstalledVersionsList();

                // The queue is rebuilt only when it is empty, and each DoWork call takes one
                // entry, so required versions are checked one per run in round-robin order. With
                // required versions "51" and "60" the runs go ("51", installed), then ("60",
                // installed), then the general check, and then the list is rebuilt.
                _chromeVersionsToCheckQueue = chromeVersionsCombinedRequiredAndInstalledList != null ? new ConcurrentQueue<Tuple<string, string>>(chromeVersionsCombinedRequiredAndInstalledList) : new ConcurrentQueue<Tuple<string, string>>();

                // Add the 'check for a newer version' entry.
                _chromeVersionsToCheckQueue.Enqueue(null);
            }

            // The null entry enqueued last is a sentinel; ConcurrentQueue accepts null items.
            // DoWork treats a null tuple as the general newer-version check. An empty queue also
            // returns null, which leads to the same check.
            if (!_chromeVersionsToCheckQueue.TryDequeue(out chromeVersionTuple))
            {
                return null;
            }

            return chromeVersionTuple;
        }

        /// <summary>
        /// Parses out versions from the Dynamic Configuration.
        /// </summary>
        /// <returns>
        /// Returns a list of versions.
        /// </returns>
        private IReadOnlyList<string> GetRequiredChromeVersionsListsFromDynamicConfig()
        {
            IReadOnlyList<string> chromeRequiredVersionsList = null;

            //--------------------------------------
            // Grab the last dynamic node-config.
            //--------------------------------------

            var configDataCurrent = SyntheticNodeConfigurationJob.ConfigurationDataCurrent;

            // Check if we have a configuration.
            SyntheticNodeConfigurationApplicationTypeVersionsData applicationVersionData = null;
            // success is a nullable bool and is null when there is no configuration or no
            // dictionary. The "== true" test treats that as not found.
            var success = configDataCurrent?.DictionaryApplicationTypeVersionsConfig?.TryGetValue(AvailableApplicationType.MivoriaChromeLinux, out applicationVersionData);
            if (success == true && applicationVersionData != null)
            {
                // Enumerate the application version data just to be sure.
                var dictionaryVersionTypeConfig = applicationVersionData.DictionaryVersionTypeConfig;
                var chromeVersions = new List<string>();

                List<string> chromeVersionsTmp = null;

                // Retrieve the look-up based on primary, secondary, and tertiary types.
                if (dictionaryVersionTypeConfig.TryGetValue(AvailableApplicationVersionType.MivoriaChromePrimary, out chromeVersionsTmp))
                {
                    // The order is primary, secondary, tertiary. Duplicates are kept, so a version
                    // listed twice is checked twice per round.
                    chromeVersions.AddRange(chromeVersionsTmp);
                }

                chromeVersionsTmp = null;
                if (dictionaryVersionTypeConfig.TryGetValue(AvailableApplicationVersionType.MivoriaChromeSecondary, out chromeVersionsTmp))
                {
                    chromeVersions.AddRange(chromeVersionsTmp);
                }

                chromeVersionsTmp = null;
                if (dictionaryVersionTypeConfig.TryGetValue(AvailableApplicationVersionType.MivoriaChromeTertiary, out chromeVersionsTmp))
                {
                    chromeVersions.AddRange(chromeVersionsTmp);
                }

                // An empty list becomes null, which the caller treats as having no required
                // versions.
                chromeRequiredVersionsList = chromeVersions.Count > 0 ? chromeVersions : null;
            }

            return chromeRequiredVersionsList;
        }

        /// <summary>
        /// Validate response headers.
        /// </summary>
        /// <param name="responseHeaders">
        /// Reponse headers from HTTP.
        /// </param>
        /// <param name="isExactVersion">
        /// An exact version was asked for; its timestamp may be older than the last install.
        /// </param>
        /// <returns>
        /// Item1 version, Item2 - Validation errors (if not an empty sting validation is NOT successful), Item3 - Utc timestamp of archive download/creation.
        /// </returns>
        private Tuple<string, string, DateTime> ValidateResponseHeaders(WebHeaderCollection responseHeaders, bool isExactVersion)
        {
            // Checks run in order and the first failure wins: missing version, missing timestamp,
            // version format, same as the newest installed version, not newer than the last
            // install.
            string responseTimeStampStr = responseHeaders.Get("timestamp"), responseVersionStampStr = responseHeaders.Get("version");
            string validation = null;
            // A missing or empty timestamp maps to MinValue, which the second check reports.
            var downloadTimestampUtc = string.IsNullOrEmpty(responseTimeStampStr) ? DateTime.MinValue : DateTimeUtility.ConvertStringToDateTimeUtc(responseTimeStampStr);

            if (string.IsNullOrEmpty(responseVersionStampStr))
            {
                validation = "No version was found in the publishing-server response.";
            }
            else if (downloadTimestampUtc.Equals(DateTime.MinValue))
            {
                validation = "No timestamp was found in the publishing-server response.";
            }
            else if (!RegexVersion.Match(responseVersionStampStr).Success && !RegexVersionMore.Match(responseVersionStampStr).Success)
            {
                // Only the leading four numeric parts must be present; text after them is not
                // checked, so "51.34.56.0.123" passes.
                validation = string.Format(CultureInfo.InvariantCulture, "An invalid version was detected \"{0}\".", responseVersionStampStr);
            }
            // Chrome official versions always have 4 digits in official format, this logic allows for this format for example "51.34.56.0.123" what we are materially looking for here
            // is "51.34.56.0". Other implicit formats are ok to, but my not have the exact same code path as the official format.
            else if (responseVersionStampStr.Equals(ChromeVersionWithLatestCreationTimestamp))
            {
                // This also applies to exact checks, so a requested version equal to the newest
                // installed one is reported here instead of being installed.
                validation = string.Format(CultureInfo.InvariantCulture, "The version returned by the publishing-server \"{0}\" matches the currently installed version.", responseVersionStampStr);
            }
            else if (!isExactVersion && downloadTimestampUtc <= _lastInstallTimeUtc)
            {
                // Only general checks require a newer timestamp; an exact request may return a
                // package older than the last install.
                const DateTimeUtility.Format fileTagTimeFormat = DateTimeUtility.Format.YearMonthDayHourMinuteSec;

                validation = string.Format(CultureInfo.InvariantCulture, "The timestamp returned by the publishing-server '{0}' was not more recent than the current install timestamp '{1}'.", DateTimeUtility.GetString(downloadTimestampUtc, fileTagTimeFormat), DateTimeUtility.GetString(_lastInstallTimeUtc, fileTagTimeFormat));
            }

            return Tuple.Create(responseVersionStampStr, validation, downloadTimestampUtc);
        }

        /// <summary>
        /// Unarchive the contents of a package and create an install directory.
        /// </summary>
        /// <param name="chromeArchiveFilename">
        /// Archive file to unzip.
        /// </param>
        /// <param name="chromeVersion">
        /// Chrome version to setup into the correct program file directory.
        /// </param>
        private void UnarchivePendingChromePackageAndInstall(string chromeArchiveFilename, string chromeVersion)
        {
            //---------------------------------
            // Setup stats; must use a timer.
            //---------------------------------

            var totalUnzippedBytes = (long) 0;

            var loggerTimer = new LoggerTimer(this.Log);
            var logger = this.Log;

            var chromeArchiveFileInfo = new FileInfo(chromeArchiveFilename);
            var utcLastChanged = chromeArchiveFileInfo.CreationTimeUtc;

            string pendingChromeArchiveFilenameDirAbsPath = chromeArchiveFileInfo.DirectoryName;

            #region SharpCompress extraction

            SharpCompress.Common.ExtractionOptions opts;
            
            opts = new ExtractionOptions(true, true);
            

            // Read the contents of the downloaded package.
            using (var archive = ArchiveFactory.OpenArchive(chromeArchiveFilename, new ReaderOptions()))
            {
                foreach (var entry in archive.Entries)
                {
                    entry.WriteToDirectory(pendingChromeArchiveFilenameDirAbsPath, opts);
                    totalUnzippedBytes += entry.Size;
                }
            }

            #endregion

            // Relies on the archive name ending in ".7z" as built by GetInstallFileName. For
            // example, "mivoria_chrome_linux_51.0.2704.103.7z" is expected to yield
            // "mivoria_chrome_linux_51.0.2704.103.tar" in the same directory after the 7z
            // extraction above.
            var tarFilePath = chromeArchiveFilename.Replace(".7z", ".tar");
            ProcessStartInfo tarProcessStartInfo = new ProcessStartInfo();

            // based on https://github.com/mono/mono/blob/c477377132061e7dd6dee6b1b40f17e94222cad4/mcs/class/Mono.Posix/Mono.Unix.Native/Syscall.cs#L1414
            const Mono.Unix.Native.FilePermissions mask = Mono.Unix.Native.FilePermissions.S_IWGRP | Mono.Unix.Native.FilePermissions.S_IWOTH;
            // umask applies to the whole process. While it is set, files created by any thread of
            // this process lose group and other write permission, and so do files created by the
            // tar child, which inherits it. The previous mask is restored in finally whether
            // extraction succeeds or throws.
            Mono.Unix.Native.FilePermissions oldmask = Mono.Unix.Native.Syscall.umask(mask);

            try
            {
                tarProcessStartInfo.UseShellExecute = false;
                tarProcessStartInfo.RedirectStandardError = true;
                // tar unpacks into the same pending directory that holds the archive, so
                // everything for this version ends up in one directory before the final move.
                tarProcessStartInfo.Arguments = string.Format(CultureInfo.InvariantCulture, "xf \"{0}\" -C \"{1}\"", tarFilePath, pendingChromeArchiveFilenameDirAbsPath);
                tarProcessStartInfo.FileName = @"/bin/tar";
                using (var unTarProcess = Process.Start(tarProcessStartInfo))
                {
                    // _maxTarTimeSec is in seconds; 120 gives 120,000 ms. On timeout the process
                    // is killed and the method throws.
                    var isFinished = unTarProcess.WaitForExit(_maxTarTimeSec*1000); // converting to milliseconds
                    if (!isFinished)
                    {
                        const string errorMessage = "Unable to un-tar Chrome zip package, error: <<<";
                        ProcessUtility.ForceKill(unTarProcess);
                        var error = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}>>>", errorMessage, Environment.NewLine, "Kill tar because of timeout");
                        throw new InvalidOperationException(error);
                    }

                    if (unTarProcess.ExitCode != 0)
                    {
                        const string errorMessage = "Unable to un-tar Chrome zip package, error: <<<";
                        var error = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}>>>", errorMessage, Environment.NewLine, unTarProcess.StandardError.ReadToEnd());
                        throw new InvalidOperationException(error);
                    }
                }

                var sendCmd = "{ \"CHROME_SANDBOX_SECURE\" : [\"\"]}";
                // The reply is not checked. SendPrivilegedCmd logs its own failures and returns an
                // empty string instead of throwing, so extraction still counts as successful.
                SendPrivilegedCmd(sendCmd, logger); // ignore returned value
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.From(LogLocation).Error(ex);
                }

                // Rethrown after logging, so the move into the install path below never runs for a
                // failed extraction. The exception reaches the caller's catch.
                throw;
            }
            finally
            {
                // Just for just incase, let us clean up the tar and vestigal files if tar command failed.
                FileUtility.DeleteSafe(tarFilePath, logger, LoggerLevel.Info);

                // Leave the sandbox protection to that which it was before this block of code executes.
                Syscall.umask(oldmask);
            }

            //--------------------------
            // Validate the target path.
            //--------------------------
            // - NOTE: This means a time window exists as long as we are waiting here to get the entire protocol to execute.

            // Calculate the final path. directory.

            var installPath = ValidateChromeDirectory(chromeVersion);

            // Directory.Move fails when the target exists, so an existing folder for the same
            // version is deleted first. This also lets the publishing server replace a version
            // with an older package.
            if (Directory.Exists(installPath))
            {
                if (logger != null)
                {
                    logger.From(LogLocation).Warn("target folder " + installPath + " already exists, to be recursively deleted");
                }

                DirectoryUtility.ForceDeleteDirectory(installPath, true, null);
            }

            // The whole pending directory, including the archive copy, becomes the version folder.
            // Afterwards the pending path no longer exists, so the cleanup in
            // DownloadChromeAndInstall finds nothing to delete after a successful install.
            Directory.Move(pendingChromeArchiveFilenameDirAbsPath, installPath);

            var dirInfo = new DirectoryInfo(installPath);
            dirInfo.CreationTimeUtc = dirInfo.LastWriteTimeUtc = utcLastChanged;

            // Set the logging parameters.
            loggerTimer.Suffix = string.Format(CultureInfo.InvariantCulture, "unzipped-bytes={0}, file='{1}'", totalUnzippedBytes, chromeArchiveFilename);
            loggerTimer.Stop(LogLocation, "UnarchivePendingChromePackageAndInstall");
        }

        /// <summary>
        /// This method add a new stats record to this instance.
        /// </summary>
        /// <param name="newInstallFile">
        /// A file handle name for the download.
        /// </param>
        private void AddStats(string newInstallFile)
        {
            // Add the new stats
            Add(new AutoInstallStats(newInstallFile));

            // Make sure we save the results to disk.
            ReadWrite( false);
        }

        #endregion

#pragma warning restore CA1031
    }
}
