using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces
{
	/// <summary>
	/// Auto generated from schema hawk_agent_foundation_model.LocatorFile
	/// Represents the interface that defines the members available all Locator Entity Interfaces
	/// </summary>


	public interface IPlatformVariantDirectives: ILocatorInterface
	{
		/// <summary>
		/// Same action and architecture members as a platform, plus its own Versions.
		/// </summary>
		IReadOnlyList<IPlatformAction> Actions { get; }
		IReadOnlyDictionary<string, IPlatformArchitectureDirectives> Architectures { get; }
		IReadOnlyList<IPlatformAction> PreActions { get; }
		IReadOnlyList<IPlatformAction> PostActions { get; }
		/// <summary>
		/// Keyed by version string.
		/// </summary>
		IReadOnlyDictionary<string, IPlatformTargetDirectives> Versions { get; }
	}
}
