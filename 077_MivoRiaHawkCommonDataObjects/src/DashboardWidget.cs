/*
 * LINQ to SQL entity for a dashboard_widget row: one widget placed on one dashboard, with its
 * layout, size, flags, paging and sort settings. Foreign-key columns link it up to its Dashboard
 * and Widget. ApdexThreshold and DashboardWidgetFilter rows link down to it by pointing back at
 * its Id. The constructor creates the two child sets, so their getters and setters work before the
 * entity is attached to a DataContext.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "dashboard_widget")]
    public class DashboardWidget : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        #region Storage Variables

        /// <summary>
        /// EntityRef is a struct, so the two references need no construction; the child sets below
        /// do.
        /// </summary>
        private EntityRef<Dashboard> _dashboardRef;

        private EntityRef<Widget> _widgetRef;

        private EntitySet<ApdexThreshold> _apdexThresholdSet;

        private EntitySet<DashboardWidgetFilter> _dashboardWidgetFilterSet;

        #endregion Storage Variables

        #region Properties

        public long ChangeLogId { get { return Id; } }

        /// <summary>
        /// The database assigns this value. AutoSync.OnInsert copies the new value back into Id
        /// after SubmitChanges inserts the row, so Id is 0 until then.
        /// </summary>
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        [Column(Name = "dashboard_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DashboardId { get; set; }

        /// <summary>
        /// ThisKey names DashboardId as the foreign key. With no OtherKey given, the link targets
        /// Dashboard's primary key.
        /// </summary>
        [Association(Storage = "_dashboardRef", ThisKey = "DashboardId")]
        public Dashboard Dashboard
        {
            get { return _dashboardRef.Entity; }
            set { _dashboardRef.Entity = value; }
        }

        [Column(Name = "widget_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long WidgetId { get; set; }

        [Column(Name = "name", DbType = "NVARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "url", DbType = "NVARCHAR(1500)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Url { get; set; }


        /// <summary>
        /// Joined through WidgetId to Widget's primary key in the same way.
        /// </summary>
        [Association(Storage = "_widgetRef", ThisKey = "WidgetId")]
        public Widget Widget
        {
            get { return _widgetRef.Entity; }
            set { _widgetRef.Entity = value; }
        }


        /// <summary>
        /// TINYINT, so display and section positions range from 0 to 255.
        /// </summary>
        [Column(Name = "display_index", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte DisplayIndex { get; set; }

        [Column(Name = "pixel_height", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? PixelHeight { get; set; }

        [Column(Name = "percent_height", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? PercentHeight { get; set; }

        [Column(Name = "section_index", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte SectionIndex { get; set; }

        [Column(Name = "dashboard_widget_bit_flags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DashboardWidgetBitFlags { get; set; }

        [Column(Name = "timeframe_bit_flags", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int TimeframeBitFlags { get; set; }

        [Column(Name = "page_size", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? PageSize { get; set; }

        [Column(Name = "test_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? TestTypeId { get; set; }

        /// <summary>
        /// Loads the ApdexThreshold rows whose ObjectId equals this widget's Id.
        /// </summary>
        [Association(Storage = "_apdexThresholdSet", ThisKey = "Id", OtherKey = "ObjectId")]
        public EntitySet<ApdexThreshold> ApdexThresholds
        {
            get { return _apdexThresholdSet; }
            // Assign copies the given items into the existing set instead of replacing the
            // instance, so the mapped storage field stays intact. It relies on the set the
            // constructor built.
            set { _apdexThresholdSet.Assign(value); }
        }

        [Association(Storage = "_dashboardWidgetFilterSet", ThisKey = "Id", OtherKey = "DashboardWidgetId")]
        public EntitySet<DashboardWidgetFilter> DashboardWidgetFilters
        {
            get { return _dashboardWidgetFilterSet; }
            set { _dashboardWidgetFilterSet.Assign(value); }
        }



        [Column(Name = "sort_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? SortBy { get; set; }

        /// <summary>
        /// UpdateCheck.Never keeps the audit columns out of the optimistic concurrency check, so a
        /// concurrent change to them alone raises no update conflict.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// The database fills this value and it is read back on insert. A value set here before the
        /// insert is not written.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        #endregion Properties


        /// <summary>
        /// Without these sets the child-collection getters would return null and their setters
        /// would throw when calling Assign.
        /// </summary>
        public DashboardWidget()
        {
            _apdexThresholdSet = new EntitySet<ApdexThreshold>();
            _dashboardWidgetFilterSet = new EntitySet<DashboardWidgetFilter>();
        }


    }
}
