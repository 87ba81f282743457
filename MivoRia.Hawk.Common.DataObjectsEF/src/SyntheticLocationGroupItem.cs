using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// 	 Represents a table synthetic_location_group_item
    /// </summary>
    [Table("synthetic_location_group_item")]
    public class SyntheticLocationGroupItem : IChangeAndCreateDate
    {
        /// <summary>
        /// 			Primary Key for table synthetic_location_group_item
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key, Column("id")]
        public int Id { get; set; }
        /// <summary>
        /// Reference id for table synthetic_location_group
        /// </summary>
        [Column("synthetic_location_group_id")]
        public int SyntheticLocationGroupId { get; set; }
        /// <summary>
        /// Reference id for table status_type
        /// </summary>
        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }
        /// <summary>
        /// This class does not implement IDataObject, so it has no ChangeLogId.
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
        /// Read with ObjectTypeId below, so a group item can point at different kinds of object.
        /// </summary>
        [Column("object_id")]
        public int ObjectId { get; set; }
        /// <summary>
        /// Reference id for table object_type
        /// </summary>
        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }
    }
}
