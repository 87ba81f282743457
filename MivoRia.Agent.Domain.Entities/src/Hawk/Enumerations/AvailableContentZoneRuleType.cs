/*
 * Lists content zone rule targets; None is 0, then Host 1 through Url 4.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	public enum AvailableContentZoneRuleType {
		None,
		Host,
		IP,
		HostPath,
		Url
	}
}
