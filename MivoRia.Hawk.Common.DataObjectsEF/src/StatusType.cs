using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// 	 Represents a table status_type
    /// </summary>
    [Table("status_type")]
    public class StatusType : IDataObject
    {
        /// <summary>
        /// The byte key allows at most 256 status values, 0 to 255.
        /// </summary>
        public long ChangeLogId => Id;
        /// <summary>
        /// 			Primary Key for table status_type
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key, Column("id")]
        public byte Id { get; set; }
        /// <summary>
        /// The name is stored inline and also points to a string key, which may be null.
        /// </summary>
        [Column("name")]
        public string Name { get; set; }
        /// <summary>
        /// Reference id for table string_key
        /// </summary>
        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }
        /// <summary>
        /// The description can also be resolved through DescriptionStringKeyId when that is set.
        /// </summary>
        [Column("description")]
        public string Description { get; set; }
        /// <summary>
        /// Reference id for table string_key
        /// </summary>
        [Column("description_string_key_id")]
        public int? DescriptionStringKeyId { get; set; }
        /// <summary>
        /// Create date only; this table has no change audit columns.
        /// </summary>
        [Column("create_date")]
        public DateTime CreateDate { get; set; }
    }
}
