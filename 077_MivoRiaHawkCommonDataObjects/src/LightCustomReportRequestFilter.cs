/*
 * Maps one row of the light_custom_report_request_filter table for LINQ to SQL. Each property is
 * bound to a column by its Column attribute, and the class has no associations to other tables.
 * Rows belong to a request through RequestId. The database assigns Id and create_date on insert,
 * and LINQ to SQL reads both back into the object.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "light_custom_report_request_filter")]
    public class LightCustomReportRequestFilter : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Not a mapped column: it mirrors Id, so it stays 0 on a new object until the insert syncs
        /// the generated Id back.
        /// </summary>
        public long ChangeLogId { get { return Id; } }
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }
        /// <summary>
        /// WhenChanged puts this column into the optimistic-concurrency check of an update only
        /// when its value was changed on the object.
        /// </summary>
        [Column(Name = "request_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public long RequestId { get; set; }
        [Column(Name = "filter_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public byte FilterTypeId { get; set; }
        [Column(Name = "is_exclude", DbType = "BIT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
        public bool IsExclude { get; set; }
        /// <summary>
        /// Nullable and capped at 4000 characters by the column type; nothing in the class checks
        /// the length.
        /// </summary>
        [Column(Name = "denormalized_keys", DbType = "NVARCHAR(4000)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string DenormalizedKeys { get; set; }
        [Column(Name = "associated_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? AssociatedId { get; set; }
        [Column(Name = "associated_key", DbType = "NVARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string AssociatedKey { get; set; }
        [Column(Name = "dimension_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DimensionFlags { get; set; }
        [Column(Name = "regex_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? RegexFlags { get; set; }
        /// <summary>
        /// UpdateCheck.Never leaves the change date out of the concurrency comparison, so a
        /// differing stored date does not make an update conflict.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public DateTime ChangeDate { get; set; }
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
        public int? ChangeContactId { get; set; }
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public int? CreateContactId { get; set; }
    }
}
