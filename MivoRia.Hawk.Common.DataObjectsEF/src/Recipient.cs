/*
 * A plain class with no table or column attributes that holds a recipient's id, name, email and
 * recipient type.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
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
