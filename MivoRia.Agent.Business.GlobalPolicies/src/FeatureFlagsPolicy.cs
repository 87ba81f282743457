/*
 * Exposes IFeatureFlagsPolicy through the Policy base alone; the constructor only hands both
 * dependencies to that base and adds no members.
 */
using MivoRia.Agent.Business.Interfaces.Features;
using MivoRia.Agent.Foundation.Policy;



namespace
	MivoRia.Agent.Business.Internal.Features;



internal class
	FeatureFlagsPolicy :
	Policy,
	IFeatureFlagsPolicy
{
	public
		FeatureFlagsPolicy(
			ISystemPolicy systemPolicy,
			IPolicyDictionary policyDictionary
		)
		: base( systemPolicy, policyDictionary )
	{
		// do nothing
	}
}
