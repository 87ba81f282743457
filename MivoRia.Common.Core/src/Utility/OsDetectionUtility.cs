/*
 * Classifies the host OS from Environment.OSVersion: Windows checks compare NT major and minor
 * version numbers and yield false off Win32NT, while the Mac check layers directory probes over
 * the Unix platform test.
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
				if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				{
					return version.Major == 6 && version.Minor == 3;
				}

				return false;
			}
		}

		public static bool IsWindows2012R2OrLater
		{
			get
			{
				Version version = Environment.OSVersion.Version;
				if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				{
					// Example: 10.0 passes via Major > 6; 6.2 fails since its minor is below 3.
					return version.Major == 6 && version.Minor >= 3 || version.Major > 6;
				}

				return false;
			}
		}

		public static bool IsWindows2008
		{
			get
			{
				Version version = Environment.OSVersion.Version;
				if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				{
					// Matches 6.0 and 6.1, so 6.1 also satisfies IsWindows2008R2orLater.
					return version.Major == 6 && version.Minor <= 1;
				}

				return false;
			}
		}

		public static bool IsWindows2008R2orLater
		{
			get
			{
				Version version = Environment.OSVersion.Version;
				if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				{
					return version.Major == 6 && version.Minor >= 1 || version.Major > 6;
				}

				return false;
			}
		}

		public static bool IsWindows2012OrLater
		{
			get
			{
				Version version = Environment.OSVersion.Version;
				if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				{
					// 6.2 qualifies here but not for IsWindows2012R2OrLater.
					return version.Major == 6 && version.Minor > 1 || version.Major > 6;
				}

				return false;
			}
		}

		public static bool IsUnix
		{
			get
			{
				PlatformID platform = Environment.OSVersion.Platform;
				return platform == PlatformID.Unix || platform == PlatformID.MacOSX || platform == (PlatformID)128;
			}
		}

		private static bool PrivateIsMac
		{
			get
			{
				// All four root directories must exist; && skips the disk checks when IsUnix is
				// false.
				return IsUnix && (Directory.Exists(@"/Applications")
								  && Directory.Exists(@"/System")
								  && Directory.Exists(@"/Users")
								  && Directory.Exists(@"/Volumes"));
			}
		}

		/// <summary>
		/// Set once during type initialization, so the directory probes run only once per process.
		/// </summary>
		public static bool IsMac
		{
			get;
			private set;
		} = PrivateIsMac;
	}
}
