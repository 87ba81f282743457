/*
 * Holds the name and version of the program that created a HAR log, with 'creator' as its JSON
 * parent key constant; equality is the base class's name and version comparison.
 */
using System;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.Har
{
	public class HarCreator : HarNameVersionData, IEquatable<HarCreator>
	{
		#region Json format tags

		internal const string JsonParentKeyCreator = "creator";

		#endregion Json format tags

		public HarCreator()
		{
		}

		public HarCreator(string name, string version) : base(name, version)
		{
		}

		#region IEquatable interface related methods

		public bool Equals(HarCreator other)
		{
			return base.Equals(other);
		}

		#endregion IEquatable interface related methods
	}
}
