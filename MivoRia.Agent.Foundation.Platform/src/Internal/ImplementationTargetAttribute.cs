using System;

namespace MivoRia.Agent.Foundation.Platform.Internal
{
	/// <summary>
	/// A class may carry several of these, one per platform and target name pair.
	/// </summary>
	[AttributeUsage(
		AttributeTargets.Class,
		Inherited = false, AllowMultiple = true)]
	internal sealed class ImplementationTargetAttribute : Attribute
	{
		public string TargetName { get; private set; }
		public PlatformType TargetPlatformId { get; private set; }
        
        /// <summary>
		/// Initializes a new instance of the ImplementationTargetAttribute class with the specified target platform type.
		/// </summary>
		public ImplementationTargetAttribute(PlatformType targetPlatformId, string targetName)
		{
			TargetPlatformId = targetPlatformId;
			TargetName = targetName;
		}
	}
}
