using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces
{
	/// <summary>
	/// Auto generated from schema hawk_agent_foundation_model.LocatorFile
	/// Represents the interface that defines the members available all Locator Entity Interfaces
	/// </summary>


	public interface ITargetNodesList: ILocatorInterface
	{

		/// <summary>
		/// Include and Exclude are separate string lists; a name may appear in both.
		/// </summary>
		IReadOnlyList<string> Include { get; }
		/// <summary>
		/// List of node names to exclude.
		/// </summary>
		IReadOnlyList<string> Exclude { get; }


	}
}
