/*
 * Holds an architecture's platform actions and exposes the same list through the read-only
 * interface view.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Locator.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Locator.Models
{
	/// <inheritdoc />
	public class PlatformArchitectureDirectives : IPlatformArchitectureDirectives
	{
		#region IPlatformArchitectureDirectives Members

		/// <inheritdoc />
		public IList<IPlatformAction> Actions { get; set; }

		/// <summary>
		/// Yields the same list when it also implements IReadOnlyList, as List&lt;T&gt; and arrays
		/// do; otherwise null.
		/// </summary>
		IReadOnlyList<IPlatformAction> IPlatformArchitectureDirectives.Actions => Actions as IReadOnlyList<IPlatformAction>;

		#endregion
	}
}
