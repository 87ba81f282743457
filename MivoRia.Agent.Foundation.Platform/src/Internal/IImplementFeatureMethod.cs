/*
 * Feature computed from one argument; TTarget only marks the owning interface for discovery.
 */
namespace MivoRia.Agent.Foundation.Platform.Internal
{
	internal interface IImplementFeatureMethod<TTarget, TReturnType, TArgType>
	{
		TReturnType GetFeature(TArgType arg);
	}
}
