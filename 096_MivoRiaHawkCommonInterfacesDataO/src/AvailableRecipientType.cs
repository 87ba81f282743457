/*
 * Recipient kinds: Contact 0 (the default), ContactGroup 1 and Email 2.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableRecipientType
    {
        Contact = 0,
        ContactGroup = 1,
        Email = 2,
    }
}
