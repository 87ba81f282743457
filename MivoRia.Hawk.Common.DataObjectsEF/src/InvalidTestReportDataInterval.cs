/*
 * Entity Framework mapping of invalid_test_report_data_interval rows. Each row is a time window
 * from IntervalStart to IntervalEnd, with optional scoping columns, a reason id, optional bit
 * flags, a status, cleanup fields and a note. It is exposed as IDataObject with
 * IChangeAndCreateDate stamps, and ChangeLogId reuses the int key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// Holds intervals in which test data should not be used in any aggregated tables
    /// </summary>
    [Table("invalid_test_report_data_interval")]
    public class InvalidTestReportDataInterval : IDataObject, IChangeAndCreateDate
    {
        #region mapping

        /// <summary>
        /// Returns the LogRecord Id
        /// </summary>
        public long ChangeLogId
        {
            get
            {
                return Id;
            }
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// The scoping columns below are all nullable, so a row may leave any of object type,
        /// object id, synthetic location and monitor flags unset.
        /// </summary>
        [Column("object_type_id")]
        public byte? ObjectTypeId { get; set; }

        [Column("object_id")]
        public long? ObjectId { get; set; }

        [Column("synthetic_location_id")]
        public short? SyntheticLocationId { get; set; }

        [Column("monitor_type_bit_flags")]
        public long? MonitorTypeBitFlags { get; set; }

        /// <summary>
        /// Both bounds are non-nullable DateTime values, so every row has a start and an end; no
        /// ordering between them is checked here.
        /// </summary>
        [Column("interval_start")]
        public DateTime IntervalStart { get; set; }

        [Column("interval_end")]
        public DateTime IntervalEnd { get; set; }

        /// <summary>
        /// Unlike the flags below, a reason is required: this byte cannot be null.
        /// </summary>
        [Column("invalid_test_report_data_reason_id")]
        public byte InvalidTestReportDataReasonId { get; set; }

        [Column("invalid_test_report_data_bit_flags")]
        public int? InvalidTestReportDataBitFlags { get; set; }  

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("cleanup_date")]
        public DateTime? CleanupDate { get; set; }

        [Column("revoke_cleanup")]
        public bool? RevokeCleanup { get; set; }

        [Column("note")]
        public string Note { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
        #endregion
    }
}
