using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// 	 Represents a table storage
    /// </summary>
    [Table("storage")]
    public class Storage : IDataObject
    {
        /// <summary>
        /// The short key widens to long for the change log.
        /// </summary>
        public long ChangeLogId => Id;
        /// <summary>
        /// 			Primary Key for table storage
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key, Column("id")]
        public short Id { get; set; }
        /// <summary>
        /// Inline name, with an optional string key beside it.
        /// </summary>
        [Column("name")]
        public string Name { get; set; }
        /// <summary>
        /// Reference id for table string_key
        /// </summary>
        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }
        /// <summary>
        /// Reference id for table status_type
        /// </summary>
        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }
        /// <summary>
        /// Non-nullable; an unset value saves as DateTime.MinValue.
        /// </summary>
        [Column("create_date")]
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// The three storage amounts are short, which caps each at 32767; their units are not fixed
        /// here.
        /// </summary>
        [Column("capture_storage")]
        public short CaptureStorage { get; set; }
        /// <summary>
        /// Same short range as CaptureStorage.
        /// </summary>
        [Column("waterfall_storage")]
        public short WaterfallStorage { get; set; }
        /// <summary>
        /// Same short range as CaptureStorage.
        /// </summary>
        [Column("raw_data_storage")]
        public short RawDataStorage { get; set; }
    }
}
