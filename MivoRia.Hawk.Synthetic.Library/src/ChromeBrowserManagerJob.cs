namespace MivoRia.Hawk.Synthetic.Library
{
    using MivoRia.Common.Core;
    using MivoRia.Common.Core.Extensions;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Shared;
    using MivoRia.Common.Shared.SafeRegex;
    using MivoRia.Hawk.Synthetic.Library.BusinessObjects;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text.RegularExpressions;
    using Regex = MivoRia.Common.Shared.SafeRegex.Regex;

    /// <summary>
    /// A browser instance descriptor (similar to IE capabilities).
    /// </summary>
    public class ChromeInstanceInfo
    {
        /// <summary>
        /// The default user agent browser chrome 19 format class version for google chrome
        /// </summary>
        private static readonly string DefaultUserAgentBrowserChrome19Format = GetDefaultChromeUserAgentString("536.5");

        /// <summary>
        /// The default user agent browser chrome 25 format class version for google chrome
        /// </summary>
        private static readonly string DefaultUserAgentBrowserChrome25Format = GetDefaultChromeUserAgentString("537.22");

        /// <summary>
        /// The default user agent browser chrome 29 format class version for google chrome
        /// </summary>
        private static readonly string DefaultUserAgentBrowserChrome29Format = GetDefaultChromeUserAgentString("537.36");

        /// <summary>
        /// The default user agent browser chrome format class version for google chrome
        /// </summary>
        private static readonly string DefaultUserAgentBrowserChromeFormat = GetDefaultChromeUserAgentString("535.4");

        /// <summary>
        /// The regex single version number
        /// </summary>
        private static readonly Regex RegexSingleVersionNumber = new Regex(@"([\d]+)");

        /// <summary>
        /// The regex version
        /// </summary>
        private static readonly Regex RegexVersion = new Regex(@"^(\d+\.\d+\.\d+\.\d+)", RegexOptions.Compiled);

        /// <summary>
        /// The regex version more
        /// </summary>
        private static readonly Regex RegexVersionMore = new Regex(@"^(\d+\.\d+\.\d+\.\d+\.\d+)", RegexOptions.Compiled);

        /// <summary>
        /// Gets or sets the chrome flash path.
        /// </summary>
        public string ChromeFlashPath { get; set; }

        /// <summary>
        /// Gets or sets the chrome flash version.
        /// </summary>
        public string ChromeFlashVersion { get; set; }

        /// <summary>
        /// Gets or sets chrome path.
        /// </summary>
        /// <value>The chrome path.</value>
        public string ChromePath { get; set; }

        /// <summary>
        /// Gets a value indicating whether chrome use NPAPI flash.
        /// </summary>
        /// <value><c>true</c> if chrome use NPAPI flash; otherwise, <c>false</c>.</value>
        public bool ChromeUseNPAPIFlash { get; set; }

        /// <summary>
        /// Gets the minor version.
        /// </summary>
        /// <value>
        /// The minor version.
        /// </value>
        public int CpChromeMinorVersion { get; set; }

        /// <summary>
        /// Gets a value indicating whether disable accelerated switches.
        /// </summary>
        /// <value><c>true</c> if disable accelerated switches; otherwise, <c>false</c>.</value>
        public bool DisableAcceleratedSwitches { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether enable net log.
        /// </summary>
        /// <value><c>true</c> if enable net log; otherwise, <c>false</c>.</value>
        public bool EnableNetLog { get; set; }

        /// <summary>
        /// Gets or sets the file info.
        /// </summary>
        public FileInfo FileInfo { get; set; }

        /// <summary>
        /// Gets the google version.
        /// </summary>
        public string GoogleVersion { get; private set; }

        /// <summary>
        /// Gets the major version.
        /// </summary>
        /// <value>
        /// The major version.
        /// </value>
        public int MajorVersion { get; private set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; private set; } = "mivoria_chrome";
        /// <summary>
        /// Gets the streaming timeout.
        /// </summary>
        public string StreamingTimeout { get; private set; }

        /// <summary>
        /// Gets a value indicating whether using master preference.
        /// </summary>
        public bool UsingMasterPreference { get; private set; }

        /// <summary>
        /// Gets the user agent.
        /// </summary>
        public string UserAgent { get; private set; }
        /// <summary>
        /// Gets the version.
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Parses the major version.
        /// </summary>
        /// <param name="version">The version.</param>
        private static int ParseMajorVersion(string version)
        {
            int majorVersion = 0;
            // The major version is the text before the first dot, so "120.0.6099.109" gives 120.
            // If there is no dot, the string starts with a dot, or the text is not numeric, the
            // result stays 0, because TryParse writes 0 on failure.
            int indexOfFirstDot = version.IndexOf('.');
            if (indexOfFirstDot > 0)
            {
                int.TryParse(version.Substring(0, indexOfFirstDot), out majorVersion);
            }

            return majorVersion;
        }

        /// <summary>
        /// Parses the minor version.
        /// </summary>
        /// <param name="version">The version.</param>
        private static int ParseMinorVersion(string version)
        {
            int minorVersion = 0;
            // The minor version is the segment after the last dot, so "120.0.6099.109" gives 109.
            // If there is no dot or the tail is not numeric, the result is 0.
            int indexOfLastDot = version.LastIndexOf('.');
            if (indexOfLastDot > 0)
            {
                int.TryParse(version.Substring(indexOfLastDot + 1), out minorVersion);
            }

            return minorVersion;
        }

        /// <summary>
        /// Parses the google version.
        /// </summary>
        /// <param name="version">The version.</param>
        private static string ParseGoogleVersion(string version)
        {
            // This needs at least one dot. With none, LastIndexOf returns -1 and Substring throws,
            // so the constructor fails on a version such as "120". Example: "120.0.6099.109" gives
            // "120.0.6099".
            int indexOfLastDot = version.LastIndexOf('.');
            return version.Substring(0, indexOfLastDot);
        }

        /// <summary>
        /// Path is parsed with the platform separator. It and info are expected to describe the
        /// same binary, but nothing here checks that they match.
        /// </summary>
        public ChromeInstanceInfo(string version, string path, FileInfo info)
        {
            this.ChromePath = path;
            this.FileInfo = info;
            this.Version = version;
            // These parsers run in this order, so a null version throws at the first IndexOf
            // before any other field is set. A version with no dot gets past the first two parsers
            // but throws in ParseGoogleVersion.
            this.MajorVersion = ChromeInstanceInfo.ParseMajorVersion(version);
            this.CpChromeMinorVersion = ChromeInstanceInfo.ParseMinorVersion(version);
            this.GoogleVersion = ChromeInstanceInfo.ParseGoogleVersion(version);

            // The name is the file name without its last extension. For example,
            // "/opt/x/chrome.bin" gives "chrome". If the path has no separator, or the file name
            // has no extension or only starts with a dot, the default name is kept.
            int lastDirSeparator = path.LastIndexOf(Path.DirectorySeparatorChar);
            if (lastDirSeparator >= 0)
            {
                string nameWithExt = path.Substring(lastDirSeparator + 1);
                int indexOfLastDot = nameWithExt.LastIndexOf('.');
                // The check is > 0 rather than >= 0, so a hidden file such as ".chrome" keeps the
                // default name instead of becoming empty.
                if (indexOfLastDot > 0)
                {
                    this.Name = nameWithExt.Substring(0, indexOfLastDot);
                }
            }

            // The thresholds are checked from highest to lowest, so 29 and above always uses the
            // 537.36 template. A major version that failed to parse is 0 and falls through to the
            // 535.4 template.
            this.UserAgent = string.Format(
                CultureInfo.InvariantCulture,
                this.MajorVersion >= 29
                    ? ChromeInstanceInfo.DefaultUserAgentBrowserChrome29Format
                    : this.MajorVersion >= 25
                        ? ChromeInstanceInfo.DefaultUserAgentBrowserChrome25Format
                        : this.MajorVersion >= 19
                            ? ChromeInstanceInfo.DefaultUserAgentBrowserChrome19Format
                            : ChromeInstanceInfo.DefaultUserAgentBrowserChromeFormat,
                ChromeInstanceInfo.GetChromeVersionForUserAgent(version));

            // The flash version is derived from the full version string, not from MajorVersion.
            this.ChromeFlashVersion = SyntheticNodeUtility.CheckBrowserChromeFlashVersionPPAPI(version);

            // this is the instance pepper flash binary location
            this.ChromeFlashPath = FileUtility.ConcatenateDirectoryAndFile(FileUtility.ConcatenateDirectoryAndFile(this.FileInfo.DirectoryName, "PepperFlash"), "libpepflashplayer.so");

            // determine if using master preference file
            string masterPreferencePath = FileUtility.ConcatenatePaths(this.FileInfo.Directory.ToString(), "master_preferences");

            // This is sampled once, at construction. A preferences file created or removed later
            // is not reflected.
            this.UsingMasterPreference = File.Exists(masterPreferencePath);
        }
        /// <summary>
        /// Gets the default chrome user agent string.
        /// </summary>
        /// <param name="safariVersion">The safari version.</param>
        internal static string GetDefaultChromeUserAgentString(string safariVersion)
        {
            // The doubled braces survive this pass as a literal {0}. Example: "536.5" gives
            // "...AppleWebKit/536.5 (KHTML, like Gecko) Chrome/{0} Safari/536.5", which the
            // constructor formats a second time with the Chrome version.
            return string.Format(
                CultureInfo.InvariantCulture,
                "Mozilla/5.0 (X11; Linux x86_64; Mivoria) AppleWebKit/{0} (KHTML, like Gecko) Chrome/{{0}} Safari/{0}",
                safariVersion);
        }

        /// <summary>
        /// Gets the chrome version for user agent.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <exception cref="System.ArgumentException">The version must not be empty or null.</exception>
        public static string GetChromeVersionForUserAgent(string version)
        {
            // Null or empty input is rejected explicitly here. Any other string is passed through
            // even if it has no numeric prefix.
            if (string.IsNullOrEmpty(version))
            {
                throw new ArgumentException("The version must not be empty or null.");
            }

            string result = version;

            System.Text.RegularExpressions.Match m = RegexVersion.Match(result);
            if (m.Success)
            {
                result = m.Groups[1].ToString();
            }

            return result;
        }
    }

    /// <summary>
    /// For defining flags, etc
    /// Ref - "/usr/lib64/chromium-browser/locales/ flags:./chrome/common/pref_names.cc 
    /// Ref - "/usr/lib64/chromium-browser/locales/ flags:.\chrome\common\chrome_switches.cc 
    /// </summary>
    internal struct ChromeFlag
    {
        /// <summary>
        /// The flag literal
        /// </summary>
        public string FlagLiteral;

        /// <summary>
        /// The maximum support major version
        /// </summary>
        public int MaximumSupportMajorVersion;

        /// <summary>
        /// The minimum support major version
        /// </summary>
        public int MinimumSupportMajorVersion;

        /// <summary>
        /// The supported major versions
        /// </summary>
        public ISet<int> SupportedMajorVersions;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChromeFlag"/> struct
        /// </summary>
        /// <param name="flagLiteral">
        /// The flag literal.
        /// </param>
        /// <param name="minVersion">
        /// The minimum version.
        /// </param>
        /// <param name="maxVersion">
        /// The maximum version.
        /// </param>
        /// <param name="supportedVersions">
        /// The supported versions.
        /// </param>
        public ChromeFlag(string flagLiteral, int minVersion, int maxVersion, ISet<int> supportedVersions)
        {
            // The four fields are stored as given. No check is made that the minimum is at most
            // the maximum, and the set may be null. Because it is a struct, copies share the same
            // set instance.
            this.FlagLiteral = flagLiteral;
            this.MinimumSupportMajorVersion = minVersion;
            this.MaximumSupportMajorVersion = maxVersion;
            this.SupportedMajorVersions = supportedVersions;
        }
    }

    /// <summary>
    /// For holding the application cache and the id for the persistent cache instance
    /// </summary>
    internal struct PersistentCacheValue
    {
        /// <summary>
        /// The application index
        /// </summary>
        public int ApplicationIndex;

        /// <summary>
        /// The cache instance identifier
        /// </summary>
        public int CacheInstanceId;

        /// <summary>
        /// The chrome cache directory path
        /// </summary>
        public string ChromeCacheDirectoryPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="PersistentCacheValue"/> struct
        /// </summary>
        /// <param name="cacheInstanceId">
        /// The cache instance identifier.
        /// </param>
        /// <param name="applicationIndex">
        /// The application index.
        /// </param>
        /// <param name="chromeCacheDirectoryPath">
        /// Directory path for the chrome cache.
        /// </param>
        public PersistentCacheValue(int cacheInstanceId, int applicationIndex, string chromeCacheDirectoryPath)
        {
            // The values are stored as given. The struct is copied by value, but the path string
            // is shared.
            this.CacheInstanceId = cacheInstanceId;
            this.ApplicationIndex = applicationIndex;
            this.ChromeCacheDirectoryPath = chromeCacheDirectoryPath;
        }
    }
}
