/*
 * Maps wpt_schedule_interval rows, each holding a short interval index for a folder id, along with
 * a create date. ChangeLogId widens the int key to long.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("wpt_schedule_interval")]
    public class WptScheduleInterval : IDataObject, ICreateDate
    {
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// IntervalIndex is a short, so its range is -32768 to 32767.
        /// </summary>
        [Column("interval_index")]
        public short IntervalIndex { get; set; }

        [Column("folder_id")]
        public int FolderId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        public long ChangeLogId => Id;
    }
}
