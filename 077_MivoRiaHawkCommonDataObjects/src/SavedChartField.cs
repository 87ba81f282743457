/*
 * Maps one row of saved_chart_field through LINQ to SQL, each row belonging to the saved chart
 * whose Id equals SavedChartId; SavedChart.SavedChartFields loads these rows by that key.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "saved_chart_field")]
    public class SavedChartField : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// Has no Column attribute; exposes the identity key as the change-log key.
        /// </summary>
        public long ChangeLogId => Id;
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        /// <summary>
        /// Required key with no EntityRef back to SavedChart, so this number is the only link and
        /// has to match the parent chart's Id.
        /// </summary>
        [Column(Name = "saved_chart_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long SavedChartId { get; set; }

        [Column(Name = "field_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte FieldTypeId { get; set; }

        /// <summary>
        /// Nullable text capped at 255 characters, with a separate nullable integer modifier beside
        /// it.
        /// </summary>
        [Column(Name = "value_string", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string ValueString { get; set; }

        [Column(Name = "value_modifier", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ValueModifier { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// ChangeDate is not generated and nothing here sets it, while CreateDate is filled by the
        /// database on insert and read back.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
