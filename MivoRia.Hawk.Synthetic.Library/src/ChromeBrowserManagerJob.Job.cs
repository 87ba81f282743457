namespace MivoRia.Hawk.Synthetic.Library
{
    using MivoRia.Common.Core.Configuration;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Threading;
    using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs the browser tests in Chrome (Debian's chromium, or the versions installed by
    /// <see cref="ChromeBrowserAutoInstall"/> under the Chrome program directory). Each test gets
    /// its own headless Chrome process with a fresh profile; <see cref="ChromeDevToolsSession"/>
    /// drives it over the DevTools web socket in the extension's place and the results go to the
    /// tester's web socket or the <see cref="BrowserResultsQueueJobPool"/>. At most
    /// MaxProcessesActual processes run at a time.
    /// </summary>
    public class ChromeBrowserManagerJob : Job
    {
        #region Parameters

        private const string ParameterMaxProcesses = "ChromeBrowserManagerJobMaxProcesses";
        private const string ParameterMaxProcessesDescription = "Specifies the max-#-of Chrome processes running tests at once (0: one per core).";
        private static readonly ConfigParameterIntegerLimits ParameterMaxProcessesLimits = new ConfigParameterIntegerLimits(0, 0, 64);
        private const string ParameterChromeExecutable = "ChromeBrowserManagerJobChromeExecutable";
        private const string ParameterChromeExecutableDescription = "The Chrome executable used when no Chrome version is installed in the Chrome program directory.";
        private const string ParameterChromeExecutableDefault = "/usr/bin/chromium";

        private const string ChromeBinaryName = "chrome";
        private const string MessageCodeTestResults = "TEST_RESULTS";

        /// <summary>
        /// Headless, no sandbox (the service runs as root) and no GPU, no traffic of Chrome's own,
        /// the DevTools web socket on a free port.
        /// </summary>
        private static readonly string[] ChromeFlags = { "--headless", "--no-sandbox", "--disable-gpu", "--disable-background-networking", "--disable-component-update", "--no-first-run", "--no-default-browser-check", "--remote-debugging-port=0" };

        private static int _maxProcesses = ParameterMaxProcessesLimits.DefaultInt;
        private static string _chromeExecutable = ParameterChromeExecutableDefault;

        #endregion

        #region Local Storage

        private static readonly object _lockObject = new object();
        private static ChromeBrowserManagerJob _instance;

        private readonly int _maxProcessesActual;
        private readonly ConcurrentDictionary<int, Process> _dictionaryProcesses = new ConcurrentDictionary<int, Process>();
        private IDictionary<string, ChromeInstanceInfo> _chromeInstances = new Dictionary<string, ChromeInstanceInfo>();
        private WebSocketSharp.WebSocket _testDistributor;

        #endregion

        #region Properties

        public static ChromeBrowserManagerJob Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Overrides the Chrome program directory (the installed versions and the extension).
        /// </summary>
        public static string ChromeDirectoryOverride { get; set; }

        /// <summary>
        /// Overrides the directory of the Chrome processes' logs.
        /// </summary>
        public static string ChromeLogDirectoryOverride { get; set; }

        /// <summary>
        /// The proxy settings handed to Chrome, or null for none.
        /// </summary>
        public static Mivoria.Hawk.Agent.Common.Models.ProxyConfig ProxyConfig { get; set; }

        /// <summary>
        /// Comma separated versions of the usable Chrome installations, or null when there is none.
        /// </summary>
        public static string ChromeVersionsInstalled
        {
            get
            {
                IDictionary<string, string> versions = GetListChromeVersionsToUse();
                return 0 < versions.Count ? string.Join(",", versions.Keys) : null;
            }
        }

        /// <summary>
        /// The web socket of the tester's test distributor (ChromeTestWebsocketBehavior) that takes the
        /// results, or null when they go into the BrowserResultsQueueJobPool.
        /// </summary>
        public string TestDistributorUrl { get; set; }

        public int MaxProcessesActual
        {
            get { return _maxProcessesActual; }
        }

        /// <summary>
        /// The usable Chrome installations by version, as of the last UpdateChromeFileInfo.
        /// </summary>
        public IDictionary<string, ChromeInstanceInfo> ChromeInstances
        {
            get { return _chromeInstances; }
        }

        public int CountRunningProcesses
        {
            get { return _dictionaryProcesses.Count; }
        }

        #endregion

        #region Constructors and Initialization

        private ChromeBrowserManagerJob(int coresPerMachine)
        {
            _maxProcessesActual = 0 < _maxProcesses ? _maxProcesses : Math.Max(1, coresPerMachine);
        }

        public static void AddParameters(ConfigParameterContainer parameters)
        {
            var param = new ConfigParameter(ParameterMaxProcesses, ParameterMaxProcessesDescription, ParameterMaxProcessesLimits);
            param.OnSetValue += (sender, e) => _maxProcesses = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);

            param = new ConfigParameter(ParameterChromeExecutable, ParameterChromeExecutableDescription, ParameterChromeExecutableDefault);
            param.OnSetValue += (sender, e) => _chromeExecutable = ((ConfigParameter)sender).ValueString;
            parameters.Add(param);
        }

        public static ChromeBrowserManagerJob Init(byte coresPerMachine)
        {
            lock (_lockObject)
            {
                if (_instance != null)
                {
                    throw new InvalidOperationException("The 'ChromeBrowserManagerJob' has already been initialized.");
                }

                _instance = new ChromeBrowserManagerJob(coresPerMachine);
                _instance.UpdateChromeFileInfo();
            }

            return _instance;
        }

        #endregion

        #region Chrome installations

        public static string GetChromeProgramFilesDirectory()
        {
            return ChromeDirectoryOverride ?? FileUtility.ConcatenateDirectoryAndFile(FileUtility.DirectoryInstall, "chrome");
        }

        /// <summary>
        /// The newest version found as a directory or archive ("120.0.6099.109", ".zip", ".tar.gz")
        /// in the Chrome program directory, or in tempPendingInstallDir when isPending; null, and
        /// DateTime.MinValue, when there is none.
        /// </summary>
        public static string GetMostRecentDownloadedChromeVersion(out DateTime utcLastChanged, out string archiveFilename, bool isPending = false, string tempPendingInstallDir = null)
        {
            utcLastChanged = DateTime.MinValue;
            archiveFilename = null;
            string version = null;
            string directory = isPending ? tempPendingInstallDir : GetChromeProgramFilesDirectory();
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                return null;
            }

            foreach (FileSystemInfo entry in new DirectoryInfo(directory).EnumerateFileSystemInfos())
            {
                string name = GetVersionFromName(entry.Name);
                if (name != null && entry.LastWriteTimeUtc > utcLastChanged)
                {
                    utcLastChanged = entry.LastWriteTimeUtc;
                    version = name;
                    archiveFilename = entry is FileInfo ? entry.FullName : null;
                }
            }

            return version;
        }

        /// <summary>
        /// The usable Chrome executables by version: the installed versions, else the system one.
        /// </summary>
        public static IDictionary<string, string> GetListChromeVersionsToUse()
        {
            var result = new Dictionary<string, string>();
            string directory = GetChromeProgramFilesDirectory();
            if (Directory.Exists(directory))
            {
                foreach (string versionDirectory in Directory.GetDirectories(directory))
                {
                    string version = GetVersionFromName(Path.GetFileName(versionDirectory));
                    string executable = Path.Combine(versionDirectory, ChromeBinaryName);
                    if (version != null && File.Exists(executable))
                    {
                        result[version] = executable;
                    }
                }
            }

            if (0 == result.Count && !string.IsNullOrEmpty(_chromeExecutable) && File.Exists(_chromeExecutable))
            {
                string version = GetExecutableVersion(_chromeExecutable);
                if (version != null)
                {
                    result[version] = _chromeExecutable;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the usable Chrome installations again.
        /// </summary>
        public void UpdateChromeFileInfo()
        {
            var instances = new Dictionary<string, ChromeInstanceInfo>();
            foreach (KeyValuePair<string, string> kv in GetListChromeVersionsToUse())
            {
                try
                {
                    instances[kv.Key] = new ChromeInstanceInfo(kv.Key, kv.Value, new FileInfo(kv.Value));
                }
                catch (Exception ex)
                {
                    Log?.Warn("ChromeBrowserManagerJob.UpdateChromeFileInfo - version={0}, message=\"{1}\"", kv.Key, ex.Message);
                }
            }

            _chromeInstances = instances;
        }

        private static string GetVersionFromName(string name)
        {
            int end = 0;
            while (end < name.Length && (char.IsDigit(name[end]) || name[end] == '.'))
            {
                end++;
            }

            string version = name.Substring(0, end).TrimEnd('.');
            return 3 <= version.Count(c => c == '.') ? version : null;
        }

        private static string GetExecutableVersion(string executable)
        {
            try
            {
                using (Process process = Process.Start(new ProcessStartInfo(executable, "--version") { RedirectStandardOutput = true, UseShellExecute = false }))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit(10000);
                    // "Chromium 120.0.6099.109 built on Debian ..."
                    return output.Split(' ').Select(GetVersionFromName).FirstOrDefault(v => v != null);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region Test runs

        /// <summary>
        /// Starts Chrome for as many pending tests of the <see cref="ScheduleServerRequestJob"/> as
        /// there are free processes.
        /// </summary>
        public override bool DoWork()
        {
            ScheduleServerRequestJob scheduleServerRequestJob = ScheduleServerRequestJob.Instance;
            SyntheticNodeTest test;
            while (scheduleServerRequestJob != null && !HasPausedOrStopped && _dictionaryProcesses.Count < _maxProcessesActual
                && null != (test = scheduleServerRequestJob.DequeuePendingTestChrome()))
            {
                if (!StartChrome(test, null))
                {
                    scheduleServerRequestJob.ReassignToBusyPending(test, true);
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// snsvctest: runs one test in the given Chrome version (null: the newest installed).
        /// </summary>
        public void RunChromeTestForTester(SyntheticNodeTest test, string chromeVersion)
        {
            if (!StartChrome(test, chromeVersion))
            {
                throw new InvalidOperationException("No Chrome installation is available to run the test.");
            }
        }

        private bool StartChrome(SyntheticNodeTest test, string chromeVersion)
        {
            ChromeInstanceInfo instance;
            if (!(chromeVersion != null && _chromeInstances.TryGetValue(chromeVersion, out instance)))
            {
                instance = _chromeInstances.OrderByDescending(kv => kv.Value.MajorVersion).Select(kv => kv.Value).FirstOrDefault();
            }
            if (instance == null)
            {
                Log?.Warn("ChromeBrowserManagerJob.StartChrome - no Chrome installation, test_id={0}", test.TestKey);
                return false;
            }

            // A fresh profile per test; Chrome writes its DevTools port into it (DevToolsActivePort).
            string userDataDirectory = Path.Combine(Path.GetTempPath(), "mivoria-chrome-" + Guid.NewGuid().ToString("N"));
            var startInfo = new ProcessStartInfo(instance.ChromePath) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string flag in ChromeFlags)
            {
                startInfo.ArgumentList.Add(flag);
            }
            startInfo.ArgumentList.Add("--user-data-dir=" + userDataDirectory);
            startInfo.ArgumentList.Add("--user-agent=" + instance.UserAgent);
            if (ProxyConfig != null && ProxyConfig.use_proxy)
            {
                startInfo.ArgumentList.Add(ProxyConfig.use_pac ? "--proxy-pac-url=" + ProxyConfig.pac_url : "--proxy-server=" + ProxyConfig.GenerateFixedProxyConfig());
            }
            startInfo.ArgumentList.Add("about:blank");

            if (TestDistributorUrl != null)
            {
                lock (_lockObject)
                {
                    ConnectTestDistributor();
                }
            }

            Process process = Process.Start(startInfo);
            _dictionaryProcesses[process.Id] = process;
            Log?.Info("ChromeBrowserManagerJob.StartChrome - pid={0}, version={1}, test_id={2}", process.Id, instance.Version, test.TestKey);

            int maxTestTimeMSec = SyntheticNodeUtility.GetMaxTestTimeSec(test) * 1000;
            Task.Run(() => RunTest(process, instance, test, maxTestTimeMSec, userDataDirectory));
            return true;
        }

        /// <summary>
        /// One connection to the tester for all tests, opened when Chrome starts as the extension's is:
        /// the tester drops the messages it has not handled when a connection closes, and fails on
        /// one that comes in while it still opens the connection.
        /// </summary>
        private WebSocketSharp.WebSocket ConnectTestDistributor()
        {
            if (_testDistributor == null || _testDistributor.ReadyState != WebSocketSharp.WebSocketState.Open)
            {
                _testDistributor = new WebSocketSharp.WebSocket(TestDistributorUrl);
                _testDistributor.Connect();
            }

            return _testDistributor;
        }

        /// <summary>
        /// Runs the test in the started Chrome, ends Chrome and hands the payload on as the extension
        /// does: as a TEST_RESULTS message to the tester's web socket when there is one, else into the
        /// <see cref="BrowserResultsQueueJobPool"/>.
        /// </summary>
        private void RunTest(Process process, ChromeInstanceInfo instance, SyntheticNodeTest test, int maxTestTimeMSec, string userDataDirectory)
        {
            int pid = process.Id;
            DateTime testStartTime = DateTime.UtcNow;
            string logDirectory = ChromeLogDirectoryOverride ?? FileUtility.DirectoryLog;
            Task<string> output = process.StandardError.ReadToEndAsync();
            process.StandardOutput.ReadToEndAsync();
            string payload = ChromeDevToolsSession.Run(userDataDirectory, test.Url, maxTestTimeMSec, Log);
            try
            {
                process.Kill(true);
                process.WaitForExit(5000);
                if (Directory.Exists(logDirectory) && output.Wait(1000))
                {
                    File.AppendAllText(Path.Combine(logDirectory, "chrome.log"), string.Format(CultureInfo.InvariantCulture, "--- pid={0}, test_id={1}\n{2}", pid, test.TestKey, output.Result));
                }
            }
            catch (Exception ex)
            {
                Log?.Warn("ChromeBrowserManagerJob.RunTest - pid={0}, message=\"{1}\"", pid, ex.Message);
            }
            finally
            {
                _dictionaryProcesses.TryRemove(pid, out _);
                process.Dispose();
                try
                {
                    Directory.Delete(userDataDirectory, true);
                }
                catch (Exception)
                {
                }
            }

            if (TestDistributorUrl != null)
            {
                lock (_lockObject)
                {
                    ConnectTestDistributor().Send(MessageCodeTestResults + " " + payload);
                }
            }
            else
            {
                BrowserResultsQueueJobPool.Instance?.Enqueue(new BrowserResultsData(test, payload, instance.Version, testStartTime), true);
            }

            // A freed process takes the next pending test.
            if (IsInitialized && !HasStopped)
            {
                Resume();
            }
        }

        protected override void Terminate()
        {
            foreach (Process process in _dictionaryProcesses.Values)
            {
                try
                {
                    process.Kill(true);
                }
                catch (Exception)
                {
                }
            }

            ((IDisposable)_testDistributor)?.Dispose();
            base.Terminate();
        }

        #endregion
    }
}
