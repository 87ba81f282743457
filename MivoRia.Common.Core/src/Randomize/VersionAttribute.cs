using System;

namespace MivoRia.Common.Core.Randomize
{
	/// <summary>
	/// Version Attribute
	/// </summary>
    /// <remarks>
    /// Used to indicate that a property or method is the version. The value can be defined using the RandomizeAttribute.
    /// </remarks>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public class VersionAttribute : Attribute
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public VersionAttribute()
		{
		}
	}
}
