using MivoRia.Agent.Domain.Entities.Locator.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Locator.Models
{
	/// <summary>
	/// Encapsulates the Locator's Main Document object.
	/// </summary>
	public class LocatorDirectives : ILocatorDirectives
	{
		#region ILocatorDirectives Members

		/// <summary>
		/// The locator signature hash of the locator file, for
		/// checking integrity... Not currently implemented.
		/// </summary>
		public string Signature { get; set; }

		/// <summary>
		/// The read-only interfaces expose only getters; writes go through the class.
		/// </summary>
		string ILocatorDirectives.Signature => Signature;

		/// <summary>
		/// The Directives node of the locator file.
		/// </summary>
		public IDirectivesDirectives Directives { get; set; }

		/// <summary>
		/// Returns the same instance that was assigned; no copy is made.
		/// </summary>
		IDirectivesDirectives ILocatorDirectives.Directives => Directives;

		#endregion
	}
}
