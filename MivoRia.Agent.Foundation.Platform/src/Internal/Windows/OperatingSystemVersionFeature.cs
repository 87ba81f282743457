/*
 * Supplies the Windows VersionInfo feature from GetVersionEx and caches the first result. A failed
 * native call throws out of the getter.
 */
using System;

namespace MivoRia.Agent.Foundation.Platform.Internal.Windows
{
	[ImplementationTarget(PlatformType.Windows, "VersionInfo")]
	internal class OperatingSystemVersionFeature : IImplementFeatureProperty<IOperatingSystemInfo, Version>
	{
		public Version Feature
		{
			get
			{
				if (_version == null) _version = LoadVersionInfo();
				return _version;
			}
		}

		private static Version LoadVersionInfo()
		{
			var windowsVersionInfo = NativeApi.GetVersionEx();
			// The service pack goes into Revision as major<<16 | minor, so service pack 1.0 gives
			// 65536.
			return new Version((int)windowsVersionInfo.dwMajorVersion,
				(int)windowsVersionInfo.dwMinorVersion,
				(int)windowsVersionInfo.dwBuildNumber,
				windowsVersionInfo.wServicePackMajor << 16 | windowsVersionInfo.wServicePackMinor);
		}

		private Version _version;
	}
}
