using System.IO;
using System.Linq;

namespace MivoRia.Agent.Foundation.Platform.Internal.Windows
{
	[ImplementationTarget(PlatformType.Windows, "PrimaryDriveLetter")]
	internal class PrimaryDriveLetterFeature : IImplementFeatureProperty<IOperatingSystemInfo, string>
	{
		public string Feature
		{
			get
			{
				if (_primaryDriveLetter == null) _primaryDriveLetter = LoadPrimaryDriveLetter();
				return _primaryDriveLetter;
			}
		}

		/// <summary>
		/// Uses "D" when the drive list has an entry for drive "D", otherwise "C", then adds a
		/// colon.
		/// </summary>
		private static string LoadPrimaryDriveLetter()
		{
			var letter = Directory.GetLogicalDrives()
                .Select(l => l.TrimEnd('\\', ':')).Where(l => l == "D")
                .FirstOrDefault() ?? "C";
			letter += ":";
			return letter;
		}

		private string _primaryDriveLetter;
	}
}
