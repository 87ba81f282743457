/*
 * Maps pull_api_usage rows, each recording a usage count for a client on a date, and exposes them
 * through IDataObject.
 */
#pragma warning disable 108
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("pull_api_usage")]
    public class PullApiUsage : IDataObject
    {
        /// <summary>
        /// Returns the int Id widened to long, so ChangeLogId always equals the key value.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("client_id")]
        public int ClientId { get; set; }

        [Column("usage")]
        public int Usage { get; set; }

        [Column("usage_date")]
        public DateTime UsageDate { get; set; }

        /// <summary>
        /// IsDay is an int rather than a bool, so the column can hold values other than 0 and 1.
        /// </summary>
        [Column("is_day")]
        public int IsDay { get; set; }

        /// <summary>
        /// Consumer id and version are both nullable, so a usage row can exist without either one.
        /// </summary>
        [Column("pull_api_consumer_id")]
        public int? PullApiConsumerId { get; set; }

        [Column("version")]
        public byte? Version { get; set; }
    }
}
