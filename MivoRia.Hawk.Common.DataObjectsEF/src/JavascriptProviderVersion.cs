using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF 
{
    /// <summary>
    /// Javascript Provider Version
    /// </summary>
    [Table("javascript_provider_version")]
    public class JavascriptProviderVersion 
    {
        /// <summary>
        /// Major, Minor and Revision are each stored as a byte, so each part ranges from 0 to 255.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// Name corresponding to the release that this version is an update for
        /// </summary>
        [Column("release_name")]
        public string ReleaseName { get; set; }

        /// <summary>
        /// Top level of version number
        /// </summary>
        [Column("major")]
        public byte Major { get; set; }

        /// <summary>
        /// Together with Major and Revision, this forms the version number; for example, Major 2,
        /// Minor 5 and Revision 1 read as 2.5.1.
        /// </summary>
        [Column("minor")]
        public byte Minor { get; set; }

        [Column("revision")]
        public byte Revision { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }
    }
}
