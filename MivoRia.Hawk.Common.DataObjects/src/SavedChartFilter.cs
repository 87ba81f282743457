/*
 * Maps a row of saved_chart_filter, one filter attached to a saved chart through SavedChartId. It
 * is reached from SavedChart.SavedChartFilters, which joins that column to the chart's Id. The
 * class itself holds no reference back to the chart. Id and CreateDate are generated by the
 * database and read back on insert.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table( Name = "saved_chart_filter" )]
    public class SavedChartFilter : IDataObject , IChangeAndCreateDate
    {
        #region IDataObject Members

        /// <summary>
        /// Unmapped; it returns the long Id as is.
        /// </summary>
        public long ChangeLogId
        {
            get { return Id; }
        }
        [Column( Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
        public long Id { get; set; }
        /// <summary>
        /// Required and BIGINT to match SavedChart.Id; a row whose value names no chart appears in
        /// no chart's filter set.
        /// </summary>
        [Column( Name = "saved_chart_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public long SavedChartId { get; set; }
        [Column( Name = "filter_type_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public short FilterTypeId { get; set; }
        [Column( Name = "filter_bit_flags", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
        public int? FilterBitFlags { get; set; }
        /// <summary>
        /// A required flag; a new instance defaults to false.
        /// </summary>
        [Column( Name = "is_exclude", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
        public bool IsExclude { get; set; }
        [Column( Name = "associated_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged )]
        public long? AssociatedId { get; set; }
        /// <summary>
        /// Holds at most 1024 characters and may be null.
        /// </summary>
        [Column( Name = "denormalized_keys", DbType = "NVARCHAR(1024)", UpdateCheck = UpdateCheck.WhenChanged )]
        public string DenormalizedKeys { get; set; }

        #endregion

        #region IChangeAndCreateDate Members

        /// <summary>
        /// The change and create columns stay outside the concurrency check.
        /// </summary>
        [Column( Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
        public DateTime ChangeDate { get; set; }
        [Column( Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
        public int? ChangeContactId { get; set; }
        [Column( Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
        public DateTime CreateDate { get; set; }
        [Column( Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
        public int? CreateContactId { get; set; }

        #endregion
    }
}
