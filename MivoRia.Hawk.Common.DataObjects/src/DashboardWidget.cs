/*
 * Maps one row of the dashboard_widget table to an object for LINQ to SQL: a widget placed on a
 * dashboard, with its position, height, flags and paging settings. Scalar properties map
 * one-to-one to columns. Two EntityRef fields link the row to its dashboard and its widget, and
 * two EntitySet fields hold its child threshold and filter rows. Most columns use
 * UpdateCheck.WhenChanged, so a changed value is compared with the value first loaded during the
 * update's optimistic concurrency check. The audit date and contact columns use Never and are left
 * out of that check.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "dashboard_widget")]
    public class DashboardWidget : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// Returns the key as a long; Id is already long here, so the value passes through
        /// unchanged.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        /// <summary>
        /// The database assigns the key, and AutoSync.OnInsert makes LINQ to SQL read it back into
        /// Id right after the insert, so Id stays 0 on a new object until SubmitChanges.
        /// </summary>
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        [Column(Name = "dashboard_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DashboardId { get; set; }
        private EntityRef<Dashboard> _dashboardRef;
        /// <summary>
        /// With no OtherKey given, DashboardId is matched against the primary key of Dashboard; the
        /// entity lives in the EntityRef field and is read and written only through it.
        /// </summary>
        [Association(Storage = "_dashboardRef", ThisKey = "DashboardId", IsForeignKey = false)]
        public Dashboard Dashboard { get { return _dashboardRef.Entity; } set { _dashboardRef.Entity = value; } }

        [Column(Name = "widget_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long WidgetId { get; set; }
        [Column(Name = "name", DbType = "NVARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }
        [Column(Name = "url", DbType = "NVARCHAR(1500)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Url { get; set; }
        private EntityRef<Widget> _widgetRef;
        [Association(Storage = "_widgetRef", ThisKey = "WidgetId", IsForeignKey = false)]
        public Widget Widget { get { return _widgetRef.Entity; } set { _widgetRef.Entity = value; } }

        /// <summary>
        /// TINYINT maps to byte, so DisplayIndex and SectionIndex each range from 0 to 255.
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

        private EntitySet<ApdexThreshold> _apdexThresholdSet;
        /// <summary>
        /// Holds the threshold rows whose ObjectId equals this widget's Id; the setter copies the
        /// given items into the existing set with Assign instead of replacing the field.
        /// </summary>
        [Association(Storage = "_apdexThresholdSet", ThisKey = "Id", OtherKey = "ObjectId")]
        public EntitySet<ApdexThreshold> ApdexThresholds { get { return _apdexThresholdSet; } set { _apdexThresholdSet.Assign(value); } }

        private EntitySet<DashboardWidgetFilter> _dashboardWidgetFilterSet;
        /// <summary>
        /// Holds the filter rows whose DashboardWidgetId equals this widget's Id, with the same
        /// Assign-based setter as ApdexThresholds.
        /// </summary>
        [Association(Storage = "_dashboardWidgetFilterSet", ThisKey = "Id", OtherKey = "DashboardWidgetId")]
        public EntitySet<DashboardWidgetFilter> DashboardWidgetFilters { get { return _dashboardWidgetFilterSet; } set { _dashboardWidgetFilterSet.Assign(value); } }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }
        /// <summary>
        /// IsDbGenerated keeps this column out of the insert, and AutoSync.OnInsert reads the
        /// stored value back afterwards, so any value set on a new object is replaced.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        [Column(Name = "sort_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? SortBy { get; set; }

        /// <summary>
        /// Both sets must exist before any setter runs, because their setters call Assign on the
        /// current set and would throw on null; the EntityRef fields start as empty structs that
        /// hold no entity.
        /// </summary>
        public DashboardWidget()
        {
            _dashboardRef = default(EntityRef<Dashboard>);
            _widgetRef = default(EntityRef<Widget>);

            _apdexThresholdSet = new EntitySet<ApdexThreshold>();
            _dashboardWidgetFilterSet = new EntitySet<DashboardWidgetFilter>();
        }
    }
}
