using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// 	 Represents a table spotlight
    /// </summary>
    [Table("spotlight")]
    public class Spotlight : IChangeAndCreateDate
    {
        /// <summary>
        /// 			Primary Key for table spotlight
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key, Column("id")]
        public int Id { get; set; }
        /// <summary>
        /// Reference id for table spotlight_type
        /// </summary>
        [Column("spotlight_type_id")]
        public byte SpotlightTypeId { get; set; }
        /// <summary>
        /// Reference id for table object_type
        /// </summary>
        [Column("object_type_id")]
        public byte ObjectTypeId { get; set; }
        /// <summary>
        /// Nullable, unlike ObjectTypeId, so a row may name an object type with no particular
        /// object.
        /// </summary>
        [Column("object_id")]
        public long? ObjectId { get; set; }
        /// <summary>
        /// Reference id for table metric_type
        /// </summary>
        [Column("metric_type_id")]
        public short? MetricTypeId { get; set; }
        /// <summary>
        /// Held as a raw string; it is not parsed or validated here.
        /// </summary>
        [Column("json_parameters")]
        public string JsonParameters { get; set; }
        /// <summary>
        /// Reference id for table status_type
        /// </summary>
        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }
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
