using MivoRia.Agent.Foundation.Policy.Attributes;



namespace
	MivoRia.Agent.Business.Interfaces.Features;



/// <summary>
/// Feature switches of the agent. No flag is defined yet; FeatureFlagsPolicy is its
/// implementation.
/// </summary>
[PolicyDescription( "Feature flags of the agent." )]
public interface
	IFeatureFlagsPolicy
{
}
