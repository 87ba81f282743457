/*
 * Maps one field of a light custom overview report template: a metric type attached to the
 * template named by TemplateId. Id and CreateDate are assigned by the database and synced back on
 * insert. ChangeLogId returns Id without widening because both are long.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;

    /// <summary>
    /// MivoRia.Hawk.Common.DataObjects.LightCustomOverviewReportTemplateField Auto Generated LightCustomOverviewReportTemplateField.Generated.cs
    /// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name = @"light_custom_overview_report_template_field")]
    public class LightCustomOverviewReportTemplateField : IDataObject, IChangeAndCreateDate
	{
        /// <summary>
        /// Gets change log identifier from <see cref="Id"/>
		/// </summary>
		public long ChangeLogId => this.Id;

		[ColumnAttribute(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }
		
		
		/// <summary>
		/// Identifies the owning template; no association is declared in this class, so the
		/// template is not reachable as a property of this object.
		/// </summary>
		[ColumnAttribute(Name = "template_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long TemplateId { get; set; }
		
		
		[ColumnAttribute(Name = "metric_type_id", DbType = "SMALLINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public short? MetricTypeId { get; set; }
		
		
		/// <summary>
		/// Same concurrency settings as the overview request filter: ChangeDate never joins the
		/// update check, and ChangeContactId joins it once modified.
		/// </summary>
		[ColumnAttribute(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
		
		
		[ColumnAttribute(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ChangeContactId { get; set; }
		
		
		[ColumnAttribute(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
		
		
		[ColumnAttribute(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
	}
}
