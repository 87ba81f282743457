/*
 * Feature exposed as a value; TTarget only marks the owning interface for discovery.
 */
namespace MivoRia.Agent.Foundation.Platform.Internal
{
	internal interface IImplementFeatureProperty<TTarget, TType>
	{
		TType Feature {get;}
	}
}
