/*
 * Exposes one flag through ICommEngPolicy, StandaloneGatewayModeEnabled, whose protected setter
 * lets a derived class change it after construction.
 */
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Policies;

internal class CommEngPolicy : Policy, ICommEngPolicy
{
	#region Properties

	/// <inheritdoc />
	public bool StandaloneGatewayModeEnabled { get; protected set; } = Default.StandaloneGatewayModeEnabled;

	#endregion

	#region Ctors

	public CommEngPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
		: base(systemPolicy, policyDictionary)
	{
	}

	#endregion

	#region Class: Default

	private static class Default
	{
		#region Properties

		/// <summary>
		/// Standalone gateway mode therefore starts off unless something assigns the property
		/// later.
		/// </summary>
		public const bool StandaloneGatewayModeEnabled = false;

		#endregion
	}

	#endregion
}
