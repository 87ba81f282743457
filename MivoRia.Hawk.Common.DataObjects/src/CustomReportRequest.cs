/*
 * Maps each custom_report_request row for LINQ to SQL: a named request in one division, with a
 * status and a required date aggregation type. It can also hold a schedule id, one-off start and
 * end dates, a lookback interval given by a type and minimum and maximum amounts, four flag
 * columns and filter text, all optional. Id is a BIGINT generated on insert and copied back into a
 * long. Unlike the other tables here, it implements no interface, though it carries the same audit
 * columns.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;


namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "custom_report_request")]
    public class CustomReportRequest
    {
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }
        
        [Column(Name = "division_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int DivisionId { get; set; }

        [Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        [Column(Name = "custom_report_request_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? CustomReportRequestTypeId { get; set; }

        [Column(Name = "schedule_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ScheduleId { get; set; }

        /// <summary>
        /// The two run-once dates are nullable and independent, and the mapping requires neither
        /// that both be set nor that the end follow the start.
        /// </summary>
        [Column(Name = "run_once_date_start", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? RunOnceDateStart { get; set; }

        [Column(Name = "run_once_date_end", DbType = "DATETIME", UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime? RunOnceDateEnd { get; set; }

        /// <summary>
        /// The interval type and both amounts are separate nullable columns, so any combination of
        /// them, including none, can be stored.
        /// </summary>
        [Column(Name = "lookback_interval_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? LookbackIntervalTypeId { get; set; }

        [Column(Name = "lookback_interval_max_amount", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? LookbackIntervalMaxAmount { get; set; }

        [Column(Name = "lookback_interval_min_amount", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? LookbackIntervalMinAmount { get; set; }

        [Column(Name = "date_aggregation_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte DateAggregationTypeId { get; set; }

        /// <summary>
        /// Each flags column is a nullable 32-bit INT, so null is stored as NULL and stays distinct
        /// from 0, which has no bits set.
        /// </summary>
        [Column(Name = "product_key_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ProductKeyFlags { get; set; }

        [Column(Name = "test_key_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? TestKeyFlags { get; set; }

        [Column(Name = "host_key_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? HostKeyFlags { get; set; }

        [Column(Name = "node_key_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NodeKeyFlags { get; set; }

        /// <summary>
        /// The filter text allows up to 1024 characters and is stored as given, with no parsing in
        /// this mapping.
        /// </summary>
        [Column(Name = "filter_logic", DbType = "NVARCHAR(1024)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public string FilterLogic { get; set; }

        /// <summary>
        /// The database does not generate either date in this table, so both ChangeDate and
        /// CreateDate must be set before insert.
        /// </summary>
        [Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }

        [Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
