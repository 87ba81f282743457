/*
 * Maps pull_api_limit rows, each a named set of per-minute, per-hour and per-day counts with
 * create and change contact ids.
 */
#pragma warning disable 108
namespace MivoRia.Hawk.Common.DataObjectsEF
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("pull_api_limit")]
    public class PullApiLimit
    {

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// All three counts are non-nullable ints, so every row holds a value for each one, with 0
        /// included.
        /// </summary>
        [Column("per_hour")]
        public int PerHour { get; set; }

        [Column("per_day")]
        public int PerDay { get; set; }

        [Column("per_minute")]
        public int PerMinute { get; set; }

        /// <summary>
        /// The class has change and create contact ids and a create date, but no change date
        /// column. It implements none of the data-object interfaces.
        /// </summary>
        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
