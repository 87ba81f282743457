using System;

namespace MivoRia.Common.Core.Har
{
	/// <summary>
	/// Provides common browser information for a HarLog or HarPage instance.
	/// </summary>
	public class HarBrowser
		: HarNameVersionData, IEquatable<HarBrowser>
	{
		internal const string JsonParentKeyBrowser = "browser";

		public HarBrowser()
			: base()
		{
		}

		public HarBrowser(string name, string version)
			: base(name, version)
		{
		}

		/// <summary>
		/// Equality is decided only by the name and version held in the base data. An instance
		/// carries nothing else of its own to compare.
		/// </summary>
		public bool Equals(HarBrowser other)
		{
			return base.Equals(other);
		}
	}
}
