/*
 * Reads rows of the dashboard_recent_error_view view, each giving a test, an error code, its
 * occurrence count and the report interval. Every setter is private, so values come only from LINQ
 * to SQL materialization. No column is marked as primary key, so LINQ to SQL treats the type as
 * read-only.
 */
using MivoRia.Hawk.Common.Interfaces;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "[dashboard_recent_error_view]")]
    public class DashboardRecentErrorView : IDataObject
    {
        // Fake it here.
        public long ChangeLogId { get { return -1L; } }

        /// <summary>
        /// The view's id column is read into TestId.
        /// </summary>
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
