/*
 * Maps one row of saved_chart_filter through LINQ to SQL; each row belongs to a saved chart
 * through SavedChartId and is loaded by SavedChart.SavedChartFilters. A filter carries a required
 * type, an include or exclude switch, optional flags, an optional associated id and optional
 * Unicode text.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "saved_chart_filter")]
    public class SavedChartFilter : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// Has no Column attribute; reuses the identity key as the change-log key.
        /// </summary>
        public long ChangeLogId => Id;
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        /// <summary>
        /// Only link to the parent chart, with no back-reference; it has to equal that chart's Id.
        /// </summary>
        [Column(Name = "saved_chart_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long SavedChartId { get; set; }

        [Column(Name = "filter_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte FilterTypeId { get; set; }

        [Column(Name = "filter_bit_flags", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? FilterBitFlags { get; set; }

        /// <summary>
        /// Non-null BIT mapped to bool, so a new filter starts as false.
        /// </summary>
        [Column(Name = "is_exclude", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public bool IsExclude { get; set; }

        /// <summary>
        /// Optional BIGINT; null is stored as NULL rather than 0.
        /// </summary>
        [Column(Name = "associated_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? AssociatedId { get; set; }

        /// <summary>
        /// Nullable Unicode text up to 1024 characters; nothing here parses or checks its content.
        /// </summary>
        [Column(Name = "denormalized_keys", DbType = "NVARCHAR(1024)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string DenormalizedKeys { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
