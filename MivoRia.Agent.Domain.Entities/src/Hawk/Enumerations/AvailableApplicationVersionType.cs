/*
 * Lists version channels as byte values 1 to 3; a default field's 0 names no member.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	public enum AvailableApplicationVersionType : byte {
		Stable = 1,
		Preview = 2,
		Specific = 3
	}
}
