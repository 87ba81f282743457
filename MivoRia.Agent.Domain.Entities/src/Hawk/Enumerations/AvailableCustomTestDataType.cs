/*
 * Splits custom test data into Dimension at 0 and Metric at 1.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	public enum AvailableCustomTestDataType {
		Dimension,
		Metric
	}
}
