using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// 	 Represents a table synthetic_monitor_set
    /// </summary>
    [Table("synthetic_monitor_set")]
    public class SyntheticMonitorSet : IDataObject
    {
        /// <summary>
        /// Change log id taken from the int key.
        /// </summary>
        public long ChangeLogId => Id;
        /// <summary>
        /// 			Primary Key for table synthetic_monitor_set
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key, Column("id")]
        public int Id { get; set; }
        /// <summary>
        /// Free text with no constraints declared here.
        /// </summary>
        [Column("name")]
        public string Name { get; set; }
        /// <summary>
        /// Reference id for table status_type
        /// </summary>
        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }
        /// <summary>
        /// Non-nullable here, unlike the nullable flag fields on the location and the package.
        /// </summary>
        [Column("monitor_type_bit_flags")]
        public Int64 MonitorTypeBitFlags { get; set; }
        /// <summary>
        /// A byte, so 0 to 255 jobs per core. The package's JobsPerCoreOther is a nullable byte.
        /// </summary>
        [Column("jobs_per_core")]
        public byte JobsPerCore { get; set; }
        /// <summary>
        /// The column name is spelled "monior_set_bit_flags" and the property must match it
        /// exactly.
        /// </summary>
        [Column("monior_set_bit_flags")]
        public Int32? MoniorSetBitFlags { get; set; }
        /// <summary>
        /// Non-nullable; an unset value saves as DateTime.MinValue.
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

    }
}
