/*
 * Read-only row type that LINQ to SQL maps onto a view of recent errors. Each row holds a test,
 * its report interval and error code, and an occurrence count. Every property has a private
 * setter, so the query materializer fills the values and callers do not edit them.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// The bracketed name goes into the generated SQL as written, so the view name is quoted.
    /// </summary>
    [Table(Name = "[dashboard_recent_error_view]")]
    public class DashboardRecentErrorView : IDataObject
    {
        /// <summary>
        /// Returns the constant -1 for every row, where the table entities return their own Id.
        /// </summary>
        public long ChangeLogId { get { return -1L; } }

        [Column(Name = "id", DbType = "BIGINT", CanBeNull = false)]
        public long TestId { get; private set; }

        [Column(Name = "name", DbType = "VARCHAR(128)", CanBeNull = false)]
        public string TestName { get; private set; }

        [Column(Name = "url", DbType = "NVARCHAR(2048)", CanBeNull = true)]
        public string TestUrl { get; private set; }

        [Column(Name = "test_type_display_id", DbType = "TINYINT", CanBeNull = false)]
        public byte DisplayTestTypeId { get; private set; }

        [Column(Name = "monitor_type_id", DbType = "TINYINT", CanBeNull = false)]
        public byte MonitorTypeId { get; private set; }

        [Column(Name = "division_id", DbType = "INT", CanBeNull = false)]
        public int DivisionId { get; private set; }

        [Column(Name = "report_interval", DbType = "DATETIME", CanBeNull = false)]
        public DateTime ReportInterval { get; private set; }

        [Column(Name = "error_code", DbType = "INT")]
        public int ErrorCode { get; private set; }

        [Column(Name = "occurrences", DbType = "INT")]
        public int Occurrences { get; private set; }
    }
}
