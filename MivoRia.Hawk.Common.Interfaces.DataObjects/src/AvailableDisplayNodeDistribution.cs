/*
 * Ways test runs are spread over nodes; Random is 0, so it is the default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailableDisplayNodeDistribution
	{
		Random,
		Concurrent,
		Even
	}
}
