/*
 * Maps an sla_purge_item row: a named interval with a reason, running from IntervalStart to
 * IntervalEnd for a division, plus a byte of bit flags, a status code and audit columns.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("sla_purge_item")]
    public class SLAPurgeItem : IDataObject , IChangeAndCreateDate , ICreateDate
    {
        
        /// <summary>
        /// Getter-only, so no column is mapped; it returns the int Id widened to long.
        /// </summary>
        public long ChangeLogId
        {
            get { return this.Id; }
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("division_id")]
        public int DivisionId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("reason")]
        public string Reason { get; set; }

        /// <summary>
        /// Both bounds are non-nullable DateTime values, and nothing here checks that IntervalStart
        /// comes before IntervalEnd.
        /// </summary>
        [Column("interval_start")]
        public DateTime IntervalStart { get; set; }

        [Column("interval_end")]
        public DateTime IntervalEnd { get; set; }

        /// <summary>
        /// A byte of flags holds at most eight independent bits.
        /// </summary>
        [Column("sla_purge_item_bit_flags")]
        public byte SLAPurgeItemBitFlags { get; set; }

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
