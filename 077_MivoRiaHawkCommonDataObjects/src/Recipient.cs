/*
 * Holds one recipient's id, first and last name, email and recipient type as a plain object with
 * no LINQ to SQL mapping attributes.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    public class Recipient
    {
        public long Id
        {
            get;
            set;
        }
        public string FirstName
        {
            get;
            set;
        }
        public string LastName
        {
            get;
            set;
        }
        public string Email
        {
            get;
            set;
        }
        public AvailableRecipientType RecipientType
        {
            get;
            set;
        }
    }
}
