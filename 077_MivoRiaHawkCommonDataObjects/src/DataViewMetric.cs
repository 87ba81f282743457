namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// Provides and encapsulates an entity that represents the `data_view_metric` table.
    /// </summary>
    [Table(Name = "data_view_metric")]
    public class DataViewMetric : IChangeAndCreateDate, IDataObject
    {
        /// <summary>
        /// Pertains to the reference to the data-view that this instance is associated with.
        /// </summary>
        private EntityRef<DataView> _dataViewRef;

        #region IDataObject Members

        /// <summary>
        /// Gets the change-log identifier for this instance.
        /// </summary>
        public long ChangeLogId => this.Id;

        #endregion IDataObject Members

        /// <summary>
        /// Gets or sets the id of this instance.
        /// </summary>
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the data-view-id of this instance.
        /// </summary>
        [Column(Name = "data_view_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DataViewId { get; set; }

        /// <summary>
        /// Gets or sets the data-view of this instance.
        /// </summary>
        [Association(Storage = "_dataViewRef", ThisKey = "DataViewId")]
        public DataView DataView
        {
            // Reading follows the EntityRef. For an instance attached to a DataContext, the
            // data_view row matching DataViewId is loaded on first access and then kept.
            get
            {
                // Null if no parent was assigned and none could be loaded, for example on a new
                // metric that is not yet attached.
                return _dataViewRef.Entity;
            }
            // The setter replaces only the referenced object. DataViewId is not updated in this
            // setter, and that column is what gets persisted, so keep it consistent with the
            // assigned view.
            set
            {
                // Once assigned, the EntityRef holds this value as loaded and no longer defers to
                // the database for this instance.
                _dataViewRef.Entity = value;
            }
        }

        /// <summary>
        /// Gets or sets the metric-type-id of this instance.
        /// </summary>
        [Column(Name = "metric_type_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short MetricTypeId { get; set; }

        /// <summary>
        /// Gets or sets the associated-id of this instance.
        /// </summary>
        [Column(Name = "associated_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? AssociatedId { get; set; }

        /// <summary>
        /// Gets or sets the associated-key of this instance.
        /// </summary>
        [Column(Name = "associated_key", DbType = "NVARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string AssociatedKey { get; set; }

        /// <summary>
        /// Gets or sets the metric-flags of this instance.
        /// </summary>
        [Column(Name = "metric_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? MetricFlags { get; set; }

        /// <summary>
        /// Gets or sets the filter-min of this instance.
        /// </summary>
        [Column(Name = "filter_min", DbType = "REAL", UpdateCheck = UpdateCheck.WhenChanged)]
        public float? FilterMin { get; set; }

        /// <summary>
        /// Gets or sets the filter-max of this instance.
        /// </summary>
        [Column(Name = "filter_max", DbType = "REAL", UpdateCheck = UpdateCheck.WhenChanged)]
        public float? FilterMax { get; set; }

        /// <summary>
        /// Gets or sets the change-date of this instance.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Gets or sets the change-contact-id of this instance.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }

        #region ICreateDate Members

        /// <summary>
        /// Gets or sets the create-date of this instance.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Gets or sets the creator-contact-id of this instance.
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }

        #endregion ICreateDate Members

        /// <summary>
        /// Constructs an instance of `MivoRia.Hawk.Common.DataObjects.DataViewMetric`.
        /// </summary>
        public DataViewMetric()
        {
            // Starts from an empty EntityRef so the parent is resolved lazily. As in the
            // dimension mapping, create_date is marked IsDbGenerated here, so the database
            // supplies CreateDate on insert and it is read back afterwards.
            _dataViewRef = default(EntityRef<DataView>);
        }
    }
}
