/*
 * Maps client_agreement rows, each storing a ClientId with a first and last name, an email and an
 * IP address, plus a creation stamp.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// Implements ICreateDate but not IChangeAndCreateDate and has no change columns, so rows carry
    /// only their creation time and contact.
    /// </summary>
    [Table("client_agreement")]
    public class ClientAgreement : IDataObject, ICreateDate
    {
        public long ChangeLogId
        {
            get { return Id; }
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("client_id")]
        public int ClientId { get; set; }

        [Column("first_name")]
        public string FirstName { get; set; }

        [Column("last_name")]
        public string LastName { get; set; }

        [Column("email")]
        public string Email { get; set; }

        /// <summary>
        /// Kept as a string, so any text form of the address fits.
        /// </summary>
        [Column("ip_address")]
        public string IpAddress { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
