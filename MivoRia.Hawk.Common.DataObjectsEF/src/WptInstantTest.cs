/*
 * Maps wpt_instant_test rows that record a status, creation date, division, synthetic location and
 * waterfall id. Its key is already a long, so ChangeLogId returns it unchanged.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("wpt_instant_test")]
    public class WptInstantTest : IDataObject, ICreateDate
    {

        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// NotMapped leaves this out of the table, so a value set here is neither saved nor read
        /// back, and it stays null on loaded objects.
        /// </summary>
        [NotMapped]
        public int? CreateContactId { get; set; }

        [Column("division_id")]
        public int DivisionId { get; set; }

        [Column("synthetic_location_id")]
        public short SyntheticLocationId { get; set; }

        [Column("waterfall_id")]
        public string WaterfallId { get; set; }

        public long ChangeLogId => Id;
    }
}
