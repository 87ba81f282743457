/*
 * Maps one row of widget, which describes a named widget of a given type that can be public and
 * optionally tied to an object and an associated id. An EntitySet association lists the dashboard
 * widgets that use it. The constructor creates the backing set so that the getter and the Assign
 * call in the setter have a live instance. The database generates Id and CreateDate on insert, and
 * AutoSync reads them back.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    [Table(Name = "widget")]
    public class Widget : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        public long ChangeLogId
        {
            // Returns the long Id directly for change logging. It is 0 before insert.
            get 
			{
				return Id;
			}
        }
        
        [Column(Name = "id", DbType = ("BIGINT"), IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }
        /// <summary>
        /// Optional, like ObjectId. When both are null, the widget is not tied to any object.
        /// </summary>
        [Column(Name = "object_type_id", DbType = ("TINYINT"), UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ObjectTypeId { get; set; }
        [Column(Name = "object_id", DbType = ("BIGINT"), UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ObjectId { get; set; }
        /// <summary>
        /// Non-null and at most 64 characters. Description allows up to 255 and may be null.
        /// </summary>
        [Column(Name = "name", DbType = ("NVARCHAR(64)"), CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }
        [Column(Name = "description", DbType = ("NVARCHAR(255)"), UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }
        /// <summary>
        /// A non-null byte, 0 to 255, telling which kind of widget this is.
        /// </summary>
        [Column(Name = "widget_type_id", DbType = ("TINYINT"), CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte WidgetTypeId { get; set; }
        /// <summary>
        /// Optional BIGINT whose meaning depends on the widget type. No association is declared for
        /// it.
        /// </summary>
        [Column(Name = "widget_type_associated_id", DbType = ("BIGINT"), UpdateCheck = UpdateCheck.WhenChanged)]
        public long? WidgetTypeAssociatedId { get; set; }
        /// <summary>
        /// Matches this widget's Id against DashboardWidget.WidgetId, so the set holds every
        /// dashboard placement of this widget.
        /// </summary>
        [Association(Storage = "_dashboardWidgets", ThisKey = "Id", OtherKey = "WidgetId")]
        public EntitySet<DashboardWidget> DashboardWidget
        {
            get
            {
                return _dashboardWidgets;
            }
            set
            {
                // Assign replaces the contents of the existing set, so the tracked EntitySet
                // instance is kept.
                _dashboardWidgets.Assign(value);
            }
        }
        /// <summary>
        /// The BIT column is non-null, so every row stores an explicit true or false.
        /// </summary>
        [Column(Name = "is_public", DbType = ("BIT"), CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public bool IsPublic { get; set; }
        /// <summary>
        /// Nullable. A widget with no generation time stores NULL.
        /// </summary>
        [Column(Name = "generated_date", DbType = ("DATETIME"), UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? GeneratedDate { get; set; }
        [Column(Name = "change_date", DbType = ("DATETIME"), CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        [Column(Name = "change_contact_id", DbType = ("INT"), UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }
        [Column(Name = "create_date", DbType = ("DATETIME"), IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = ("INT"), UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        /// <summary>
        /// The Storage field named by the association. It is read and written by LINQ to SQL
        /// directly.
        /// </summary>
        private EntitySet<DashboardWidget> _dashboardWidgets;
        /// <summary>
        /// The set is created here. Without it, the getter would return null and the setter's
        /// Assign call would throw.
        /// </summary>
        public Widget()
        {
            _dashboardWidgets = new EntitySet<DashboardWidget>();
        }
    }
}
