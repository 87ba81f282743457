namespace MivoRia.Agent.Foundation.Platform.Internal.Linux
{
	/// <summary>
	/// Linux has no drive letters: paths built as PrimaryDriveLetter + "/..." stay rooted at "/"
	/// (the Windows default "C:" would make them relative).
	/// </summary>
	[ImplementationTarget(PlatformType.Linux, "PrimaryDriveLetter")]
	[ImplementationTarget(PlatformType.MacOsx, "PrimaryDriveLetter")]
	internal class PrimaryDriveLetterFeature : IImplementFeatureProperty<IOperatingSystemInfo, string>
	{
		public string Feature => string.Empty;
	}
}
