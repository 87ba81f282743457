using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// <table name="light_custom_report_template_field"></table>
    /// </summary>
    [Table(Name = "light_custom_report_template_field")]
    public class LightCustomReportTemplateField : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        #region IDataObject Members

        /// <summary>
        /// The change log key is the primary key, which is 0 until SubmitChanges inserts the row
        /// and AutoSync copies the generated id back.
        /// </summary>
        public long ChangeLogId { get { return Id; } }

        /// <summary>
        /// <column name="id" dbType="BIGINT" isPrimaryKey="true" isDbGenerated="true" autoSync="OnInsert"/>
        /// </summary>
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        /// <summary>
        /// <column name="template_id" dbType="BIGINT"/>
        /// </summary>
        [Column(Name = "template_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long TemplateId { get; set; }

        /// <summary>
        /// <column name="monitor_type_bit_flags" dbType="BIGINT"/>
        /// </summary>
        [Column(Name = "monitor_type_bit_flags", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long MonitorTypeBitFlags { get; set; }

        /// <summary>
        /// <column name="metric_type_id" dbType="SMALLINT"/>
        /// </summary>
        [Column(Name = "metric_type_id", DbType = "SMALLINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? MetricTypeId { get; set; }

        /// <summary>
        /// <column name="data_type_id" dbType="TINYINT NOT NULL"/>
        /// </summary>
        [Column(Name = "data_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte DataTypeId { get; set; }

        /// <summary>
        /// <column name="data_type_modifier" dbType="REAL "/>
        /// </summary>
        [Column(Name = "data_type_modifier", DbType = "REAL", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public float? DataTypeModifier { get; set; }

        /// <summary>
        /// <column name="custom_test_data_element_id" dbType="INT" updateCheck="WhenChanged"/>
        /// </summary>
        [Column(Name = "custom_test_data_element_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CustomTestDataElementId { get; set; }

        /// <summary>
        /// <column name="custom_test_data_element_key" dbType="NVARCHAR(32)" updateCheck="WhenChanged"/>
        /// </summary>
        [Column(Name = "custom_test_data_element_key", DbType = "NVARCHAR(32)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string CustomTestDataElementKey { get; set; }

        /// <summary>
        /// <column name="is_additional_summary" dbType="BIT NOT NULL" updateCheck="WhenChanged"/>
        /// </summary>
        [Column(Name = "is_additional_summary", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public bool IsAdditionalSummary { get; set; }

        /// <summary>
        /// <column name="order_number" dbType="TINYINT" updateCheck="WhenChanged"/>
        /// </summary>
        [Column(Name = "order_number", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte OrderNumber { get; set; }

        /// <summary>
        /// <column name="derivative_type_id" dbType="TINYINT "/>
        /// </summary>
        [Column(Name = "derivative_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? DerivativeTypeId { get; set; }

        /// <summary>
        /// <column name="field_bit_flags" dbType="INT"/>
        /// </summary>
        [Column(Name = "field_bit_flags", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? FieldBitFlags { get; set; }

        /// <summary>
        /// <column name="rate_histogram_data_type_id" dbType="TINYINT"/>
        /// </summary>
        [Column(Name = "rate_histogram_data_type_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? HistogramDataTypeId { get; set; }

        /// <summary>
        /// <column name="change_date" dbType="DATETIME" canBeNull="false"  updateCheck="Never"/>
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// <column name="change_contact_id" dbType="INT" updateCheck="Never"/>
        /// </summary>
        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        /// <summary>
        /// <column name="create_date" dbType="DATETIME" canBeNull="false" isDbGenerated="true" autoSync="OnInsert" updateCheck="Never"/>
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// <column name="create_contact_id" dbType="INT" updateCheck="Never"/>
        /// </summary>
        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }

        #endregion
    }
}
