/*
 * Maps one row of light_custom_overview_report_template_field for LINQ to SQL using
 * auto-properties plus ChangeLogId. Both the key and create_date are filled by the database on
 * insert and read back into the object afterwards.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "light_custom_overview_report_template_field")]
    public class LightCustomOverviewReportTemplateField:IDataObject, IChangeAndCreateDate, ICreateDate
    {
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public Int64 Id { get; set; }
        [Column(Name = "template_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int64 TemplateId { get; set; }
        [Column(Name = "metric_type_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public Int16? MetricTypeId { get; set; }
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public Int32? ChangeContactId { get; set; }
        /// <summary>
        /// Because this column is database-generated, it is left out of the INSERT. A CreateDate
        /// set in code is therefore replaced by the value the database stores once AutoSync reloads
        /// it.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public Int32? CreateContactId { get; set; }

        /// <summary>
        /// Id is already long, so no widening takes place, and an Id of 7 gives a ChangeLogId of 7.
        /// </summary>
        public long ChangeLogId => Id;
    }
}
