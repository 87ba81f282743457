/*
 * Lists notification targets; DefaultContacts is 0, so an unset field reads as DefaultContacts.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	public enum AvailableNotificationType {
		DefaultContacts,
		DefaultAndAdditional,
		DoNotNotify,
		AdditionalContacts
	}
}
