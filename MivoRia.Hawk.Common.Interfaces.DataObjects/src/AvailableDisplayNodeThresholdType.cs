/*
 * Threshold scopes start at 1, so the default value 0 has no name.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailableDisplayNodeThresholdType
	{
		AverageAcrossNodes = 1,
		Run = 2,
		Node = 3
	}
}
