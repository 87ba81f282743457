using System;

namespace MivoRia.Agent.Foundation.Platform
{
	/// <summary>
	/// Immutable api endpoint for the host operating system.
	/// </summary>
	public interface IOperatingSystemInfo
	{
		PlatformType TypeId { get; }

		/// <remarks><b>null</b> indicates that no information about the OS version is known, or an error occurred.</remarks>
		/// <returns>A <see cref="Version"/> instance containing the operating system's version information.</returns>
		Version VersionInfo { get; }

		/// <summary>
		/// This property is defined as the primary volume where the 64-bit operating system is running from.
		/// </summary>
		string PrimaryDriveLetter { get; }
	}
}
