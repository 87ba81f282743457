using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces
{
	/// <summary>
	/// Auto generated from schema hawk_agent_foundation_model.LocatorFile
	/// Represents the interface that defines the members available all Locator Entity Interfaces
	/// </summary>


	public interface IPlatformTargetDirectives: ILocatorInterface
	{
		/// <summary>
		/// Same members as IPlatformVariantDirectives except Versions, so versions cannot nest
		/// inside a version.
		/// </summary>
		IReadOnlyList<IPlatformAction> Actions { get; }
		/// <summary>
		/// Keyed by architecture name.
		/// </summary>
		IReadOnlyDictionary<string, IPlatformArchitectureDirectives> Architectures { get; }
		IReadOnlyList<IPlatformAction> PreActions { get; }
		IReadOnlyList<IPlatformAction> PostActions { get; }
	}
}
