/*
 * Maps a data_view_dimension row onto an Entity Framework entity. The dimension id is unsigned in
 * C# but signed in the database, and a mapped short property converts between the two. Other
 * columns hold associated id or key data, flag sets and a denormalized filter string, and the
 * audit columns back both date interfaces.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("data_view_dimension")]
    public class DataViewDimension : IChangeAndCreateDate, ICreateDate, IDataObject
    {
        public long ChangeLogId => Id;

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }

        [Column("data_view_id")]
        public int DataViewId { get; set; }

        /// <summary>
        /// Column for the actual row into the database using an EF mapping.
        /// Backed by DimensionId.
        /// </summary>
        [Column("dimension_id")]
        public short DimensionIdSigned
        {
            // The cast reinterprets the bits, so values above 32767 read back negative in the
            // column. For example, DimensionId 40000 stores as -25536, and 65535 stores as -1.
            get => (short)DimensionId;
            // Reading -25536 from the database sets DimensionId back to 40000, so the round trip
            // is lossless over the whole ushort range. Code should assign DimensionId, because
            // setting this property only changes DimensionId.
            set => DimensionId = (ushort)value;
        }

        /// <summary>
        /// Not mapped row to allow setting the DimensionId within C# directly for ushort type.
        /// </summary>
        [NotMapped]
        public ushort DimensionId { get; set; }

        [Column("associated_id")]
        public int? AssociatedId { get; set; }

        [Column("associated_key")]
        public string AssociatedKey { get; set; }
        [Column("dimension_flags")]
        public int? DimensionFlags { get; set; }
        [Column("regex_flags")]
        public int? RegexFlags { get; set; }
        [Column("replacement_filter_flags")]
        public byte? ReplacementFilterFlags { get; set; }
        [Column("denormalized_filter")]
        public string DenormalizedFilter { get; set; }
        /// <summary>
        /// This one flag set is a long while the other flag columns are int or byte. Bits above 31
        /// therefore only fit here.
        /// </summary>
        [Column("report_type_filter_flags")]
        public long? ReportTypeFilterFlags { get; set; }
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
