/*
 * Only the first member has an explicit value, so the rest are 1, 2 and 3 by position.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableNotificationType {
        DefaultContacts = 0,
        DefaultAndAdditional,
        DoNotNotify,
        AdditionalContacts
    }
}
