/*
 * Maps an Entity Framework entity to the onprem_agent_license table, with a database-generated
 * long key, division and status columns, two binary columns, and creation and change audit fields
 * exposed through IChangeAndCreateDate.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("onprem_agent_license")]
    public class OnPremAgentLicense : IChangeAndCreateDate
    {
        /// <summary>
        /// ChangeLogId mirrors Id, so it reads zero until the database assigns the identity on
        /// insert.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }
        [Column("division_id")]
        public int DivisionId { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("license_data")]
        public byte[] LicenseData { get; set; }

        [Column("license_data_key")]
        public byte[] LicenseDataKey { get; set; }

        /// <summary>
        /// ChangeDate is non-nullable, so an unset value is written as DateTime.MinValue.
        /// </summary>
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
