/*
 * LINQ to SQL entity for one filter attached to a dashboard widget, holding a filter type, its
 * keys as a single string, and audit columns. Its DashboardWidgetId is the key that
 * DashboardWidget.DashboardWidgetFilters matches against that widget's Id.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "dashboard_widget_filter")]
    public class DashboardWidgetFilter : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        #region Properties

        public long ChangeLogId { get { return Id; } }

        /// <summary>
        /// The database sets this value and it is copied back into Id on insert, so Id is 0
        /// beforehand.
        /// </summary>
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        [Column(Name = "dashboard_widget_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long DashboardWidgetId { get; set; }

        [Column(Name = "filter_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte FilterTypeId { get; set; }

        /// <summary>
        /// Without CanBeNull the column is treated as nullable, so the keys may be null.
        /// </summary>
        [Column(Name = "denormalized_keys", DbType = "NVARCHAR(1024)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string DenormalizedKeys { get; set; }

        /// <summary>
        /// These audit columns are excluded from concurrency checks. CreateDate is generated by the
        /// database and read back after insert.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        #endregion Properties
    }
}
