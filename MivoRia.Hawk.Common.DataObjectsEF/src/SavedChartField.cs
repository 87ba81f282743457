/*
 * Maps a saved_chart_field row: one typed value attached to a saved chart through SavedChartId,
 * stored as a string with an optional int modifier, plus audit columns.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("saved_chart_field")]
    public class SavedChartField : IDataObject , IChangeAndCreateDate , ICreateDate
    {
        /// <summary>
        /// No setter, so no column is mapped; it returns the long Id as is.
        /// </summary>
        public Int64 ChangeLogId
        {
            get { return this.Id; }
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }

        [Column("saved_chart_id")]
        public long SavedChartId { get; set; }

        [Column("field_type_id")]
        public byte FieldTypeId { get; set; }

        /// <summary>
        /// The value is kept as a string whatever FieldTypeId is, so callers convert it themselves.
        /// </summary>
        [Column("value_string")]
        public string ValueString { get; set; }

        [Column("value_modifier")]
        public int? ValueModifier { get; set; }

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
