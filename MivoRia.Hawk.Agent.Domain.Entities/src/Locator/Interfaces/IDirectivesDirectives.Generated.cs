using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces
{
	/// <summary>
	/// Auto generated from schema hawk_agent_foundation_model.LocatorFile
	/// Represents the interface that defines the members available all Locator Entity Interfaces
	/// </summary>


	public interface IDirectivesDirectives: ILocatorInterface
	{
		/// <summary>
		/// Each alias name maps to a list of strings.
		/// </summary>
		IReadOnlyDictionary<string, IReadOnlyList<string>> Aliases { get; }
		IReadOnlyList<ILocatorIncludeSource> Includes { get; }
		/// <summary>
		/// Include and Exclude lists of node names are held in Nodes.
		/// </summary>
		ITargetNodesList Nodes { get; }
		/// <summary>
		/// Keyed by platform name.
		/// </summary>
		IReadOnlyDictionary<string, IPlatformTypeDirectives> Platforms { get; }
	}
}
