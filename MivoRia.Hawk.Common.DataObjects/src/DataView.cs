/*
 * Maps one row of data_view: a named view with a site type, category and status, optional report
 * type, metric data type, flags and description, and an optional object link given by type and id.
 * Id is generated by the database and read back on insert, and ChangeLogId returns it as long.
 * DataViewMetric rows refer back here through data_view_id.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "data_view")]
    public class DataView : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        public long ChangeLogId => Id;

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        /// <summary>
        /// Columns that omit CanBeNull are nullable by default in LINQ to SQL, which matches the
        /// nullable property types used for them.
        /// </summary>
        [Column(Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ObjectTypeId { get; set; }

        [Column(Name = "description", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string Description { get; set; }

        [Column(Name = "glimpse_site_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte GlimpseSiteTypeId { get; set; }

        [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ObjectId { get; set; }

        [Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        /// <summary>
        /// DefaultValue is System.ComponentModel metadata and assigns nothing; the 0 comes from
        /// byte's own default when the property is left unset.
        /// </summary>
        [DefaultValue((byte)0)]
        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "additional_metric_data_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? AdditionalMetricDataTypeId { get; set; }

        [Column(Name = "report_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ReportTypeId { get; set; }

        [Column(Name = "flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? Flags { get; set; }

        [Column(Name = "category_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte CategoryId { get; set; }

        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Unlike the two dates, both contact ids use UpdateCheck.WhenChanged, so a changed contact
        /// id takes part in the optimistic concurrency check on update.
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// Filled by the database, so any value set before insert is not sent.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }
    }
}
