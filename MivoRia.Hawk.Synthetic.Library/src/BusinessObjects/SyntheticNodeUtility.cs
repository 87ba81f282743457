/*
 * Supports the synthetic-node browser hosts. Four IE cache parameters are registered, and each
 * one's OnSetValue handler copies the new value into a volatile static field that the properties
 * and the RunDll32 cache clear read. The cache clear starts RunDll32 with InetCpl.cpl
 * ClearMyTracksByProcess, can wait for it and kill it, then records a time-interval metric.
 * Browser and Flash versions come from the registry, the Flash folder, a PepperFlash manifest or a
 * Chrome job, with the getters serialized on one lock. A separate check decodes an image and
 * reports whether any pixel is not black.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.IO;
using Microsoft.Win32;
using SafeRegex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Hawk.Synthetic.Library.BusinessObjects
{
    public static class SyntheticNodeUtility 
    {
        #region Constants

        public const string JsonKeySyntheticNodeBrowserInstances = "snb_instances";
        public const string JsonKeyChromeInstances = "chrome_instances";

        /// <summary>
        /// CheckImageForNonBlackPixels treats a pixel as black in two cases: its RGB bits, masked
        /// by WHITE_PIXEL_BIT_MASK, are all zero whatever its alpha, or its whole ARGB value equals
        /// BLACK_PIXEL_BIT_MASK exactly.
        /// </summary>
        public const uint BLACK_PIXEL_BIT_MASK = 0xFF000101;
        public const uint WHITE_PIXEL_BIT_MASK = 0x00FFFFFF;

        private const string ParameterIECacheFlushFrequencySec = "IECacheFlushFrequencySec";
        private const string ParameterIECacheFlushFrequencySecDescription = "Specifies the frequency (in seconds) for how often the IE-Cache gets flushed.  If set to zero, then no IE-Cache flushing will occur.";
        private readonly static ConfigParameterIntegerLimits ParameterIECacheFlushFrequencySecLimits = new ConfigParameterIntegerLimits(900, 0, 3600);

        private const string ParameterIECookieFlushFrequencySec = "IECookieFlushFrequencySec";
        private const string ParameterIECookieFlushFrequencySecDescription = "Specifies the frequency (in seconds) for how often the IE cookies are flushed in conjunction with IE-Cache flushing. If set to zero, no cookies are flushed. If the IE-Cache flush parameter is set to zero, it also affects this setting and no cookies will be flushed either.";
        private readonly static ConfigParameterIntegerLimits ParameterIECookieFlushFrequencySecLimits = new ConfigParameterIntegerLimits(3600, 0, 86400);

        private const string ParameterIECacheFlushMaxWaitForCompletionSec = "IECacheFlushMaxWaitForCompletionSec";
        private const string ParameterIECacheFlushMaxWaitForCompletionSecDescription = "Specifies the max-#-of-seconds (in seconds) to wait for an IE-Cache flush to complete using 'RunDll32'.";
        private readonly static ConfigParameterIntegerLimits ParameterIECacheFlushMaxWaitForCompletionSecLimits = new ConfigParameterIntegerLimits(15, 5, 30);

        private const string ParameterIECacheUseRunDll32ToClear = "IECacheUseRunDll32ToClear";
        private const string ParameterIECacheUseRunDll32ToClearDescription = "If set, it'll force the cleaning of the IE-Cache to be cleaned by the SyntheticNode-Service (not the 1st browser instance) using 'RunDll32' commands.";
        private const bool ParameterIECacheUseRunDll32ToClearDefault = true;

        private const string TimeIntervalKeyIECacheFlushCookies = "IECacheFlush-Cookies";
        private const string TimeIntervalKeyIECacheFlushCookiesAndFiles = "IECacheFlush-CookiesFiles";
        private const string TimeIntervalKeyIECacheFlushFiles = "IECacheFlush-Files";

        private static readonly string SystemDirectory = Environment.SystemDirectory;
        /// <summary>
        /// RunDll32Exe is a const, so using it before its declaration works. SystemDirectory must
        /// stay above this field because static readonly fields initialize in textual order;
        /// otherwise it would still be null here and the path would become "\RunDll32.exe".
        /// </summary>
        private static readonly string DefaultFileRunDll32Exe = SystemDirectory + @"\" + RunDll32Exe;
        private const string RunDll32Exe = @"RunDll32.exe";

        private static readonly SafeRegex ChromeFlashVersionRegex = new SafeRegex(
            "\\\"version\\\":\\s\\\"(\\d+\\.\\d+\\.\\d+\\.\\d+)\\\",",
            RegexOptions.Compiled);

        #endregion

        #region Data Members

        private static ConfigParameterContainer _parameters;

        private static object _lockBrowserVersion = new object();

        /// <summary>
        /// Seeded from each limit's DefaultInt, so reads made before any configuration see the
        /// default. The fields are volatile so that values written by the OnSetValue handlers on
        /// one thread are seen by readers on other threads.
        /// </summary>
        private static volatile int _ieCacheFlushFrequencySec = ParameterIECacheFlushFrequencySecLimits.DefaultInt;
        private static volatile int _ieCookieFlushFrequencySec = ParameterIECookieFlushFrequencySecLimits.DefaultInt;
        private static volatile int _ieCacheFlushMaxWaitForCompletionSec = ParameterIECacheFlushMaxWaitForCompletionSecLimits.DefaultInt;
        private static volatile bool _ieCacheUseRunDll32ToClear = ParameterIECacheUseRunDll32ToClearDefault;

        /// <summary>
        /// Results shared under _lockBrowserVersion. The IE getters treat 0 or null as not yet
        /// found and look again on the next call.
        /// </summary>
        private static int _browserIEVersion = 0;
        private static string _browserChromeFlashVersionNPAPIFull = null;
        private static string _browserChromeFlashVersionPPAPIFull = null;
        private static string _browserIEFlashVersionFull = null;
        private static string _browserIEVersionFull = null;

        #endregion

        #region Properties

        public static int IECacheFlushFrequencySec
        {
            get { return _ieCacheFlushFrequencySec; }
        }

        public static int IECookieFlushFrequencySec
        {
            get { return _ieCookieFlushFrequencySec; }
        }

        public static bool IECacheUseRunDll32ToClear
        {
            get { return _ieCacheUseRunDll32ToClear; }
        }

        #endregion

        #region Static Methods

        public static void AddParameters(ConfigParameterContainer parameters, bool isFullApp)
        {
            _parameters = parameters;

            // 
            // Enable/Disable IE cache cleaning and frequency parameters
            // 
            var param = new ConfigParameter(ParameterIECacheFlushFrequencySec, ParameterIECacheFlushFrequencySecDescription, ParameterIECacheFlushFrequencySecLimits);
            param.OnSetValue += (sender, e) =>
            {
                _ieCacheFlushFrequencySec = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(param);

            param = new ConfigParameter(ParameterIECacheFlushMaxWaitForCompletionSec, ParameterIECacheFlushMaxWaitForCompletionSecDescription, ParameterIECacheFlushMaxWaitForCompletionSecLimits);
            param.OnSetValue += (sender, e) =>
            {
                _ieCacheFlushMaxWaitForCompletionSec = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(param);

            param = new ConfigParameter(ParameterIECacheUseRunDll32ToClear, ParameterIECacheUseRunDll32ToClearDescription, ParameterIECacheUseRunDll32ToClearDefault);
            param.OnSetValue += (sender, e) =>
            {
                _ieCacheUseRunDll32ToClear = ((ConfigParameter)sender).ValueBool;
            };
            parameters.Add(param);

            param = new ConfigParameter(ParameterIECookieFlushFrequencySec, ParameterIECookieFlushFrequencySecDescription, ParameterIECookieFlushFrequencySecLimits);
            param.OnSetValue += (sender, e) =>
            {
                _ieCookieFlushFrequencySec = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(param);
        }

        public static string GetMonitorTypeEfficientName(AvailableMonitorType monitorType)
        {
            // First figure out which Monitor-Type it is since we can have multiple, various-named, instances (many by different-names) within the same process
            var name = monitorType.ToString();

            // The only way this'll be true, is with instances of {SyntheticNodeIE, SyntheticNodeChrome}
            if (name.StartsWith("SyntheticNode"))
            {
                // Drops the 13-character "SyntheticNode" prefix. SyntheticNodeChrome becomes
                // "Chrome", and the bare SyntheticNode becomes empty and is mapped to "IE". Names
                // without the prefix come back unchanged.
                name = name.Substring(13);

                if (string.IsNullOrEmpty(name))
                    name = "IE";
            }

            return name;
        }

        /// <summary>
        /// Reads &lt;Program Files
        /// subdirectory&gt;\Chrome\&lt;chromeVersion&gt;\PepperFlash\manifest.json and pulls out
        /// the version with ChromeFlashVersionRegex. Any exception is swallowed, which leaves the
        /// empty string as the result.
        /// </summary>
        public static string CheckBrowserChromeFlashVersionPPAPI(string chromeVersion)
        {
            string version = string.Empty;

            try
            {
                var extDir = FileUtility.GetProgramFilesSubDirectory("meldaLor", "Hawk", "SyntheticNode", "Service", "Chrome");
                var chromePath = FileUtility.ConcatenatePaths(extDir, chromeVersion);
                var pepperPath = FileUtility.ConcatenatePaths(chromePath, "PepperFlash");
                var manifestPath = FileUtility.ConcatenateDirectoryAndFile(pepperPath, "manifest.json");

                var manifestText = File.ReadAllText(manifestPath);

                var match = ChromeFlashVersionRegex.Match(manifestText);
                version = match.Groups[1].ToString();

            }
            catch (Exception)
            {
            }

            return version;
        }

        // The is meant to be run from SyntheticNodeService process
        public static void ClearIECacheUsingRunDll32(ILogger log, bool clearFiles, bool clearCookies)
        {
            // Converts the configured seconds to milliseconds, so a setting of 15 becomes a 15000
            // ms wait.
            ClearIECacheUsingRunDll32(log, clearFiles, clearCookies, _ieCacheFlushMaxWaitForCompletionSec * 1000);
        }

        // The is meant to be run from SyntheticNodeService process
        public static void ClearIECacheUsingRunDll32(ILogger log, bool clearFiles, bool clearCookies, int maxWaitForCompletionMSec)
        {
            // Flag for Time-Interval Metrics
            var dtTiF = new LoggerTimer(log);

            // 1 = Temporary Internet Files
            // 2 = Cookies
            // 8 = History
            var clearTypes = clearFiles
                ? (clearCookies ? 10 : 8)
                : (clearCookies ? 2 : 8);
            // The flag is 10 (8 + 2) for files plus cookies, 8 for files only, 2 for cookies only,
            // and it falls back to 8 when neither is requested.
            var runDll32Args = $@"InetCpl.cpl,ClearMyTracksByProcess {clearTypes}";
            Process process;
            // Holds the result of WaitForExit, so true means RunDll32 exited within the wait. It
            // stays false when no wait is made or the start throws, and the metric receives it
            // unchanged.
            bool timeOut = false;

            try
            {
                // StartInfo
                var siInfo = new ProcessStartInfo(DefaultFileRunDll32Exe, runDll32Args) {UseShellExecute = false};

                // Disposing the Process only releases its handle. With a wait of zero or less,
                // RunDll32 is started and left running, without being waited on or killed.
                using (process = Process.Start(siInfo))
                {
                    if (0 < maxWaitForCompletionMSec)
                    {
                        // Wait
                        timeOut = process.WaitForExit(maxWaitForCompletionMSec);

                        // Check Timeout
                        if (!timeOut)
                        {
                            dtTiF.Level = LoggerLevel.Error;
                            process.Kill();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures to start or to kill are logged as warnings and swallowed, and a null
                // log is skipped by the null-conditional call. The metric below is still recorded.
                log?.From().Warn(ex, (string)null);
            }

            // A sample is recorded only when a wait was requested, and only when a
            // TimeIntervalMetricJob instance exists.
            if (0 < maxWaitForCompletionMSec)
            {
                // Collect Metric: Duration of waiting (max) for Synthetic-Node process to clean IE-blob caches
                dtTiF.Stop();

                // Flag for Time-Interval Metrics
                var tiJob = TimeIntervalMetricJob.Instance;

                if (tiJob != null)
                {
                    // Follows the same cases as the flag above, so a call asking for neither files
                    // nor cookies, which passes 8, is filed under the files key.
                    var key = clearFiles
                        ? (clearCookies
                            ? TimeIntervalKeyIECacheFlushCookiesAndFiles
                            : TimeIntervalKeyIECacheFlushFiles)
                        : (clearCookies ? TimeIntervalKeyIECacheFlushCookies : TimeIntervalKeyIECacheFlushFiles);
                    // The elapsed time is rounded to whole milliseconds, so 1234.6 ms is stored as
                    // 1235.
                    tiJob.AddMetric(key, DateTime.UtcNow, 0, timeOut, (long)Math.Round(dtTiF.Span.TotalMilliseconds));
                }
            }
        }

        /// Checks a (image) byte-array to see if it only contains all black pixels.  If so, the return value is 'false'.  If even one non-black pixel exists, then the 'on-error default' return value is 'true'.
        /// <param name="imageData">Image data</param>
        /// <param name="argb">Found non-Transparent Pixel (ARGB format), output.</param>
        public static bool CheckImageForNonBlackPixels(byte[] imageData, ref uint argb)
        {
            // Bytes that do not form a readable image make the Bitmap constructor throw, and that
            // exception leaves this method.
            bool result = false;
            Color color;
            int height, width, y, x;

            // Convert Array to Stream
            using (var ms = new MemoryStream(imageData))
            {
                // Convert Stream to Image
                using (var image = new Bitmap(ms))
                {
                    height = image.Height;
                    width = image.Width;

                    // Scans row by row, left to right, and stops at the first non-black pixel,
                    // leaving argb set to that pixel. If every pixel is black, argb holds the
                    // bottom-right pixel; for a zero-sized image it keeps the caller's value.
                    for (y = 0; y < height; y++)
                    {
                        for (x = 0; x < width; x++)
                        {
                            color = image.GetPixel(x, y);
                            argb = (uint) color.ToArgb();

                            // Examples: 0x80000000 has zero RGB and counts as black, and
                            // 0xFF000101 equals the black mask and also counts as black.
                            // 0xFF000100 has nonzero RGB and differs from the mask, so it ends the
                            // scan with true.
                            if (0 < (argb & WHITE_PIXEL_BIT_MASK) && argb != BLACK_PIXEL_BIT_MASK)
                            {
                                result = true;
                                break;
                            }
                        }

                        // The inner break only leaves the column loop, so this check is needed to
                        // stop the row loop too.
                        if (result)
                            break;
                    }
                }

                ms.Close();
            }

            return result;
        }

        /// <summary>
        /// Rescans the Flash folder on every call. If a scan finds nothing or fails, the previously
        /// stored value, or null, is returned.
        /// </summary>
        public static string GetBrowserChromeFlashVersionNPAPIFull()
        {
            lock (_lockBrowserVersion)
            {
                CheckBrowserChromeFlashVersionNPAPI();

                return _browserChromeFlashVersionNPAPIFull;
            }
        }

        /// <summary>
        /// Joins the ChromeFlashVersion of each job instance with commas, giving for example
        /// "1.0,2.0". A null job or an empty job gives the empty string.
        /// </summary>
        public static string GetBrowserChromeFlashVersionPPAPIFull(ChromeBrowserManagerJob job)
        {
            lock (_lockBrowserVersion)
            {
                var versions = new StringBuilder();

                if (job != null)
                {
                    foreach (var kv in job.ChromeInstances)
                    {
                        if (versions.Length != 0)
                        {
                            versions.Append(',');
                        }
                        versions.Append(kv.Value.ChromeFlashVersion);
                    }
                }

                return versions.ToString();
            }
        }

        /// <summary>
        /// Rereads the registry on every call, so a failed read replaces any earlier value with
        /// null.
        /// </summary>
        public static string GetBrowserIEFlashVersionFull()
        {
            lock (_lockBrowserVersion)
            {
                CheckBrowserIEFlashVersion();

                return _browserIEFlashVersionFull;
            }
        }

        public static string GetBrowserIEVersionFull()
        {
            lock (_lockBrowserVersion)
            {
                if (_browserIEVersionFull == null)
                {
                    CheckBrowserIEVersion();
                }

                return _browserIEVersionFull;
            }
        }

        /// <summary>
        /// Both IE getters call CheckBrowserIEVersion, so either one fills both fields. A major
        /// version of 0, from a missing or unparsable value, triggers a new lookup on each call.
        /// </summary>
        public static int GetBrowserIEVersion()
        {
            lock (_lockBrowserVersion)
            {
                if (_browserIEVersion == 0)
                {
                    CheckBrowserIEVersion();
                }

                return _browserIEVersion;
            }
        }

        #endregion

        #region Private Static Methods

        private static void CheckBrowserChromeFlashVersionNPAPI()
        {
            try
            {
                // Looks only at the top level of Windows\SysWOW64\Macromed\Flash on the root
                // drive, and takes the first file GetFiles returns when several match.
                var dirInfo = new DirectoryInfo(FileUtility.RootDrive + @"Windows\SysWOW64\Macromed\Flash");
                var fileInfos = dirInfo.GetFiles("NPSWF32_*.dll", SearchOption.TopDirectoryOnly);

                if (fileInfos.Length >= 1)
                {
                    var version = fileInfos[0].Name;
                    version = version.Substring(8);
                    version = version.Substring(0, version.Length - 4);
                    version = version.Replace('_', '.');
                    _browserChromeFlashVersionNPAPIFull = version;
                }
            }
            catch (Exception)
            {
            }
        }

        private static void CheckBrowserIEFlashVersion()
        {
            object regValue = null;
            try
            {
                // Load IE and Flash versions

                var regUtility = new RegistryUtility(Registry.LocalMachine, @"Software\Macromedia\FlashPlayer", RegistryKeyPermissionCheck.ReadSubTree);
                regValue = regUtility.GetValue("CurrentVersion");
            }
            catch (Exception)
            {
            }
            finally
            {
                _browserIEFlashVersionFull = regValue != null ? regValue.ToString().Replace(',', '.') : null;
            }
        }

        /// <summary>
        /// Prefers svcVersion and falls back to Version. The full string is written in finally, so
        /// a failed read stores null.
        /// </summary>
        private static void CheckBrowserIEVersion()
        {
            object regValue = null;
            try
            {
                // Load IE and Flash versions

                var regUtility = new RegistryUtility(Registry.LocalMachine, @"Software\Microsoft\Internet Explorer");

                // Look for "svcVersion", which can have info like "9.0.8112.16421", but "Version" stays with the major 
                // generation version, like "9.0"
                regValue = regUtility.GetValue("svcVersion");

                if (regValue == null)
                {
                    regValue = regUtility.GetValue("Version");
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                _browserIEVersionFull = regValue != null ? regValue.ToString() : null;

                if (_browserIEVersionFull != null)
                {
                    // The major version is the text before the first dot, so "11.0.9600.16428"
                    // gives 11. With no dot, or a leading dot, the integer keeps its old value; a
                    // non-numeric prefix makes TryParse store 0.
                    var pos = _browserIEVersionFull.IndexOf('.');
                    if (0 < pos)
                        int.TryParse(_browserIEVersionFull.Substring(0, pos), out _browserIEVersion);
                }
            }
        }

        #endregion
    }
}
