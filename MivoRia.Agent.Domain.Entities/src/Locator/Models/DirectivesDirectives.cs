using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Domain.Entities.Locator.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Locator.Models
{
	/// <inheritdoc />
	public class DirectivesDirectives : IDirectivesDirectives
	{
		#region IDirectivesDirectives Members

		/// <summary>
		/// Maps Aliases to the collection of replacements.
		/// </summary>
		/// <remarks>
		/// {@.AliasName} will be replaced automatically with all of the list entries for that key.
		/// </remarks>
		public IDictionary<string, IList<string>> Aliases { get; set; }

		/// <summary>
		/// A read-only copy of the assigned dictionary, with each list exposed as IReadOnlyList;
		/// null when no dictionary is assigned.
		/// </summary>
		IReadOnlyDictionary<string, IReadOnlyList<string>> IDirectivesDirectives.Aliases =>
			Aliases?.ToDictionary(kv => kv.Key, kv => kv.Value as IReadOnlyList<string> ??
				(kv.Value == null ? null : new List<string>(kv.Value)));

		/// <summary>
		/// Determines if any include files are present.
		/// </summary>
		/// <remarks>
		/// Each file inserted into the Directives object will have it's <see cref="LocatorIncludeSource"/> 
		/// data merged into the <see cref="Nodes"/> and <see cref="Platforms"/>. 
		/// When included files are inserted, any <see cref="Aliases"/> data will be merged. Conflicting entries will overwrite 
		/// the earlier defined <see cref="Aliases"/>.
		/// </remarks>
		public IList<ILocatorIncludeSource> Includes { get; set; }

		/// <summary>
		/// Null unless the assigned list also implements IReadOnlyList; List&lt;T&gt; and arrays
		/// do.
		/// </summary>
		IReadOnlyList<ILocatorIncludeSource> IDirectivesDirectives.Includes =>
			Includes as IReadOnlyList<ILocatorIncludeSource>;

		public ITargetNodesList Nodes { get; set; }
		
		ITargetNodesList IDirectivesDirectives.Nodes => Nodes;

		/// <summary>
		/// Contains the data for each platform and its associated
		/// architectures and nodes.
		/// </summary>
		public IDictionary<string, IPlatformTypeDirectives> Platforms { get; set; }

		/// <summary>
		/// Null unless the assigned dictionary implements IReadOnlyDictionary with the same value
		/// type; Dictionary&lt;TKey, TValue&gt; does.
		/// </summary>
		IReadOnlyDictionary<string, IPlatformTypeDirectives> IDirectivesDirectives.Platforms =>
			Platforms as IReadOnlyDictionary<string, IPlatformTypeDirectives>;

		#endregion
	}
}
