/*
 * Maps each row of the recent_error_view database view onto a read-only object through LINQ to SQL
 * column attributes, with private setters so that only the mapper fills the values.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects {

[Table(Name = "[recent_error_view]")]
public class RecentErrorView : MivoRia.Hawk.Common.Interfaces.DataObjects.IDataObject {

	#region Additional

	/// <summary>
	/// Has no Column attribute, so it is never read from the view and always returns -1.
	/// </summary>
	public long ChangeLogId => -1;

	#endregion Additional

	[Column(Name = "id", DbType = "BIGINT")]
	public long? TestId { get; private set; }

	[Column(Name = "name", DbType = "VARCHAR(128)")]
	public string TestName { get; private set; }

	[Column(Name = "url", DbType = "NVARCHAR(2048)")]
	public string TestUrl { get; private set; }

	[Column(Name = "test_type_display_id", DbType = "TINYINT")]
	public byte? DisplayTestTypeId { get; private set; }

	[Column(Name = "monitor_type_id", DbType = "TINYINT")]
	public byte? MonitorTypeId { get; private set; }

	[Column(Name = "division_id", DbType = "INT", CanBeNull = false)]
	public int? DivisionId { get; private set; }

	[Column(Name = "synthetic_location_id", DbType = "SMALLINT")]
	public short? SyntheticLocationId { get; private set; }

	[Column(Name = "report_interval", DbType = "DATETIME")]
	public DateTime? ReportInterval { get; private set; }

	/// <summary>
	/// Unlike most columns here, this is a plain int declared non-null, so each row must carry an
	/// error code.
	/// </summary>
	[Column(Name = "error_code", DbType = "INT", CanBeNull = false)]
	public int ErrorCode { get; private set; }

	[Column(Name = "occurrences", DbType = "INT")]
	public int? Occurrences { get; private set; }
}
}
