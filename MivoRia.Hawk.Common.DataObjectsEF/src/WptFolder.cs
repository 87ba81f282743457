/*
 * Maps the wpt_test_folder table, whose name differs from the class name. Each row holds one
 * schedule setup: repetitions, day-interval granularity, optional time zone, a required start and
 * an optional end time, a status, test option flags, and audit columns. It carries its own
 * identity Id and a separate FolderId column, and ChangeLogId returns Id widened to long, not
 * FolderId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("wpt_test_folder")]
    public class WptFolder : IDataObject, IChangeAndCreateDate
    {
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("version")]
        public string Version { get; set; }

        [Column("folder_id")]
        public int FolderId { get; set; }

        /// <summary>
        /// RunRepetitions is a byte and ScheduleDayIntervalGranularity a short, so values above 255
        /// and 32767 respectively cannot be stored.
        /// </summary>
        [Column("run_repetitions")]
        public byte RunRepetitions { get; set; }

        [Column("schedule_day_interval_granularity")]
        public short ScheduleDayIntervalGranularity { get; set; }
        
        [Column("timezone_id")]
        public byte? TimeZoneId { get; set; }

        [Column("start_time")]
        public DateTime StartTime { get; set; }

        [Column("end_time")]
        public DateTime? EndTime { get; set; }

        [Column("status_type_id")]
        [System.ComponentModel.DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// A non-nullable int of option bits, so up to 32 flags fit and an unset folder reads 0.
        /// </summary>
        [Column("test_option_bit_flags")]
        public int TestOptionBitFlags { get; set; }

        public long ChangeLogId => Id;

    }
}
