using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces
{
	/// <summary>
	/// Auto generated from schema hawk_agent_foundation_model.LocatorFile
	/// Represents the interface that defines the members available all Locator Entity Interfaces
	/// </summary>


	public interface IPlatformAction: ILocatorInterface
	{
		string Description { get; }
		string Id { get; }
		string Name { get; }
		/// <summary>
		/// A list of dictionaries; each dictionary maps a parameter name to several string values.
		/// </summary>
		IList<IDictionary<string, IList<string>>> Parameters { get; }
	}
}
