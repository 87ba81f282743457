/*
 * Answers platform questions from Environment.OSVersion: the Windows properties require Win32NT
 * and compare the version's major and minor numbers, the Unix check matches the platform ID, and
 * the macOS check adds a directory probe on top of it. Each Windows and Unix property reads the
 * version afresh on every get, while the macOS answer is computed once.
 */
using System;
using System.IO;

namespace MivoRia.Common.Core.Utility
{
    public static class OsDetectionUtility
    {
        public static bool IsWindows2012R2
        {
            get
            {
                Version version = Environment.OSVersion.Version;
                return Environment.OSVersion.Platform == PlatformID.Win32NT && version.Major == 6 && version.Minor == 3;
            }
        }

        public static bool IsWindows2012R2OrLater
        {
            get
            {
                Version version = Environment.OSVersion.Version;
                return Environment.OSVersion.Platform == PlatformID.Win32NT && ((version.Major == 6 && version.Minor >= 3) || version.Major > 6);
            }
        }

        public static bool IsWindows2008
        {
            get
            {
                Version version = Environment.OSVersion.Version;
                // Matches 6.0 and 6.1, so a 6.1 system is true here and in IsWindows2008R2orLater
                // alike.
                return Environment.OSVersion.Platform == PlatformID.Win32NT && version.Major == 6 && version.Minor <= 1;
            }
        }

        public static bool IsWindows2008R2orLater
        {
            get
            {
                Version version = Environment.OSVersion.Version;
                return Environment.OSVersion.Platform == PlatformID.Win32NT && ((version.Major == 6 && version.Minor >= 1) || version.Major > 6);
            }
        }

        public static bool IsWindows2012OrLater
        {
            get
            {
                Version version = Environment.OSVersion.Version;
                // Minor > 1 excludes 6.1; 6.2 and 6.3 pass, and any major above 6 passes
                // regardless of minor.
                return Environment.OSVersion.Platform == PlatformID.Win32NT && ((version.Major == 6 && version.Minor > 1) || version.Major > 6);
            }
        }

        public static bool IsUnix
        {
            get
            {
                PlatformID platform = Environment.OSVersion.Platform;
                return (platform == PlatformID.Unix || platform == PlatformID.MacOSX || (int)platform == 128);
            }
        }

        /// <summary>
        /// Filled once by the static initializer via PrivateIsMac, so directories created or
        /// removed later do not change the result.
        /// </summary>
        public static bool IsMac { get; private set; } = PrivateIsMac;

        private static bool PrivateIsMac
        {
            get
            {
                // Requires a Unix-like platform plus all four root directories; any one missing
                // yields false.
                return IsUnix && Directory.Exists("/Applications") && Directory.Exists("/System") && Directory.Exists("/Users") && Directory.Exists("/Volumes");
            }
        }
    }
}
