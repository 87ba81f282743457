/*
 * Maps a saved_chart_filter row: one include or exclude filter on a saved chart, with a filter
 * type, optional bit flags, an optional associated id and a string of packed keys.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("saved_chart_filter")]
    public class SavedChartFilter   : IDataObject , IChangeAndCreateDate , ICreateDate
    {
        public long ChangeLogId
        {
            get { return this.Id; }
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }

        [Column("saved_chart_id")]
        public long SavedChartId { get; set; }

        /// <summary>
        /// The column is a signed short, so the unsigned FilterTypeId passes through casts that, in
        /// the default unchecked context, reinterpret its bits: 40000 is stored as -25536 and read
        /// back as 40000, while 0 to 32767 are unchanged.
        /// </summary>
        [Column("filter_type_id")]
        public short FilterTypeIdSigned
        {
            get { return (short)this.FilterTypeId; }
            set { this.FilterTypeId = (ushort)value; }
        }

        /// <summary>
        /// NotMapped keeps Entity Framework from mapping this property a second time; code reads
        /// and writes it, while FilterTypeIdSigned carries the value to the column.
        /// </summary>
        [NotMapped]
        public ushort FilterTypeId { get; set; }

        [Column("filter_bit_flags")]
        public int? FilterBitFlags { get; set; }

        [Column("is_exclude")]
        public bool IsExclude { get; set; }

        [Column("associated_id")]
        public long? AssociatedId { get; set; }

        [Column("denormalized_keys")]
        public string DenormalizedKeys { get; set; }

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
