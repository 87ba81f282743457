/*
 * Exposes a contact's first and last name as settable strings.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public interface IContactObject
    {
        string FirstName { get; set; }

        string LastName { get; set; }
    }
}
