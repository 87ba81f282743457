using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// 	 Represents a table string_key
    /// </summary>
    [Table("string_key")]
    public class StringKey
    {
        /// <summary>
        /// 			Primary Key for table string_key
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key, Column("id")]
        public int Id { get; set; }
        /// <summary>
        /// This table is what other tables' name and description string key ids refer to.
        /// </summary>
        [Column("name")]
        public string Name { get; set; }
        /// <summary>
        /// Reference id for table status_type
        /// </summary>
        [Column("status_type_id"), DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }
        /// <summary>
        /// The status column above uses DefaultValue, which does not set the C# property, so a new
        /// object's StatusTypeId is 0 either way.
        /// </summary>
        [Column("create_date")]
        public DateTime CreateDate { get; set; }
    }
}
