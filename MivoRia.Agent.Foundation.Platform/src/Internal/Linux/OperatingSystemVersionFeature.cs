/*
 * Supplies the Linux VersionInfo feature by reading /etc/os-release when that file exists. Each
 * line is split on '=' into a key/value table, with surrounding double quotes removed from the
 * value. The VERSION value is cut at its first space, and the leading token is parsed into a
 * four-part Version with any missing parts set to zero. A missing file, key or space, or a token
 * that does not parse, yields null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MivoRia.Agent.Foundation.Platform.Internal.Linux
{
	[ImplementationTarget(PlatformType.Linux, "VersionInfo")]
	internal class OperatingSystemVersionFeature : IImplementFeatureProperty<IOperatingSystemInfo, Version>
	{
		public Version Feature
		{
			get
			{
				// Only a non-null result is cached, so a failed lookup is retried on every access.
				if (_version == null) _version = LoadVersionInfo();
				return _version;
			}
		}

		private static Version LoadVersionInfo()
		{
			Version versionInfo = null;

            if (File.Exists("/etc/os-release"))
            {
	            // Debian target volume.
                versionInfo = LoadDebianStyleVersionInfo();
            }

            return versionInfo;
		}

		private static IReadOnlyDictionary<string, string> LoadDebianOsReleaseInfoTable()
		{
			IReadOnlyDictionary<string, string> debianVInfoTable;
			var osReleaseFileEntries = File.ReadAllLines(Debian.OsReleaseFile);

			debianVInfoTable = osReleaseFileEntries.ToDictionary(entry_ =>
			{
				var entryParts = entry_.Split(Debian.OsReleaseFileEntryDelimiter);
				return entryParts[0];
			}, entry_ =>
			{
				var entryParts = entry_.Split(Debian.OsReleaseFileEntryDelimiter);
				return entryParts[1].Trim(DoubleQuotes);

			});
			return debianVInfoTable;
		}

		private static Version LoadDebianStyleVersionInfo()
		{
			var releaseInfoTable = LoadDebianOsReleaseInfoTable();

            Version osVersionInfo = null;
			osVersionInfo = TryParseUbuntuVersionInfo(releaseInfoTable);

			return osVersionInfo;
		}

		private static Version TryParseUbuntuVersionInfo(IReadOnlyDictionary<string, string> osReleaseInfoTable)
		{
			Version parsedResult = null;
			// A VERSION entry such as "22.04 LTS" arrives here with its quotes already stripped.
			if (!osReleaseInfoTable.TryGetValue("VERSION", out var versionInfo))
				return null;

			versionInfo = versionInfo.Trim();
			var indexOfDelimiter = versionInfo.IndexOf(' ');
			// A value with no space has no separable leading token, so it yields null.
			if (indexOfDelimiter < 0)
				return null;
			
			var actualVersion = versionInfo.Substring(0, indexOfDelimiter);
			// Version.TryParse needs at least two parts, so a bare "20" becomes "20.0".
			if (actualVersion.IndexOfAny(VersionPartsDelimiter) < 0)
				actualVersion += ".0";
            if (!Version.TryParse(actualVersion, out var versionInfoFromToken))
                return null;
            // Parts that are not set read as -1 and are replaced with 0, so "22.04.3" gives
            // 22.4.3.0.
            parsedResult = new Version(
                versionInfoFromToken.Major != -1 ? versionInfoFromToken.Major : 0,
                versionInfoFromToken.Minor != -1 ? versionInfoFromToken.Minor : 0,
                versionInfoFromToken.Build != -1 ? versionInfoFromToken.Build : 0,
                versionInfoFromToken.Revision != -1 ? versionInfoFromToken.Revision : 0);

			return parsedResult;
		}

		private Version _version;

		private static readonly char[] DoubleQuotes = {'"'};
		private static readonly char[] VersionPartsDelimiter = { '.' };
        
        /// <remarks>
        /// Contains knowledge about the target version of Linux this supports.
        /// </remarks>
        private class Debian
		{
			public const string OsReleaseFile = "/etc/os-release";
			public const string OsReleaseFileVersionEntryKey = "VERSION";

			public static readonly char[] OsReleaseFileEntryDelimiter = {'='};
		}
	}
}
