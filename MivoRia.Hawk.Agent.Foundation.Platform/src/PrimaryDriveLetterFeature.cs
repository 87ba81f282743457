/*
 * Supplies Windows operating-system info with a drive letter: "D:" if a D drive exists, otherwise
 * "C:". The drives are scanned on the first read of Feature, and the result is then cached.
 */
using System.IO;
using System.Linq;
using MivoRia.Hawk.Agent.Foundation.Container;

namespace MivoRia.Hawk.Agent.Foundation.Platform.Internal.Windows
{
    [ImplementationTarget(PlatformType.Windows, "PrimaryDriveLetter")]
    internal class PrimaryDriveLetterFeature : IImplementFeatureProperty<IOperatingSystemInfo, string>
    {
        private string _primaryDriveLetter;

        public string Feature
        {
            get
            {
                // The result is never null, so the scan runs once per instance.
                if (_primaryDriveLetter == null)
                {
                    _primaryDriveLetter = LoadPrimaryDriveLetter();
                }
                return _primaryDriveLetter;
            }
        }

        private static string LoadPrimaryDriveLetter()
        {
            // A root like "D:\" trims to "D". With no D drive, FirstOrDefault yields null and "C"
            // is used instead.
            return (Directory.GetLogicalDrives()
                       .Select(l => l.TrimEnd('\\', ':'))
                       .Where(l => l == "D")
                       .FirstOrDefault()
                   ?? "C") + ":";
        }
    }
}
