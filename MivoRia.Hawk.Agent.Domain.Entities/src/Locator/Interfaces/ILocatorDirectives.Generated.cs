using System.Linq;
using System.Runtime.CompilerServices;

namespace MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces
{
	/// <summary>
	/// Auto generated from schema hawk_agent_foundation_model.LocatorFile
	/// Represents the interface that defines the members available to ?
	/// </summary>

	public interface ILocatorDirectives : ILocatorInterface
	{
		/// <summary>
		/// Signature sits beside the directives it belongs to.
		/// </summary>
		string Signature { get; }
		/// <summary>
		/// Holds aliases, includes, nodes and platforms.
		/// </summary>
		IDirectivesDirectives Directives { get; }
	}
}
