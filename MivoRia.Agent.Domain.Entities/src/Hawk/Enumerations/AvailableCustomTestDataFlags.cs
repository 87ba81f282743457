/*
 * Lists custom test data options as consecutive codes, not bits, so each value stands alone: 1 | 2
 * gives 3, which is ChildrenChecking.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	public enum AvailableCustomTestDataFlags {
		None = 0,
		FormatHttpHeaderKey = 1,
		MetricCounter = 2,
		ChildrenChecking = 3,
		MetricTimingSeconds = 4,
		MetricTimingMicroSeconds = 5,
		ForGlimpseFlex = 6,
		FormatJson = 7
	}
}
