/*
 * Maps one row of dashboard_widget_filter, which links a dashboard widget to a filter type with an
 * optional key string and audit columns. Unlike the int-keyed tables, both the row key and the
 * widget reference are BIGINT. The database assigns Id and CreateDate on insert, and LINQ to SQL
 * syncs them back. ChangeLogId passes the key through for change logging.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    [Table(Name = "dashboard_widget_filter")]
    public class DashboardWidgetFilter : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        public long ChangeLogId
        {
            // Returns the BIGINT key unchanged. It stays 0 until the insert syncs the generated id
            // back.
            get {return Id;}
        }
        
        [Column(Name = "id", DbType = ("BIGINT"), IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set;}
        /// <summary>
        /// Non-null, and compared in the concurrency check only when this member was changed on the
        /// tracked object.
        /// </summary>
        [Column(Name = "dashboard_widget_id", DbType = ("BIGINT"), CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long DashboardWidgetId { get; set;}
        /// <summary>
        /// A TINYINT column, so valid values run from 0 to 255.
        /// </summary>
        [Column(Name = "filter_type_id", DbType = ("TINYINT"), CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte FilterTypeId { get; set;}
        /// <summary>
        /// Optional, at most 1024 characters, stored as a single string.
        /// </summary>
        [Column(Name = "denormalized_keys", DbType = ("NVARCHAR(1024)"), UpdateCheck = UpdateCheck.WhenChanged)]
        public string DenormalizedKeys { get; set;}
        [Column(Name = "change_date", DbType = ("DATETIME"), CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set;}
        [Column(Name = "change_contact_id", DbType = ("INT"), UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set;}
        [Column(Name = "create_date", DbType = ("DATETIME"), IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set;}
        [Column(Name = "create_contact_id", DbType = ("INT"), UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set;}

    }
}
