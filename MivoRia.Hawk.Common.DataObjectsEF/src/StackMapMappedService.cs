using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// 	 Represents a table stack_map_mapped_service
    /// </summary>
    [Table("stack_map_mapped_service")]
    public class StackMapMappedService : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// Uses the identity key declared further down; member order does not affect the mapping.
        /// </summary>
        public long ChangeLogId => Id;
        /// <summary>
        /// Reference id for table internet_service
        /// </summary>
        [Column("associated_internet_service_id")]
        public short? AssociatedInternetServiceId { get; set; }
        /// <summary>
        /// Description and DisplayName have no required or length attributes here.
        /// </summary>
        [Column("description")]
        public string Description { get; set; }
        /// <summary>
        /// Kept separate from the associated service id, which is nullable.
        /// </summary>
        [Column("display_name")]
        public string DisplayName { get; set; }
        /// <summary>
        /// Reference id for table division
        /// </summary>
        [Column("division_id")]
        public int DivisionId { get; set; }
        /// <summary>
        /// 			Primary Key for table stack_map_mapped_service
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key, Column("id")]
        public int Id { get; set; }
        /// <summary>
        /// Reference id for table layer
        /// </summary>
        [Column("layer_id")]
        public int? LayerId { get; set; }
        /// <summary>
        /// Reference id for table object_type
        /// </summary>
        [Column("service_object_type_id")]
        public byte ServiceObjectTypeId { get; set; }
        /// <summary>
        /// Read together with ServiceObjectTypeId. It is an int, while other object_id columns in
        /// this set are long.
        /// </summary>
        [Column("service_object_id")]
        public int ServiceObjectId { get; set; }
        /// <summary>
        /// Reference id for table stack_map_utilize_apdex_threshold_setting_type
        /// </summary>
        [Column("stack_map_utilize_apdex_threshold_setting_type_id")]
        public byte StackMapUtilizeApdexThresholdSettingTypeId { get; set; }
        /// <summary>
        /// Reference id for table status_type
        /// </summary>
        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }
        /// <summary>
        /// In this class the create columns come before the change columns; column names, not
        /// order, drive the mapping.
        /// </summary>
        [Column("create_date")]
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// Reference id for table contact
        /// </summary>
        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
        /// <summary>
        /// Required by IChangeAndCreateDate and non-nullable.
        /// </summary>
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }
        /// <summary>
        /// Reference id for table contact
        /// </summary>
        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }
        /// <summary>
        /// Geo filter association is Include; filter geography is Exclude
        /// </summary>
        [Column("geo_filter_is_include")]
        public bool GeoFilterIsInclude { get; set; }
        /// <summary>
        /// Reference id for table smartboard
        /// </summary>
        [Column("smartboard_id")]
        public int SmartboardId { get; set; }
    }
}
