/*
 * Lists alert trigger levels; Warning is 0 and so the default, and the values don't rank severity.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	public enum AvailableAlertTriggerLevel {
		Warning,
		Critical,
		Information
	}
}
