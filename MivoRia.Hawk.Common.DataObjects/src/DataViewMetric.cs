/*
 * Maps one row of data_view_metric: a metric type with an optional associated id and key, flags
 * and a min–max filter, attached to a DataView through data_view_id. The long Id is generated by
 * the database and read back on insert, and ChangeLogId returns it unchanged. CreateDate is
 * likewise generated and synced on insert.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "data_view_metric")]
    public class DataViewMetric : IChangeAndCreateDate, ICreateDate, IDataObject
    {
        /// <summary>
        /// Backs the DataView association. LINQ to SQL fills it by the name given in Storage, so
        /// renaming this field requires updating that string as well.
        /// </summary>
        private EntityRef<DataView> _dataViewRef;

        public long ChangeLogId => Id;

        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        [Column(Name = "data_view_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DataViewId { get; set; }

        /// <summary>
        /// ThisKey names DataViewId, and with no OtherKey the match is made against DataView's
        /// primary key Id. The setter only replaces the held entity and leaves DataViewId as it is.
        /// </summary>
        [Association(ThisKey = "DataViewId", Storage = "_dataViewRef")]
        public DataView DataView
        {
            get { return _dataViewRef.Entity; }
            set { _dataViewRef.Entity = value; }
        }

        [Column(Name = "metric_type_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short MetricTypeId { get; set; }

        [Column(Name = "associated_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? AssociatedId { get; set; }

        [Column(Name = "associated_key", DbType = "NVARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string AssociatedKey { get; set; }

        [Column(Name = "metric_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? MetricFlags { get; set; }

        /// <summary>
        /// Both bounds are nullable REAL values mapped to float, so either end of the range may be
        /// absent.
        /// </summary>
        [Column(Name = "filter_min", DbType = "REAL", UpdateCheck = UpdateCheck.WhenChanged)]
        public float? FilterMin { get; set; }

        [Column(Name = "filter_max", DbType = "REAL", UpdateCheck = UpdateCheck.WhenChanged)]
        public float? FilterMax { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }
    }
}
