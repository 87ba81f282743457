/*
 * Lists configuration stages from 1 to 4; a default field's 0 names no member.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	public enum AvailableApplicationConfigurationType {
		Development = 1,
		QA = 2,
		Staging = 3,
		Production = 4
	}
}
