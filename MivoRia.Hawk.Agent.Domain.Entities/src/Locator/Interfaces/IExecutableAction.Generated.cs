using System.Linq;

namespace MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces
{
	/// <summary>
	/// Auto generated from schema hawk_agent_foundation_model.LocatorFile
	/// Represents the interface that defines the members available to ?
	/// </summary>


	public interface IExecutableAction
	{
		/// <summary>
		/// Takes no arguments and returns nothing, so an action must carry all its inputs.
		/// </summary>
		void Execute();
	}
}
