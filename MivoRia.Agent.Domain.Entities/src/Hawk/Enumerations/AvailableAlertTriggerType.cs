/*
 * Lists alert trigger types; None is 0, so an unset field reads as None.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	public enum AvailableAlertTriggerType {
		None,
		Default,
		PercentageDeviationFromAverage,
		PercentageOther
	}
}
