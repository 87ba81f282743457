using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Locator.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Locator.Models
{
	/// <inheritdoc />
	public class PlatformAction : IPlatformAction
	{
		#region IPlatformAction Members

		/// <summary>
		/// Used as documentation
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// The interface is read-only, so these values are set only through the class.
		/// </summary>
		string IPlatformAction.Description => Description;

		/// <inheritdoc />
		public string Id { get; set; }

		string IPlatformAction.Id => Id;

		/// <inheritdoc />
		/// <remarks>
		/// Used to identify.
		/// </remarks>
		public string Name { get; set; }

		string IPlatformAction.Name => Name;

		/// <summary>
		/// Holds information about how the action is called. Name is always required, but valid values vary. <br/>
		/// For example: ref-test-id=123 when Name is http
		/// </summary>
		public IList<IDictionary<string, IList<string>>> Parameters { get; set; }

		/// <summary>
		/// Unlike the other members, the interface gets the mutable list itself, so callers can
		/// change the parameters.
		/// </summary>
		IList<IDictionary<string, IList<string>>> IPlatformAction.Parameters => Parameters;

		#endregion
	}
}
