/*
 * Holds shared helpers for the browser monitors. AddParameters registers the IE cache and cookie
 * flush settings. Each setting's change callback copies its new value into a volatile static
 * field, which the public properties and the RunDll32 flush routine read. The flush routine starts
 * RunDll32 to clear IE data, can kill the process after a timeout, and records the elapsed time as
 * a metric. Other helpers strip the monitor-type prefix, read the Pepper Flash version from a
 * Chrome manifest, and scan an image for pixels other than black.
 */
using System;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Globalization;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.BusinessObjects
{
    // This class is to contain all of the "common" utility functions used throughout the SyntheticNode services.
    // Some of this is actually AIO WebBrowser stuff, since this is a common DLL and shared between both...
    public static class SyntheticNodeUtility
    {
        // Parameter for Periodic IE-Cache Flushing
        public const string JsonKeySyntheticNodeBrowserInstances = "snb_instances";    // Property name (key) relating to SyntheticNode-Browser-(IE)-Instances
        public const string JsonKeyChromeInstances = "chrome_instances";              // Property name (key) relating to ChromeMonitor-Chrome-Instances
        //
        private const string ParameterIECacheFlushFrequencySec = "IECacheFlushFrequencySec";
        /// <summary>
        /// The backing fields below start at each limits object's DefaultInt, so these limits also
        /// give the value used until configuration sets one.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterIECacheFlushFrequencySecLimits =
            new ConfigParameterIntegerLimits(900, 0, 3600);
        private const string ParameterIECacheFlushFrequencySecDescription = "Specifies the frequency (in seconds) for how often the IE-Cache " +
                                                                            "gets flushed.  If set to zero, then no IE-Cache flushing will occur.";
        private const string ParameterIECookieFlushFrequencySec = "IECookieFlushFrequencySec";
        private static readonly ConfigParameterIntegerLimits ParameterIECookieFlushFrequencySecLimits =
            new ConfigParameterIntegerLimits(3600, 0, 86400);
        private const string ParameterIECookieFlushFrequencySecDescription = "Specifies the frequency (in seconds) for how often the IE cookies are flushed " +
                                                                              "in conjunction with IE-Cache flushing. If set to zero, no cookies are flushed." +
                                                                              " If the IE-Cache flush parameter is set to zero, it also affects this setting and" +
                                                                              " no cookies will be flushed either.";
        private const string ParameterIECacheFlushMaxWaitForCompletionSec = "IECacheFlushMaxWaitForCompletionSec";
        private static readonly ConfigParameterIntegerLimits ParameterIECacheFlushMaxWaitForCompletionSecLimits =
            new ConfigParameterIntegerLimits(15, 5, 30);
        private const string ParameterIECacheFlushMaxWaitForCompletionSecDescription = "Specifies the max-#-of-seconds (in seconds) to wait for an IE-Cache " +
                                                                                       "flush to complete using 'RunDll32'.";
        private const string ParameterIECacheUseRunDll32ToClear = "IECacheUseRunDll32ToClear";
        private const bool   ParameterIECacheUseRunDll32ToClearDefault = true;
        private const string ParameterIECacheUseRunDll32ToClearDescription = "If set, it'll force the cleaning of the IE-Cache to be cleaned by the " +
                                                                             "SyntheticNode-Service (not the 1st browser instance) using 'RunDll32' commands.";
        //
        private static ConfigParameterContainer _parameters;

        /// <summary>
        /// These properties show the values last pushed by the parameter callbacks. The max-wait
        /// setting has no property; only the flush overload without a timeout argument reads it.
        /// </summary>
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

        /// <summary>
        /// Each parameter gets an OnSetValue handler before it is added, so any value the container
        /// sets is copied straight into the matching volatile field. Readers never query the
        /// container.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isFullApp)
        {
            _parameters = parameters;

            //
            ConfigParameter param;

            // IECacheFlushFrequencySec
            param = new ConfigParameter(ParameterIECacheFlushFrequencySec, ParameterIECacheFlushFrequencySecDescription,
                                        ParameterIECacheFlushFrequencySecLimits);
            // The sender is the parameter raising the event, so the cast reads that parameter's
            // new integer value.
            param.OnSetValue += delegate(object sender, EventArgs e)
                                {
                                    _ieCacheFlushFrequencySec = ((ConfigParameter)sender).ValueInt;
                                };
            parameters.Add(param);

            // IECacheFlushMaxWaitForCompletionSec
            param = new ConfigParameter(ParameterIECacheFlushMaxWaitForCompletionSec, ParameterIECacheFlushMaxWaitForCompletionSecDescription,
                                        ParameterIECacheFlushMaxWaitForCompletionSecLimits);
            param.OnSetValue += delegate(object sender, EventArgs e)
                                {
                                    _ieCacheFlushMaxWaitForCompletionSec = ((ConfigParameter)sender).ValueInt;
                                };
            parameters.Add(param);

            // IECacheUseRunDll32ToClear
            param = new ConfigParameter(ParameterIECacheUseRunDll32ToClear, ParameterIECacheUseRunDll32ToClearDescription, ParameterIECacheUseRunDll32ToClearDefault);
            // This setting is a boolean with a plain default rather than integer limits, so its
            // handler reads ValueBool.
            param.OnSetValue += delegate(object sender, EventArgs e)
                                {
                                    _ieCacheUseRunDll32ToClear = ((ConfigParameter)sender).ValueBool;
                                };
            parameters.Add(param);

            // IECookieFlushFrequencySec
            param = new ConfigParameter(ParameterIECookieFlushFrequencySec, ParameterIECookieFlushFrequencySecDescription,
                                        ParameterIECookieFlushFrequencySecLimits);
            param.OnSetValue += delegate(object sender, EventArgs e)
                                {
                                    _ieCookieFlushFrequencySec = ((ConfigParameter)sender).ValueInt;
                                };
            parameters.Add(param);
        }

        // The monitor-type name that's carried DOWN to the Web-Browser-Service Engine has been prefaced with "SyntheticNode-", so
        // "chop" off that preface and return a string version of what's left over (IE, or FireFox...)
        public static string GetMonitorTypeEfficientName(AvailableMonitorType monitorType)
        {
            string efficientName = monitorType.ToString();
            if (efficientName.StartsWith("SyntheticNode"))
            {
                // "SyntheticNode" is 13 characters, so for example "SyntheticNodeFireFox" becomes
                // "FireFox". Names without the prefix are returned unchanged.
                efficientName = efficientName.Substring(13);
                // A type named exactly "SyntheticNode" leaves an empty remainder, which is mapped
                // to "IE".
                if (string.IsNullOrEmpty(efficientName))
                {
                    // See bugzilla #2475 - Because of the way that the AIO webbrowser has been recently updated to work better with its own naming conventions,
                    // it'll now expect a monitorTypeName of "IE" after "stripping" off the "SyntheticNode" part of the name...
                    efficientName = "IE";
                }
            }
            return (efficientName);
        }

        private static int _browserIEVersion;
        //
        private static string _browserChromeFlashVersionNPAPIFull;
        private static string _browserChromeFlashVersionPPAPIFull;
        private static object _lockBrowserVersion = new object();
        //
        private static string _browserIEFlashVersionFull;
        private static string _browserIEVersionFull;
        // Just the PPAPI Flash Version (from within the Chrome-agent installation's "manifest.json" file..)
        private static readonly Regex ChromeFlashVersionRegex =
                new Regex("\\\"version\\\":\\s\\\"(\\d+\\.\\d+\\.\\d+\\.\\d+)\\\",", RegexOptions.Compiled);

        public static string CheckBrowserChromeFlashVersionPPAPI(string chromeVersion)
        {
            string fullFlashVersionPepper = string.Empty;
            //
            try
            {
                // Get the Chrome installation's path
                var programFilesDir = FileUtility.GetProgramFilesSubDirectory("meldaLor", "Hawk", "SyntheticNode", "Service", "Chrome");
                // Append that to the chromeVersion
                var chromePath = FileUtility.ConcatenatePaths(programFilesDir, chromeVersion);
                // Add that to the rest of the path to the Pepper-Flash-Plugin
                var pepperFlashPath = FileUtility.ConcatenatePaths(chromePath, "PepperFlash");
                // Add the actual "manifest.json" file to the path
                string manifestFile = FileUtility.ConcatenateDirectoryAndFile(pepperFlashPath, "manifest.json");

                // Read the manifest file...
                string manifestText = File.ReadAllText(manifestFile);

                // Extract the flash-version (using a hard-coded regex)
                Match match = ChromeFlashVersionRegex.Match(manifestText);
                // Extract the single grouop that contains the actual full version
                fullFlashVersionPepper = match.Groups[1].ToString();
            }
            catch (Exception)
            {
            }

            // Any exception, such as a missing directory or manifest, is swallowed, so the caller
            // gets an empty string and no error.
            return fullFlashVersionPepper;
        }

        #region IE-Cache-Flushing-Support

        //
        private static readonly string SystemDirectory = Environment.SystemDirectory;
        /// <summary>
        /// This is the full path that the flush routine starts, built by appending to the system
        /// directory.
        /// </summary>
        private static readonly string DefaultFileRunDll32Exe = SystemDirectory + @"\RunDll32.exe";
        private const string RunDll32Exe = "RunDll32.exe";

        //
        private static volatile int _ieCacheFlushFrequencySec = ParameterIECacheFlushFrequencySecLimits.DefaultInt;
        /// <summary>
        /// These fields are written by the config callbacks and read by the flush routine and
        /// properties, possibly on other threads. Being volatile, they give readers the latest
        /// written value.
        /// </summary>
        private static volatile int _ieCookieFlushFrequencySec = ParameterIECookieFlushFrequencySecLimits.DefaultInt;
        private static volatile int _ieCacheFlushMaxWaitForCompletionSec = ParameterIECacheFlushMaxWaitForCompletionSecLimits.DefaultInt;
        private static volatile bool _ieCacheUseRunDll32ToClear = ParameterIECacheUseRunDll32ToClearDefault;

        // Time-Interval-Job-Metrics for how long it took to do IE-Cache/Cookie-Flushing..
        private const string TimeIntervalKeyIECacheFlushCookies         = "IECacheFlush-Cookies";            
        /// <summary>
        /// There is one metric key per flag combination. When neither files nor cookies is
        /// requested, the files key is used, matching the 8 that the flush sends in that case.
        /// </summary>
        private const string TimeIntervalKeyIECacheFlushCookiesAndFiles = "IECacheFlush-CookiesFiles";       
        private const string TimeIntervalKeyIECacheFlushFiles           = "IECacheFlush-Files";              

        //
        public static void ClearIECacheUsingRunDll32(ILogger log, bool clearFiles, bool clearCookies)
        {
            // The setting is in seconds and the overload takes milliseconds, so the default path
            // turns, for example, 15 s into 15000 ms.
            ClearIECacheUsingRunDll32(log, clearFiles, clearCookies, _ieCacheFlushMaxWaitForCompletionSec * 1000);
        }

        //
        public static void ClearIECacheUsingRunDll32(ILogger log, bool clearFiles, bool clearCookies, int maxWaitForCompletionMSec)
        {
            // The timer starts before the process is launched, so its span covers the start, the
            // wait and any kill.
            var loggerTimer = new LoggerTimer(log);

            // What gets deleted: 2 = cookies, 8 = files, 10 = files and cookies.  If neither is requested, the files are cleared.
            int deleteWhat = clearFiles
                                ? clearCookies ? 10 : 8
                                : clearCookies ? 2 : 8;

            // Execute command that will flush Internet-Explorer's cache:
            // There are 2 choices:  Clear Files, or just Cookies...
            string args = String.Format(CultureInfo.InvariantCulture, "InetCpl.cpl,ClearMyTracksByProcess {0}", deleteWhat);

            // Execute "RunDll32.exe" with the arguments
            bool exited = false;
            try
            {
                // The arguments are formatted with the invariant culture. For example, clearFiles
                // and clearCookies both true give "InetCpl.cpl,ClearMyTracksByProcess 10".
                ProcessStartInfo startInfo = new ProcessStartInfo(DefaultFileRunDll32Exe, args);
                // With shell execute off, the executable is started directly as a process rather
                // than through the shell.
                startInfo.UseShellExecute = false;

                using (Process process = Process.Start(startInfo))
                {
                    // With a wait of zero or less, the process is launched and left running
                    // unwatched. exited stays false, and no timing metric is recorded further
                    // down.
                    if (0 < maxWaitForCompletionMSec)
                    {
                        exited = process.WaitForExit(maxWaitForCompletionMSec);
                        // On timeout, the timer's level is raised to Warn and the process is
                        // killed. exited stays false, and that value goes into the metric.
                        if (!exited)
                        {
                            loggerTimer.Level = LoggerLevel.Warn;
                            process.Kill();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures to start, wait on or kill the process are logged as warnings when a
                // logger is given and otherwise ignored. The metric below is still recorded with
                // whatever exited held.
                if (log != null)
                    log.Warn(e);
            }
            //
            if (0 < maxWaitForCompletionMSec)
            {
                // The timer is stopped only on the waiting path, after the process block, so the
                // recorded span includes disposing the process handle.
                loggerTimer.Stop();

                // Very importantly, "ignore" -all- "specifics" about the URL-request in question; we instead don't care -which- server (web-site) requests are being
                // recorded along with this sub-machine-agent's time-lengths..  So see the "(0L, ...)" "time-stamp-portion" of this call..
                TimeIntervalMetricJob timeInterval = TimeIntervalMetricJob.Instance;
                // With no metric job instance, the flush still runs but no duration is recorded.
                if (null != timeInterval)
                {
                    // The key follows the same table as the delete code: files and cookies, files
                    // only, cookies only, or files for the no-flag case.
                    string timeIntervalKey = clearFiles ? clearCookies ? TimeIntervalKeyIECacheFlushCookiesAndFiles
                                                                       : TimeIntervalKeyIECacheFlushFiles
                                                        : clearCookies ? TimeIntervalKeyIECacheFlushCookies
                                                                       : TimeIntervalKeyIECacheFlushFiles;
                    // The elapsed time is rounded to whole milliseconds, so for example 1234.6 ms
                    // is recorded as 1235, along with whether the process exited in time.
                    timeInterval.AddMetric(timeIntervalKey, DateTime.UtcNow, 0L, exited,
                                           (long)Math.Round(loggerTimer.Span.TotalMilliseconds));
                }
            }
        }

        #endregion

        #region Image-Parsing-Support

        // A mask to check for non-black pixels in a given image....
        public const uint BLACK_PIXEL_BIT_MASK = 0xFF010101;
        public const uint WHITE_PIXEL_BIT_MASK = 0x00FFFFFF;
        //
        public static bool CheckImageForNonBlackPixels(byte[] imageData, ref uint argb)
        {
            // Decodes the bytes with System.Drawing and scans rows top to bottom, each left to
            // right, stopping at the first pixel that qualifies. argb is left holding the last
            // pixel read: the qualifying pixel on a hit, or the bottom-right pixel otherwise. Data
            // that is not a valid image makes the Bitmap constructor throw, and the exception
            // reaches the caller.
            bool anythingHappenedInResultImage = false;

            using (MemoryStream ms = new MemoryStream(imageData))
            {
                using (Bitmap resultBitmap = new Bitmap(ms))
                {
                    //
                    int height = resultBitmap.Height;
                    int width = resultBitmap.Width;
                    //
                    for (int i = 0; i < height; i++)
                    {
                        for (int j = 0; j < width; j++)
                        {
                            Color pixelValue = resultBitmap.GetPixel(j, i);
                            argb = (uint)pixelValue.ToArgb();
                            // A pixel qualifies only if some of its low 24 bits are set and its
                            // full value differs from BLACK_PIXEL_BIT_MASK. For example,
                            // 0xFF000000 fails the first test, 0xFF010101 fails the second, and
                            // 0xFF020101 qualifies.
                            if (0x00000000 < (argb & WHITE_PIXEL_BIT_MASK))
                            {
                                if (argb != BLACK_PIXEL_BIT_MASK)
                                {
                                    anythingHappenedInResultImage = true;
                                    // This break only leaves the column loop. The check after it
                                    // stops the row loop.
                                    break;
                                }
                            }
                        }
                        if (anythingHappenedInResultImage)
                        {
                            break;
                        }
                    }
                }

                ms.Close();
            }

            return anythingHappenedInResultImage;
        }

        #endregion
    }
}
