/*
 * Holds a recipient's numeric id, first and last name, email address and recipient type, with no
 * behavior.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    public class Recipient
    {
        public long Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public AvailableRecipientType RecipientType { get; set; }
    }
}
