/*
 * Lists build types starting at 1; a default field's 0 names no member.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	public enum AvailableApplicationBuildType {
		Debug = 1,
		Release = 2
	}
}
