/*
 * Maps a data_view row onto an Entity Framework entity with nullable object references, a required
 * site type and category, and optional report type, metric type and flags. ChangeLogId widens the
 * int identity key to long, and the audit columns back IChangeAndCreateDate.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("data_view")]
    public class DataView : IDataObject, IChangeAndCreateDate
    {
        public long ChangeLogId => Id;

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// ObjectTypeId and ObjectId are nullable independently, with nothing here tying them
        /// together.
        /// </summary>
        [Column("object_type_id")]
        public byte? ObjectTypeId { get; set; }
        [Column("description")]
        public string Description { get; set; }
        [Column("glimpse_site_type_id")]
        public byte GlimpseSiteTypeId { get; set; }
        [Column("object_id")]
        public long? ObjectId { get; set; }
        [Column("name")]
        public string Name { get; set; }
        /// <summary>
        /// DefaultValue is metadata only and assigns nothing. A new instance holds 0 simply because
        /// that is the default for byte, and the database default is not applied while the property
        /// sends 0 on insert.
        /// </summary>
        [Column("status_type_id")]
        [DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }
        [Column("additional_metric_data_type_id")]
        public byte? AdditionalMetricDataTypeId { get; set; }
        [Column("report_type_id")]
        public byte? ReportTypeId { get; set; }
        /// <summary>
        /// A null Flags value and 0 are distinct stored states.
        /// </summary>
        [Column("flags")]
        public int? Flags { get; set; }
        /// <summary>
        /// CategoryId and GlimpseSiteTypeId are non-nullable bytes, so an unset value is saved as
        /// 0.
        /// </summary>
        [Column("category_id")]
        public byte CategoryId { get; set; }
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }
        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }
        [Column("create_date")]
        public DateTime CreateDate { get; set; }
        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
