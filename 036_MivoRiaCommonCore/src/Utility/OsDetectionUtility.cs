using System;
using System.IO;

namespace MivoRia.Common.Core.Utility
{
    /// <summary>
    /// Checks the OS version.
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms724832(v=vs.85).aspx
    /// https://msdn.microsoft.com/en-us/library/system.environment.osversion.aspx
    /// 
    /// Major Minor Platform
    /// 6       3       0x00                              Win8Or2012
    /// 6       3       0x80                              Win8Or2012 before KB2858728
    /// 6       3       PRODUCT_WORKSTATION               Win8Or2012.1
    /// 6       3       PRODUCT_WORKSTATION               Win8Or2012.2 (Windows 8.1 Update)
    /// 6       2       PRODUCT_WORKSTATION               Win8
    /// 6       1       0x00                              Win7 or Windows Server 2008 R2
    /// 6       1       0x80                              BeforeWin7
    /// 6       1       PRODUCT_WORKSTATION               Win7
    /// 6       0       0x00                              Vista or Windows Server 2008
    /// 6       0       0x80                              BeforeVista
    /// 6       0       PRODUCT_WORKSTATION               Vista
    /// 5       2       0x80                              XP64
    /// 5       2       VER_SUITE_WH_SERVER               Server2003 + WHSBackup
    /// 5       2       0x00                              Server2003
    /// 5       1       0x80                              XP
    /// 5       0       0x80                              Win2000
    /// 4       90      0x80                              WinME
    /// 4       10      0x80                              Win98
    /// 4       0       0x80                              Win95old
    /// </summary>
    public static class OsDetectionUtility
    {
        /// <summary>
        /// Does an actual check to see if Windows 2012R2 - full name is "Windows Server 2012 R2" (or Windows 8.1 Client).
        /// </summary>
        public static bool IsWindows2012R2
        {
            get
            {
                var v = Environment.OSVersion.Version;
                // Version 6.3 is shared by Windows Server 2012 R2 and Windows 8.1, so both match.
                return Environment.OSVersion.Platform == PlatformID.Win32NT && v.Major == 6 && v.Minor == 3;
            }
        }

        public static bool IsWindows2012R2OrLater
        {
            get
            {
                var v = Environment.OSVersion.Version;
                // Any major version above 6 also passes, so a release reporting 10 counts as
                // later.
                return Environment.OSVersion.Platform == PlatformID.Win32NT && (v.Major == 6 && v.Minor >= 3 || v.Major > 6);
            }
        }

        public static bool IsWindows2008
        {
            get
            {
                var v = Environment.OSVersion.Version;
                // Matches both 6.0 and 6.1, which covers Vista, Server 2008, Windows 7 and Server
                // 2008 R2.
                return Environment.OSVersion.Platform == PlatformID.Win32NT && v.Major == 6 && v.Minor <= 1;
            }
        }

        public static bool IsWindows2008R2orLater
        {
            get
            {
                var v = Environment.OSVersion.Version;
                return Environment.OSVersion.Platform == PlatformID.Win32NT && (v.Major == 6 && v.Minor >= 1 || v.Major > 6);
            }
        }

        public static bool IsWindows2012OrLater
        {
            get
            {
                var v = Environment.OSVersion.Version;
                // Strictly above 6.1: 6.2 and 6.3 pass, as does any major version above 6.
                return Environment.OSVersion.Platform == PlatformID.Win32NT && (v.Major == 6 && v.Minor > 1 || v.Major > 6);
            }
        }

        public static bool IsUnix
        {
            get
            {
                var os = Environment.OSVersion.Platform;
                // The cast value 128 is accepted as Unix as well.
                return (os == PlatformID.Unix)
                    || (os == PlatformID.MacOSX)
                    || ((int)os == 128);
            }
        }

        private static bool PrivateIsMac
        {
            get
            {
                // Checks four top-level directories; any Unix system that has all four counts as a
                // Mac.
                return IsUnix
                    && Directory.Exists("/Applications")
                    && Directory.Exists("/System")
                    && Directory.Exists("/Users")
                    && Directory.Exists("/Volumes");
            }
        }

        /// <summary>
        /// Evaluated once at type initialization, so later changes to the file system are not seen.
        /// </summary>
        public static bool IsMac { get; private set; } = PrivateIsMac;
    }
}
