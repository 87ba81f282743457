/*
 * Maps glimpse_site_blacklist_entry, a regex pattern with optional flags and a blacklist type that
 * can attach to another object through an object type id and object id pair. It implements no data
 * object interfaces, so it has no ChangeLogId.
 */
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("glimpse_site_blacklist_entry")]
    public partial class GlimpseSiteBlacklistEntry
    {
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("object_type_id")]
        public byte? ObjectTypeId { get; set; }

        [Column("object_id")]
        public long? ObjectId { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// Stored as a byte, so the type id ranges from 0 to 255.
        /// </summary>
        [Column("glimpse_site_blacklist_type_id")]
        public byte GlimpseSiteBlacklistTypeId { get; set; }

        [Column("regex_pattern")]
        public string RegexPattern { get; set; }

        /// <summary>
        /// The flags are nullable independently of the pattern, so a pattern can be stored with no
        /// flags.
        /// </summary>
        [Column("regex_flags")]
        public int? RegexFlags { get; set; }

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
