/*
 * Who receives a notification. DefaultContacts is zero and is therefore the default.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableNotificationType
    {
        DefaultContacts = 0,
        DefaultAndAdditional = 1,
        DoNotNotify = 2,
        AdditionalContacts = 3
    }
}
