/*
 * Maps a dashboard_public_link row, which ties a DashboardId to a UrlSuffix and a description, and
 * carries the usual change and create audit columns. ChangeLogId returns the identity key widened
 * to long.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("dashboard_public_link")]
    public class DashboardPublicLink : IDataObject, IChangeAndCreateDate
    {
        public long ChangeLogId => Id;

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("dashboard_id")]
        public int DashboardId { get; set; }

        /// <summary>
        /// GeneratedDate is a separate column from CreateDate. Neither is nullable and neither is
        /// assigned here, so a value that is never set is saved as DateTime.MinValue.
        /// </summary>
        [Column("generated_date")]
        public DateTime GeneratedDate { get; set; }

        /// <summary>
        /// The suffix is stored as a plain string with no length or format check in this class.
        /// </summary>
        [Column("url_suffix")]
        public string UrlSuffix { get; set; }

        [Column("description")]
        public string Description { get; set; }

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
