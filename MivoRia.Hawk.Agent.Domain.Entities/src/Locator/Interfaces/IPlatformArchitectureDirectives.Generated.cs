using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces
{
	/// <summary>
	/// Auto generated from schema hawk_agent_foundation_model.LocatorFile
	/// Represents the interface that defines the members available all Locator Entity Interfaces
	/// </summary>


	public interface IPlatformArchitectureDirectives: ILocatorInterface
	{
		/// <summary>
		/// The lowest directive level: only a list of actions, with no nested groups.
		/// </summary>
		IReadOnlyList<IPlatformAction> Actions { get; }
	}
}
