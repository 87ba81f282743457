using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// 	 Represents a table synthetic_monitor_package
    /// </summary>
    [Table("synthetic_monitor_package")]
    public class SyntheticMonitorPackage : IDataObject
    {
        /// <summary>
        /// Change log id taken from the int key.
        /// </summary>
        public long ChangeLogId => Id;
        /// <summary>
        /// 			Primary Key for table synthetic_monitor_package
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key, Column("id")]
        public int Id { get; set; }
        /// <summary>
        /// Reference id for table object_type
        /// </summary>
        [Column("object_type_id")]
        public byte? ObjectTypeId { get; set; }
        /// <summary>
        /// Nullable like ObjectTypeId, so a package need not be tied to any object.
        /// </summary>
        [Column("object_id")]
        public int? ObjectId { get; set; }
        [Column("name")]
        public string Name { get; set; }
        /// <summary>
        /// Reference id for table status_type
        /// </summary>
        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }
        /// <summary>
        /// The "Other" fields are nullable; null means no value of that kind is stored for this
        /// package.
        /// </summary>
        [Column("jobs_per_core_other")]
        public byte? JobsPerCoreOther { get; set; }
        /// <summary>
        /// A 64-bit flag set, like the location's MonitorTypeBitFlags.
        /// </summary>
        [Column("monitor_type_bit_flags_other")]
        public Int64? MonitorTypeBitFlagsOther { get; set; }
        /// <summary>
        /// The day counts are short, so each is at most 32767 days.
        /// </summary>
        [Column("storage_days_capture_data")]
        public short StorageDaysCaptureData { get; set; }
        /// <summary>
        /// Same short range as StorageDaysCaptureData.
        /// </summary>
        [Column("storage_days_report_data")]
        public short StorageDaysReportData { get; set; }
        /// <summary>
        /// Same short range as StorageDaysCaptureData.
        /// </summary>
        [Column("storage_days_waterfall_data")]
        public short StorageDaysWaterfallData { get; set; }
        /// <summary>
        /// Written through the change audit columns even though the class implements only
        /// IDataObject.
        /// </summary>
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }
        /// <summary>
        /// Reference id for table contact
        /// </summary>
        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }
        /// <summary>
        /// Non-nullable; an unset value saves as DateTime.MinValue.
        /// </summary>
        [Column("create_date")]
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// Reference id for table contact
        /// </summary>
        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// Not stored in the table. It stays null unless the loading code fills it in.
        /// </summary>
        [NotMapped]
        public int? CountNodes { get; set; }
    }
}
