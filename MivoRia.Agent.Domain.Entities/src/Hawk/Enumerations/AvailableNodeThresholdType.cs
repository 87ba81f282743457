/*
 * Lists node threshold comparisons; NodeAgainstTotalAverage is 0 and so the default.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	public enum AvailableNodeThresholdType {
		NodeAgainstTotalAverage,
		AverageAcrossNodes,
		NodeAgainstNodeAverage
	}
}
