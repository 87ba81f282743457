/*
 * Maps a restricted_ip_access row that holds one IP, CIDR range or domain string, optionally
 * scoped to an object by type code and id, plus a status code and audit columns.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("restricted_ip_access")]
    public class RestrictedIPAccess : IChangeAndCreateDate , ICreateDate
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Both scope columns are nullable, so a row may name no object at all; the class does not
        /// require the two to be set together.
        /// </summary>
        [Column("object_type_id")]
        public byte? ObjectTypeId { get; set; }

        [Column("object_id")]
        public long? ObjectId { get; set; }

        [Column("ip_cidr_or_domain")]
        public string IpCidrOrDomain { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
