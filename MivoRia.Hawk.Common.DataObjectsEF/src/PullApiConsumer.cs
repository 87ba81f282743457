/*
 * Maps pull_api_consumer rows, each linking a division and a contact to a status, a name, key,
 * secret and token strings, daily caps, and last-login and token-expiry dates. Audit columns
 * record who created and changed the row.
 */
#pragma warning disable 108
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("pull_api_consumer")]
    public class PullApiConsumer : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// Returns the int Id widened to long, so ChangeLogId always equals the key value.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("division_id")]
        public int DivisionId { get; set; }

        [Column("contact_id")]
        public int ContactId { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// Key, secret and token are plain string columns. The entity stores whatever values are
        /// assigned and does not transform them.
        /// </summary>
        [Column("consumer_key")]
        public string ConsumerKey { get; set; }

        [Column("consumer_secret")]
        public string ConsumerSecret { get; set; }

        [Column("consumer_token")]
        public string ConsumerToken { get; set; }

        /// <summary>
        /// LastLoginDate is nullable and stays null until a value is set.
        /// </summary>
        [Column("last_login_date")]
        public DateTime? LastLoginDate { get; set; }

        /// <summary>
        /// Allocated IPs are packed into one string column, and no parsing is done here.
        /// </summary>
        [Column("denormalized_allocated_ips")]
        public string DenormalizedAllocatedIps { get; set; }

        /// <summary>
        /// There are two separate nullable daily caps. Each can be null on its own, and null is
        /// distinct from a cap of 0.
        /// </summary>
        [Column("max_per_day")]
        public int? MaxPerDay { get; set; }

        [Column("max_per_day_v2")]
        public int? MaxPerDayV2 { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// Token expiry is nullable, so any comparison against it must handle rows where it is
        /// null.
        /// </summary>
        [Column("token_expiry_date")]
        public DateTime? TokenExpiryDate { get; set; }
    }
}
