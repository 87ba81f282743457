namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// Provides and encapsulates an entity representing the `data_view_association` table.
    /// </summary>
    [Table(Name = "data_view_association")]
    public class DataViewAssociation : ICreateDate, IDataObject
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

        #endregion

        /// <summary>
        /// Gets or sets the `id` of this instance.
        /// </summary>
        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the `data_view_id` of this instance.
        /// </summary>
        [Column(Name = "data_view_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DataViewId { get; set; }

        /// <summary>
        /// Gets or sets the `object_type_id` of this instance.
        /// </summary>
        [Column(Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ObjectTypeId { get; set; }

        /// <summary>
        /// Gets or sets the `object_id` of this instance.
        /// </summary>
        [Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ObjectId { get; set; }

        /// <summary>
        /// Gets or sets the `DataView` of this instance.
        /// </summary>
        [Association(Storage = "_dataViewRef", ThisKey = "DataViewId")]
        public DataView DataView
        {
            // Reading goes through the EntityRef, so when the instance came from a DataContext the
            // DataView row is fetched lazily by DataViewId on first access and cached afterwards.
            get
            {
                // Returns null when no DataView has been assigned or loaded and the instance is
                // not attached to a context.
                return _dataViewRef.Entity;
            }

            // This setter changes only the stored reference. DataViewId is not touched here, so
            // keep the two in agreement when assigning a view by hand.
            set
            {
                // Assigning through the EntityRef marks the reference as loaded, so later reads
                // return this value instead of querying the database.
                _dataViewRef.Entity = value;
            }
        }

        #region ICreateDate Members

        /// <summary>
        /// Gets or sets the `create_date` of this instance.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Gets or sets the `create_contact_id` of this instance.
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        #endregion

        /// <summary>
        /// Constructs an instance of `DataViewAssociation`.
        /// </summary>
        public DataViewAssociation()
        {
            // EntityRef is a struct, and its default value is an empty reference with nothing
            // assigned or loaded. The association then resolves DataViewId on first access.
            _dataViewRef = default(EntityRef<DataView>);
        }
    }
}
