using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// 	 Represents a table synthetic_monitor_package_set_association
    /// </summary>
    [Table("synthetic_monitor_package_set_association")]
    public class SyntheticMonitorPackageSetAssociation : IDataObject
    {
        /// <summary>
        /// Change log id taken from the int key.
        /// </summary>
        public long ChangeLogId => Id;
        /// <summary>
        /// 			Primary Key for table synthetic_monitor_package_set_association
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key, Column("id")]
        public int Id { get; set; }
        /// <summary>
        /// Reference id for table synthetic_monitor_set
        /// </summary>
        [Column("synthetic_monitor_set_id")]
        public int SyntheticMonitorSetId { get; set; }
        /// <summary>
        /// Reference id for table synthetic_monitor_package
        /// </summary>
        [Column("synthetic_monitor_package_id")]
        public int SyntheticMonitorPackageId { get; set; }
        /// <summary>
        /// Audit dates are present even though no date interface is implemented, so they must be
        /// set explicitly.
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
