/*
 * Maps visualization rows: an optional owning object (type and id), name, description, status,
 * raw-data flag, data format, script id, settings flags, metrics count, image and library ids, and
 * audit columns. Several property names differ from their column names, so the names in the Column
 * attributes are the ones to use when writing SQL. ChangeLogId widens the int key to long for
 * IDataObject.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("visualization")]
    public class Visualization : IDataObject, IChangeAndCreateDate
    {
        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("object_type_id")]
        public byte? ObjectTypeId { get; set; }

        [Column("object_id")]
        public long? ObjectId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("description")]
        public string Description { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        [Column("is_raw_data")]
        public bool? IsRawData { get; set; }

        /// <summary>
        /// DataFormat holds the data_format_id column as a nullable byte id, not a format object.
        /// </summary>
        [Column("data_format_id")]
        public byte? DataFormat { get; set; }

        /// <summary>
        /// ScriptId reads the visualization_script_id column and is non-nullable, so every row
        /// carries a script id.
        /// </summary>
        [Column("visualization_script_id")]
        public int ScriptId { get; set; }

        /// <summary>
        /// Settings holds the settings_flags int. MetricsCount below holds max_metrics_count as a
        /// nullable byte, so its range is 0 to 255.
        /// </summary>
        [Column("settings_flags")]
        public int Settings { get; set; }

        [Column("max_metrics_count")]
        public byte? MetricsCount { get; set; }

        [Column("image_id")]
        public byte ImageId { get; set; }

        [Column("library_id")]
        public byte? LibraryId { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }

        public long ChangeLogId => Id;

    }
}
