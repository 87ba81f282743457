using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// 	 Represents a table tag_type
    /// </summary>
    [Table("tag_type")]
    public class TagType
    {
        /// <summary>
        /// 			Primary Key for table tag_type
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key, Column("id")]
        public byte Id { get; set; }
        /// <summary>
        /// The byte key allows at most 256 tag types.
        /// </summary>
        [Column("name")]
        public string Name { get; set; }
        /// <summary>
        /// Reference id for table string_key
        /// </summary>
        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }
        /// <summary>
        /// Inline text, with an optional string key beside it.
        /// </summary>
        [Column("description")]
        public string Description { get; set; }
        /// <summary>
        /// Reference id for table string_key
        /// </summary>
        [Column("description_string_key_id")]
        public int? DescriptionStringKeyId { get; set; }
        /// <summary>
        /// Create date only; there are no change columns.
        /// </summary>
        [Column("create_date")]
        public DateTime CreateDate { get; set; }
    }
}
