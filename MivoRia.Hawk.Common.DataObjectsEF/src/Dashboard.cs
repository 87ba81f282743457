/*
 * Maps a dashboard row onto an Entity Framework entity. It implements IDataObject through
 * ChangeLogId, which returns Id as a long, and IChangeAndCreateDate through the four audit
 * columns. The layout, type and flag columns are stored as given, and nothing here validates them.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("dashboard")]
    public class Dashboard : IDataObject, IChangeAndCreateDate
    {

        public long ChangeLogId => Id;

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// ObjectTypeId and ObjectId are nullable independently. Nothing in this class keeps them
        /// both set or both null.
        /// </summary>
        [Column("object_type_id")]
        public byte? ObjectTypeId { get; set; }
        [Column("dashboard_type_id")]
        public byte DashboardTypeId { get; set; }
        [Column("object_id")]
        public long? ObjectId { get; set; }
        [Column("name")]
        public string Name { get; set; }
        [Column("layout_id")]
        public byte LayoutId { get; set; }
        /// <summary>
        /// The flags column is nullable, so a null value and 0 are distinct when stored and when
        /// queried.
        /// </summary>
        [Column("dashboard_bit_flags")]
        public int? DashboardBitFlags { get; set; }
        [Column("section_widths")]
        public string SectionWidths { get; set; }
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
