/*
 * Gathers host, browser and monitor details into a URL query string and hands it to the node
 * configuration job. It also serves the browser versions as an HTML monitor page and the monitor
 * run statistics as JSON. A single instance is created by Init, which registers it with the
 * monitor query registry. Initialize then binds the node configuration job, which must already
 * exist. Each DoWork pass reads fixed drives, waits for the monitor job's latest sample, resolves
 * network and proxy settings, fills a prebuilt 24-key template, and stores the result in the
 * configuration job's CgiParameters, still holding {0} and {1} placeholders for a later formatting
 * step.
 */
namespace MivoRia.Hawk.Synthetic.Library
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Web;
    using System.Globalization;
    using System.Threading.Tasks;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Collections.Generic;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Threading;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Common.Core.Monitor;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using MivoRia.Common.Server.Monitor;

    public class BrowserVersionsJob : Job, IMonitorQuery
    {
        /// <summary>
        /// Returned for every version that cannot be read, and always for both IE values.
        /// </summary>
        private const string NotAvailable = "N/A";
        /// <summary>
        /// Set once by Init under _lockObject; it is null until then, and Instance returns it as
        /// is.
        /// </summary>
        private static BrowserVersionsJob _instance;
        /// <summary>
        /// Bound by InitializeConfiguration. DoWork writes its CgiParameters without a null check,
        /// so Initialize must run before the first pass.
        /// </summary>
        private SyntheticNodeConfigurationJob _nodeConfigurationJob;
        /// <summary>
        /// Query template built once in the constructor and reused by every DoWork pass.
        /// </summary>
        private string _cgiParametersFormat;
        private static object _lockObject = new object();

        #region Properties
        public string VersionBrowserChrome
        {
            get {
                // ChromeVersionsInstalled is read as a static value; null falls back to N/A.
                return ChromeBrowserManagerJob.ChromeVersionsInstalled ?? NotAvailable;
            }
        }

        public string VersionBrowserIE
        {
            get {
                return NotAvailable;
            }
        }

        public string VersionFlashChrome
        {
            get {
                // The Flash version is looked up through the Chrome manager's instance; a null
                // result becomes N/A.
                return BusinessObjects.SyntheticNodeUtility.GetBrowserChromeFlashVersionPPAPIFull(ChromeBrowserManagerJob.Instance) ?? NotAvailable;
            }
        }

        public string VersionFlashIE
        {
            get {
                return NotAvailable;
            }
        }
        #endregion

        #region Interface IMonitorQuery Implementation
        public string MonitorName
        {
            get {
                return "browser-versions";
            }
        }

        public string MonitorDescription
        {
            get {
                return "This is used for displaying the current versions of IE, Chrome & their pertinent plug-ins.";
            }
        }
        #endregion Interface IMonitorQuery Implementation

        /// <summary>
        /// Maps each of the three interval keys to its own enum name, e.g. UsaEast to "UsaEast".
        /// </summary>
        private readonly Dictionary<AvailableSyntheticNodeTimeIntervalKey, string> TimeIntervalKeySuffixes = new Dictionary<AvailableSyntheticNodeTimeIntervalKey, string>
        {
            {AvailableSyntheticNodeTimeIntervalKey.UsaEast, AvailableSyntheticNodeTimeIntervalKey.UsaEast.ToString()},
            {AvailableSyntheticNodeTimeIntervalKey.UsaWest, AvailableSyntheticNodeTimeIntervalKey.UsaWest.ToString()},
            {AvailableSyntheticNodeTimeIntervalKey.Australia, AvailableSyntheticNodeTimeIntervalKey.Australia.ToString()},
        };

        private BrowserVersionsJob()
        {
            // Doubled braces come out of this Format as single ones, so "{0}={{0}}" with "vsn"
            // becomes "vsn={0}". The result is "vsn={0}&vbc={1}&...&vnet={23}", a 24-slot template
            // whose slot numbers match the argument order used in DoWork.
            _cgiParametersFormat = string.Format(
                CultureInfo.InvariantCulture,
                "{0}={{0}}&{1}={{1}}&{2}={{2}}&{3}={{3}}&{4}={{4}}&{5}={{5}}&{6}={{6}}&{7}={{7}}&{8}={{8}}&{9}={{9}}&{10}={{10}}&{11}={{11}}&{12}={{12}}&{13}={{13}}&{14}={{14}}&{15}={{15}}&{16}={{16}}&{17}={{17}}&{18}={{18}}&{19}={{19}}&{20}={{20}}&{21}={{21}}&{22}={{22}}&{23}={{23}}",
                "vsn", //0
                "vbc", //1
                "vbi", //2
                "vfc", //3
                "vfi", //4
                "ccp", //5
                "cdc", //6
                "cdd", //7
                "cmm", //8
                "ucp", //9
                "udc", //10
                "udd", //11
                "umm", //12
                "lbt", //13
                "lst", //14
                "usr", //15
                "osn", //16
                "ptc", //17
                "phc", //18
                "ms", //19
                "ai", //20
                "ap", //21
                "ad", //22
                "vnet" //23
            );

        }

        public static BrowserVersionsJob Init()
        {
            // The lock makes the null check and the assignment one step, so two concurrent callers
            // cannot both create an instance; the later one gets the exception.
            lock (_lockObject)
            {
                if (_instance == null)
                {
                    _instance = new BrowserVersionsJob();
                    // Registered only on first creation, so the registry never holds two copies of
                    // this query.
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    // A second Init is an error rather than a no-op; code running after startup
                    // should read Instance instead.
                    throw new InvalidOperationException("The 'BrowserVersionsJob' has already been instantiated.");
                }

                return _instance;
            }
        }

        /// <summary>
        /// Read without the lock; returns null before Init has run.
        /// </summary>
        public static BrowserVersionsJob Instance { 
            get {
                return _instance;
            }
        }

        /// <summary>
        /// Used space is total minus free bytes, set against total size. For example, 500 GB total
        /// with 125 GB free passes 375 GB of 500 GB to GetPercentage, with 2 as its last argument.
        /// Callers only pass drives that report IsReady.
        /// </summary>
        private static double GetDriveUsedPercentage(System.IO.DriveInfo drive)
        {
            return
                MathUtility.GetPercentage((drive.TotalSize - drive.TotalFreeSpace), drive.TotalSize, 2);
        }

        public override bool DoWork()
        {
            // These stay null when no matching ready drive is found, which later turns each into
            // an empty query value.
            long? cDriveTotalSize = null;
            long? dDriveTotalSize = null;
            double? cDriveSpaceUsedPercentage = null;
            double? dDriveSpaceUsedPercentage = null;

            var fixedDrives = MonitorDriveData.ListFixedDrives;
            if (fixedDrives != null)
            {
                foreach (var drive in fixedDrives)
                {
                    var driveName = drive.Name;
                    // Nameless entries are skipped before the first character is indexed, which
                    // would otherwise throw.
                    if (string.IsNullOrEmpty(driveName))
                        continue;

                    // Upper-casing lets "c:\" and "/boot" hit the same cases as "C:\" and "/BOOT".
                    driveName = driveName.ToUpperInvariant();
                    var driveLetter = driveName[0];

                    // Handle mono on 'nix operating systems.
                    if (OsDetectionUtility.IsUnix)
                    {
                        // Unix has no drive letters, so the root mount stands in for C and /boot
                        // for D. Any other mount keeps '/' as its letter and falls to the default
                        // case.
                        if (driveName == "/")
                            driveLetter = 'C';
                        else if (driveName == "/BOOT")
                            driveLetter = 'D';
                    }

                    // If several drives map to the same letter, the last ready one wins.
                    switch (driveLetter)
                    {
                        case 'C':
                            // continue skips to the next drive and leaves the C values unchanged,
                            // the same effect as the D branch's if.
                            if (!drive.IsReady)
                                continue;

                            cDriveTotalSize = drive.TotalSize;
                            cDriveSpaceUsedPercentage = GetDriveUsedPercentage(drive);
                            break;

                        case 'D':
                            if (drive.IsReady)
                            {
                                dDriveTotalSize = drive.TotalSize;
                                dDriveSpaceUsedPercentage = GetDriveUsedPercentage(drive);
                            }
                            break;

                        default:
                            break;
                    }
                }
            }

            // Blocks this job thread until MonitorJob has produced a sample; if it never does,
            // DoWork never returns.
            var res = GetNotNullMostRecentMonitorData().Result;
            MonitorMachineData machineData = res.MachineData;
            MonitorDriveData driveData = res.DriveData;
            MonitorProcessData processData = res.ProcessData;

            string localIpAddress = String.Empty;
            var localIpv4 = MivoRia.Common.Core.Utility.NetworkUtility.GetIpFromNic(null);
            // Without an address, ai is sent empty.
            if (localIpv4 != null)
                localIpAddress = localIpv4.ToString();

            string dnsServerIpAddress = String.Empty;

            var dnsServerAddressList = MivoRia.Common.Core.Utility.NetworkUtility.GetDnsIpAddressesFromNic(null);
            // DNS servers are filtered to IPv4 first, and IPv6 is used only when that yields none.
            // A null list, or no address of either family, ends as an empty string.
            var dnsServerIpV4 = dnsServerAddressList == null ? null : dnsServerAddressList.Where(x => x.AddressFamily.Equals(AddressFamily.InterNetwork));
            if (dnsServerIpV4 != null && !dnsServerIpV4.Any())
                dnsServerIpV4 = dnsServerAddressList.Where(x => x.AddressFamily.Equals(AddressFamily.InterNetworkV6));

            dnsServerIpAddress = dnsServerIpV4 == null ? null : dnsServerIpV4.FirstOrDefault()?.ToString();
            if (dnsServerIpAddress == null)
                dnsServerIpAddress = string.Empty;

            string browserProxyAutoConfigUrl = string.Empty;
            // With the settings file, each enabled mode is listed comma-separated, e.g. WPAD plus
            // a fixed proxyhost on port 8080 gives "wpad,proxyhost:8080". Otherwise a supplied
            // HTTP proxy gives host:port, and with neither, ap is empty.
            if (CommonConfiguration.ProxyUseHarmonySettingsFile)
            {
                if (CommonConfiguration.ProxyConfig?.use_proxy ?? false)
                {
                    var tmp = new List<string>();
                    if (CommonConfiguration.ProxyConfig.use_wpad)
                        tmp.Add("wpad");
                    if (CommonConfiguration.ProxyConfig.use_pac)
                        tmp.Add(CommonConfiguration.ProxyConfig.pac_url);
                    if (CommonConfiguration.ProxyConfig.use_fixed)
                        tmp.Add(CommonConfiguration.ProxyConfig.ip_address + ":" + CommonConfiguration.ProxyConfig.port);

                    browserProxyAutoConfigUrl = String.Join(",", tmp);
                }
            }
            else if (CommonConfiguration.HttpProxySupplied)
            {
                browserProxyAutoConfigUrl = CommonConfiguration.HttpProxyServerHost + ":" + CommonConfiguration.HttpProxyServerPort.ToString();
            }

            // A service pack is shown only when it is non-zero: major 1, minor 0 gives ",SP1.0",
            // while 0.0 gives nothing.
            string servicePackVersionTemplate =
                MonitorMachineData.ServicePackMajorVersion > 0 || MonitorMachineData.ServicePackMinorVersion > 0
                    ? string.Format(CultureInfo.InvariantCulture, ",SP{0}.{1}",
                        MonitorMachineData.ServicePackMajorVersion, MonitorMachineData.ServicePackMinorVersion)
                    : string.Empty;

            // OS name "Microsoft Windows Server Standard" with version X and no service pack gives
            // "Windows Server Standard,vX{1}". The "{1}" is passed as an argument, so it lands as
            // literal text. It stays literal when this string is inserted below, because Format
            // does not reparse its arguments.
            string osVersionTemplate =
                string.Format(CultureInfo.InvariantCulture, "{0},v{1}{2}{3}",
                    MonitorMachineData.OSName.Replace("Microsoft", string.Empty).Trim(),
					MonitorMachineData.OSVersion,
                    servicePackVersionTemplate,
                    "{1}"
                );

            // Arguments follow the slot order of _cgiParametersFormat. Null or missing values
            // become empty strings, so every key is still sent, just with no value. Processor
            // count is capped at 32767. The "{0}" in slot 19 stays literal for the same reason as
            // the OS "{1}", leaving ms open for a later Format.
            string formattedCgiParameters = string.Format(
                CultureInfo.InvariantCulture,
                _cgiParametersFormat,
                ProcessUtility.ApplicationVersion, // {0}
                VersionBrowserChrome, // {1}
                VersionBrowserIE, // {2}
                VersionFlashChrome, // {3}
                VersionFlashIE, // {4}
                Math.Min(MivoRia.Common.Server.Monitor.MonitorMachineData.ProcessorCount, 32767), // {5}
                cDriveTotalSize != null ? cDriveTotalSize.Value.ToString(CultureInfo.InvariantCulture) : string.Empty, // {6}
                dDriveTotalSize != null ? dDriveTotalSize.Value.ToString(CultureInfo.InvariantCulture) : string.Empty, // {7}
                MivoRia.Common.Server.Monitor.MonitorMachineData.MemoryCapacityBytes, // {8}
                machineData != null ? machineData.CpuPercentage.ToString("f2", CultureInfo.InvariantCulture) : string.Empty, // {9}
                cDriveSpaceUsedPercentage != null ? cDriveSpaceUsedPercentage.Value.ToString("f2", CultureInfo.InvariantCulture) : string.Empty, // {10}
                dDriveSpaceUsedPercentage != null ? dDriveSpaceUsedPercentage.Value.ToString("f2", CultureInfo.InvariantCulture) : string.Empty, // {11}
                machineData != null ? machineData.MemoryBytesPercentage.ToString("f2", CultureInfo.InvariantCulture) : string.Empty, // {12}
                MivoRia.Common.Core.Utility.DateTimeUtility.GetString(MivoRia.Common.Server.Monitor.MonitorMachineData.LastBootupTimeUtc, MivoRia.Common.Core.Utility.DateTimeUtility.Format.UniversalDateTime), // {13}
                MivoRia.Common.Core.Utility.DateTimeUtility.GetString(MivoRia.Common.Server.Monitor.MonitorProcessData.StartTime, MivoRia.Common.Core.Utility.DateTimeUtility.Format.UniversalDateTime), // {14}
                MivoRia.Common.Server.Monitor.MonitorProcessData.UserName, // {15}
                osVersionTemplate, // {16}
                processData != null ? processData.ThreadCount.ToString(CultureInfo.InvariantCulture) : string.Empty,  // {17}
                processData != null ? processData.HandleCount.ToString(CultureInfo.InvariantCulture) : string.Empty, // {18}
                "{0}", // {19}
                HttpUtility.UrlEncode(localIpAddress), // {20}
                HttpUtility.UrlEncode(browserProxyAutoConfigUrl), // {21}
                HttpUtility.UrlEncode(dnsServerIpAddress), // {22}
                MonitorMachineData.NetFramworkVersion // {23}
            );

            // When any value contains '+', all '+' are stripped and the values are then
            // URL-encoded (separators and keys stay); the encoded "{0}" and "{1}" placeholders are
            // put back so the later Format still fills ms and osn. Values with no '+' stay as they
            // are, and only ai, ap and ad were encoded individually.
            if (formattedCgiParameters.Contains("+"))
            {
                formattedCgiParameters = formattedCgiParameters.Replace("+", string.Empty);
                formattedCgiParameters = UrlUtility.UrlEncodeData(formattedCgiParameters)
                    .Replace("%7b0%7d", "{0}").Replace("%7b1%7d", "{1}");
            }
             

            // Each pass replaces the value stored by the previous one.
            _nodeConfigurationJob.CgiParameters = formattedCgiParameters;
            return true;
        }

        public MonitorData GetMostRecentMonitorData()
        {
            // Null when MonitorJob has not been created or has no sample yet.
            var s = MonitorJob.Instance;
            return s == null ? null : s.MostRecentMonitorData;
        }

        public async Task<MonitorData> GetNotNullMostRecentMonitorData()
        {
            // Polling runs on a thread-pool thread and re-reads every 50 ms until a non-null
            // sample appears, with no timeout or cancellation.
            var t = await Task.Run(() => 
            {
                var res = GetMostRecentMonitorData();
                while (res == null)
                {
                    res = GetMostRecentMonitorData();
                    Thread.Sleep(50);
                }
                return res;
            });

            return t;
        }

        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            // Rows are written in a fixed order, and both IE rows always show N/A.
            HtmlWriter writer = new HtmlWriter();
            MonitorFormat format = MonitorFormat.WalkerBrowser;
            writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, this.MonitorName));
            writer.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format));
            writer.TableKeyValueRecord("IE-Version", this.VersionBrowserIE);
            writer.TableKeyValueRecord("IE-Flash-Version", this.VersionFlashIE);
            var ci = ChromeBrowserAutoInstall.Instance;
            // The Chrome-Version row appears only when the auto-installer instance exists, while
            // the Chrome Flash row is always written.
            if (ci != null)
            {
                writer.TableKeyValueRecord("Chrome-Version", this.VersionBrowserChrome);
            }
            writer.TableKeyValueRecord("Chrome-Flash-Version", this.VersionFlashChrome);
            writer.TableEnd();
            writer.BodyEndHtmlEnd();
            return writer.ToString();
        }

        public void InitializeConfiguration()
        {
            // Once bound, repeat calls do nothing. SyntheticNodeConfigurationJob must have been
            // created earlier, otherwise this throws.
            if (_nodeConfigurationJob == null)
            {
                _nodeConfigurationJob = SyntheticNodeConfigurationJob.Instance;
                if (_nodeConfigurationJob == null)
                {
                    throw new InvalidOperationException("The 'SyntheticNodeConfigurationJob' was not instantiated.");
                }
            }
        }

        protected override void Initialize()
        {
            // Runs before base.Initialize, so a missing configuration job fails here before the
            // base class does anything.
            InitializeConfiguration();
            base.Initialize();
        }

        public string GetJsonForMonitorStats()
        {
            // The result is one object keyed by each monitor type's numeric value. For example,
            // type 3 with 10 runs, 2 failures, 1 page failure and total time 4500 gives key "3"
            // holding m=3, n=10, nfa=2, nfp=1 and t=4500.
            var jsonMonitors = new Dictionary<string, JsonObject>();
            var availableMonitorStats = MonitorStatsCollector.GetLatestMonitorStats();
            foreach (var item in availableMonitorStats)
            {
                var monitorType = item.Key;
                var stats = item.Value;
                var monitorId = ((int)monitorType).ToString();
                // All counts are cast to long for JsonObject; t carries TotalTestTime as stored,
                // with no unit conversion.
                var jsonMonitor = new Dictionary<string, JsonObject>() {
                   {"m", new JsonObject((long)monitorType) },
                   {"n", new JsonObject((long)stats.TotalRuns) },
                   {"nfa", new JsonObject((long)stats.Failures) },
                   {"nfp", new JsonObject((long)stats.PageFailures) },
                   {"t", new JsonObject((long)stats.TotalTestTime) }
               };

                // Dictionary.Add throws if two entries share the same numeric type id.
                jsonMonitors.Add(monitorId, new JsonObject(jsonMonitor));
            }

            var m = new JsonObject(jsonMonitors);
            return m.ToString();
        }
    }
}
