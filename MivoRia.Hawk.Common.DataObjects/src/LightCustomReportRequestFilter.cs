using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// <table name="light_custom_report_request_filter"></table>
    /// </summary>
    [Table(Name = "light_custom_report_request_filter")]
    public class LightCustomReportRequestFilter : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        #region IDataObject Members

        /// <summary>
        /// Mirrors the other data objects: the change log key is the primary key, which stays 0
        /// until the insert is submitted and Id is synced back.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        /// <summary>
        /// <column name="id" dbType="BIGINT" isPrimaryKey="true" isDbGenerated="true" autoSync="OnInsert"/>
        /// </summary>
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        /// <summary>
        /// <column name="request_id" dbType="BIGINT"/>
        /// </summary>
        [Column(Name = "request_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long RequestId { get; set; }

        /// <summary>
        /// <column name="filter_type_id" dbType="SMALLINT"/>
        /// </summary>
        [Column(Name = "filter_type_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short FilterTypeId { get; set; }

        /// <summary>
        /// <column name="is_exclude" dbType="BIT NOT NULL"/>
        /// </summary>
        [Column(Name = "is_exclude", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public bool IsExclude { get; set; }

        /// <summary>
        /// <column name="denormalized_keys" dbType="NVARCHAR(4000)"/>
        /// </summary>
        [Column(Name = "denormalized_keys", DbType = "NVARCHAR(4000)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string DenormalizedKeys { get; set; }

        /// <summary>
        /// <column name="associated_id" dbType="INT"/>
        /// </summary>
        [Column(Name = "associated_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? AssociatedId { get; set; }

        /// <summary>
        /// <column name="associated_key" dbType="NVARCHAR(32)"/>
        /// </summary>
        [Column(Name = "associated_key", DbType = "NVARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string AssociatedKey { get; set; }

        /// <summary>
        /// <column name="dimension_flags" dbType="INT"/>
        /// </summary>
        [Column(Name = "dimension_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? DimensionFlags { get; set; }

        /// <summary>
        /// <column name="regex_flags" dbType="INT"/>
        /// </summary>
        [Column(Name = "regex_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? RegexFlags { get; set; }

        /// <summary>
        /// <column name="change_date" dbType="DATETIME" canBeNull="false"  updateCheck="Never"/>
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// <column name="change_contact_id" dbType="INT"/>
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// <column name="create_date" dbType="DATETIME" canBeNull="false" isDbGenerated="true" autoSync="OnInsert" updateCheck="Never"/>
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// <column name="create_contact_id" dbType="INT" updateCheck="Never"/>
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        #endregion
    }
}
