/*
 * Maps light_custom_overview_report_request_filter, which stores test, folder and product id lists
 * as strings against one report request. LightCustomReportRequest.OverviewFilter reaches this row
 * by matching RequestId to the request's Id. Id and CreateDate come from the database and are read
 * back on insert; the caller writes the other columns.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;

    /// <summary>
    /// MivoRia.Hawk.Common.DataObjects.LightCustomOverviewReportRequestFilter Auto Generated LightCustomOverviewReportRequestFilter.Generated.cs
    /// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name = @"light_custom_overview_report_request_filter")]
    public class LightCustomOverviewReportRequestFilter : IDataObject, IChangeAndCreateDate
	{
        /// <summary>
        /// Gets change log identifier from <see cref="Id"/>
		/// </summary>
		public long ChangeLogId => this.Id;

		[ColumnAttribute(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }
		
		
		/// <summary>
		/// Links back to the owning request; OverviewFilter finds this row only when this value
		/// equals that request's Id.
		/// </summary>
		[ColumnAttribute(Name = "request_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long RequestId { get; set; }
		
		
		/// <summary>
		/// The column type caps each list at 4000 characters; these properties do not check the
		/// length, so a longer string is left for the database to reject on submit.
		/// </summary>
		[ColumnAttribute(Name = "denormalized_test_ids", DbType = "VARCHAR(4000)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string DenormalizedTestIds { get; set; }
		
		
		[ColumnAttribute(Name = "denormalized_folder_ids", DbType = "VARCHAR(4000)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string DenormalizedFolderIds { get; set; }
		
		
		[ColumnAttribute(Name = "denormalized_product_ids", DbType = "VARCHAR(4000)", UpdateCheck = UpdateCheck.WhenChanged)]
        public string DenormalizeProductIds { get; set; }
		
		
		/// <summary>
		/// UpdateCheck.Never keeps ChangeDate out of the optimistic-concurrency WHERE clause, while
		/// ChangeContactId joins it whenever its value has been modified.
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
