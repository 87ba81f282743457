namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// Provides and encapsulates an entity that represents the `data_view_dimension` table.
    /// </summary>
    [Table(Name = "data_view_dimension")]
    public class DataViewDimension : IChangeAndCreateDate, IDataObject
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
        /// Gets or sets the `id` of this instance.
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
            // Lazy read through the EntityRef. An attached instance loads the parent data_view row
            // on first access, keyed by DataViewId (INT). The dimension's own Id is BIGINT, but
            // the parent key is INT.
            get
            {
                // Null when nothing has been assigned and no context can load the parent. Callers
                // that walk from a dimension to its view must handle that case.
                return _dataViewRef.Entity;
            }
            // Only the cached parent changes here. DataViewId, the non-nullable column that is
            // actually written, stays as it was, so set both when you move a dimension to another
            // view.
            set
            {
                // After this assignment the EntityRef counts as loaded. A later change to
                // DataViewId does not reload the parent through this property.
                _dataViewRef.Entity = value;
            }
        }

        /// <summary>
        /// Gets or sets the dimension-id of this instance.
        /// </summary>
        [Column(Name = "dimension_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte DimensionId { get; set; }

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
        /// Gets or sets the dimension-flags of this instance.
        /// </summary>
        [Column(Name = "dimension_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DimensionFlags { get; set; }

        /// <summary>
        /// Gets or sets the regex-flags of this instance.
        /// </summary>
        [Column(Name = "regex_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? RegexFlags { get; set; }

        /// <summary>
        /// Gets or sets the replacement-filter-flags of this instance.
        /// </summary>
        [Column(Name = "replacement_filter_flags", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ReplacementFilterFlags { get; set; }

        /// <summary>
        /// Gets or sets the denormalized-filter of this instance.
        /// </summary>
        [Column(Name = "denormalized_filter", DbType = "NVARCHAR(1024)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string DenormalizedFilter { get; set; }

        /// <summary>
        /// Gets or sets the change-date of this instance.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Gets or sets the change-contact-id of this instance.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        #region ICreateDate Members

        /// <summary>
        /// Gets or sets the create-date of this instance.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Gets or sets the create-contact-id of this instance.
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        #endregion ICreateDate Members

        /// <summary>
        /// Constructs an instance of the `DataViewDimension` type.
        /// </summary>
        public DataViewDimension()
        {
            // Starts from an empty EntityRef so the association is resolved by DataViewId when
            // first read. CreateDate is generated by the database here and synced back on insert,
            // so callers need not set it.
            _dataViewRef = default(EntityRef<DataView>);
        }
    }
}
