/*
 * Maps one row of the report_test_alert_notification_item table to a LINQ to SQL entity. Each row
 * carries ReportTestAlertNotificationId as a BIGINT, the same type as
 * ReportTestAlertNotification's generated Id. When it holds that Id, the parent must be inserted
 * first so that AutoSync has filled the Id in. Fourteen string columns keep private backing fields
 * named in Storage and send assignments through ConfigParameter.SetMember along with the column
 * width, while loads from the database write those fields directly. One unmapped property,
 * SyntheticLocationIdValue, gives a non-null view of the location. Unlike in the parent,
 * CreateDate here is not generated by the database.
 */
using System;
using System.Data.Linq.Mapping;

using MivoRia.Common.Core.Configuration;

namespace MivoRia.Hawk.Common.ReportDataObjects
{
    [Table(Name = "report_test_alert_notification_item")]
    public class ReportTestAlertNotificationItem
    {
        /// <summary>
        /// Backing fields for the string columns. LINQ to SQL fills them straight from the Storage
        /// names, so the matching setters run only when code assigns the properties.
        /// </summary>
        private string _bgpPrefix;
        private string _bgpAsnPath;
        private string _bgpCommunities;
        private string _dimensionKey;
        private string _clientAddress;
        private string _serverAddress;
        private string _errorKey;
        private string _errorValue;
        private string _worstHost;
        private string _worstHostDetails;
        private string _wptDeviceType;
        private string _wptConnectionType;
        private string _wptBrowserType;
        private string _wptWaterfallId;

        /// <summary>
        /// Key generated by the database and read back after insert through AutoSync.OnInsert. It
        /// stays 0 on a new object until then.
        /// </summary>
        [Column(Name = "id", DbType = "BIGINT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }

        /// <summary>
        /// Required column with no null allowed. Because long defaults to 0, the insert sends 0 if
        /// this is never set.
        /// </summary>
        [Column(Name = "report_test_alert_notification_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public long ReportTestAlertNotificationId { get; set; }

        [Column(Name = "synthetic_location_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? SyntheticLocationId { get; set; }

        /// <summary>
        /// This property has no Column attribute, so LINQ to SQL neither loads nor saves it, and it
        /// cannot appear in a query that is translated to SQL. It returns 0 when
        /// SyntheticLocationId is null and the stored value otherwise: null gives 0 and 42 gives
        /// 42. A caller therefore cannot tell a missing location from a stored 0.
        /// </summary>
        public int SyntheticLocationIdValue => SyntheticLocationId.GetValueOrDefault();

        [Column(Name = "dimension_key", Storage = "_dimensionKey", DbType = "NVARCHAR(64)", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public string DimensionKey
        {
            get => _dimensionKey;
            // The width 64 matches NVARCHAR(64). Keep the number and the column type in step when
            // either changes.
            set => ConfigParameter.SetMember(ref _dimensionKey, value, 64, "ReportTestAlertNotificationItem.DimensionKey", ConfigParameter.SetMemberOptions.None);
        }

        /// <summary>
        /// This column is VARCHAR rather than NVARCHAR, so it stores non-Unicode text. The 64
        /// passed to SetMember below matches its width.
        /// </summary>
        [Column(Name = "client_address", Storage = "_clientAddress", DbType = "VARCHAR(64)", UpdateCheck = UpdateCheck.Never)]
        public string ClientAddress
        {
            get => _clientAddress;
            set => ConfigParameter.SetMember(ref _clientAddress, value, 64, "ReportTestAlertNotificationItem.ClientAddress", ConfigParameter.SetMemberOptions.None);
        }

        [Column(Name = "server_address", Storage = "_serverAddress", DbType = "VARCHAR(64)", UpdateCheck = UpdateCheck.Never)]
        public string ServerAddress
        {
            get => _serverAddress;
            set => ConfigParameter.SetMember(ref _serverAddress, value, 64, "ReportTestAlertNotificationItem.ServerAddress", ConfigParameter.SetMemberOptions.None);
        }

        [Column(Name = "page_failure_error_code", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? PageFailureErrorCode { get; set; }

        [Column(Name = "page_failure_error_explanation_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.Never)]
        public byte? PageFailureErrorExplanationTypeId { get; set; }

        /// <summary>
        /// ErrorKey allows 512 characters while ErrorValue below allows 64. Each setter's number
        /// mirrors the width of its own column.
        /// </summary>
        [Column(Name = "error_key", Storage = "_errorKey", DbType = "NVARCHAR(512)", UpdateCheck = UpdateCheck.Never)]
        public string ErrorKey
        {
            get => _errorKey;
            set => ConfigParameter.SetMember(ref _errorKey, value, 512, "ReportTestAlertNotificationItem.ErrorKey", ConfigParameter.SetMemberOptions.None);
        }

        [Column(Name = "error_value", Storage = "_errorValue", DbType = "NVARCHAR(64)", UpdateCheck = UpdateCheck.Never)]
        public string ErrorValue
        {
            get => _errorValue;
            set => ConfigParameter.SetMember(ref _errorValue, value, 64, "ReportTestAlertNotificationItem.ErrorValue", ConfigParameter.SetMemberOptions.None);
        }

        [Column(Name = "is_critical", DbType = "BIT", UpdateCheck = UpdateCheck.Never)]
        public bool? IsCritical { get; set; }

        /// <summary>
        /// REAL maps to float, single precision with about seven significant digits. The other REAL
        /// columns in this class share that limit.
        /// </summary>
        [Column(Name = "trigger_value", DbType = "REAL", UpdateCheck = UpdateCheck.Never)]
        public float? TriggerValue { get; set; }

        [Column(Name = "counter", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? Counter { get; set; }

        [Column(Name = "counter_triggered", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? CounterTriggered { get; set; }

        [Column(Name = "mean", DbType = "REAL", UpdateCheck = UpdateCheck.Never)]
        public float? Mean { get; set; }

        [Column(Name = "mean_triggered", DbType = "REAL", UpdateCheck = UpdateCheck.Never)]
        public float? MeanTriggered { get; set; }

        [Column(Name = "median_triggered", DbType = "REAL", UpdateCheck = UpdateCheck.Never)]
        public float? MedianTriggered { get; set; }

        /// <summary>
        /// The min and max columns are INT while mean and median are REAL, so the extremes are
        /// whole numbers and the averages can be fractional.
        /// </summary>
        [Column(Name = "min_triggered", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? MinTriggered { get; set; }

        [Column(Name = "max_triggered", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int? MaxTriggered { get; set; }

        /// <summary>
        /// This column is not generated by the database in this table, so the caller must set it
        /// before insert. An unset value is DateTime.MinValue, which is earlier than the first date
        /// SQL DATETIME accepts.
        /// </summary>
        [Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "worst_host", Storage = "_worstHost", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.Never)]
        public string WorstHost
        {
            get => _worstHost;
            set => ConfigParameter.SetMember(ref _worstHost, value, 128, "ReportTestAlertNotificationItem.WorstHost", ConfigParameter.SetMemberOptions.None);
        }

        [Column(Name = "worst_host_details", Storage = "_worstHostDetails", DbType = "NVARCHAR(128)", UpdateCheck = UpdateCheck.Never)]
        public string WorstHostDetails
        {
            get => _worstHostDetails;
            set => ConfigParameter.SetMember(ref _worstHostDetails, value, 128, "ReportTestAlertNotificationItem.WorstHostDetails", ConfigParameter.SetMemberOptions.None);
        }

        /// <summary>
        /// TINYINT limits the count of hosts with failures to the range 0 to 255.
        /// </summary>
        [Column(Name = "total_hosts_with_failures", DbType = "TINYINT", UpdateCheck = UpdateCheck.Never)]
        public byte? TotalHostsWithFailures { get; set; }

        /// <summary>
        /// This uses the same TINYINT width as TransactionStepIndex on ReportTestAlertNotification,
        /// so step indexes up to 255 fit in either table.
        /// </summary>
        [Column(Name = "transaction_step_index", DbType = "TINYINT", UpdateCheck = UpdateCheck.Never)]
        public byte? TransactionStepIndex { get; set; }

        [Column(Name = "trailing_value", DbType = "REAL", UpdateCheck = UpdateCheck.Never)]
        public float? TrailingValue { get; set; }

        [Column(Name = "actual_runtime", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public DateTime? ActualRuntime { get; set; }

        /// <summary>
        /// Because this column is stored as DATETIME, it holds a point in time, not a length of
        /// time.
        /// </summary>
        [Column(Name = "report_interval", DbType = "DATETIME", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public DateTime? ReportInterval { get; set; }

        /// <summary>
        /// The three BGP columns are VARCHAR, one at 64 and two at 128. Each setter passes the same
        /// width as its own column.
        /// </summary>
        [Column(Name = "bgp_prefix", Storage = "_bgpPrefix", DbType = "VARCHAR(64)", UpdateCheck = UpdateCheck.Never)]
        public string BgpPrefix
        {
            get => _bgpPrefix;
            set => ConfigParameter.SetMember(ref _bgpPrefix, value, 64, "ReportTestAlertNotificationItem.BgpPrefix", ConfigParameter.SetMemberOptions.None);
        }

        [Column(Name = "bgp_asn_path", Storage = "_bgpAsnPath", DbType = "VARCHAR(128)", UpdateCheck = UpdateCheck.Never)]
        public string BgpAsnPath
        {
            get => _bgpAsnPath;
            set => ConfigParameter.SetMember(ref _bgpAsnPath, value, 128, "ReportTestAlertNotificationItem.BgpAsnPath", ConfigParameter.SetMemberOptions.None);
        }

        [Column(Name = "bgp_communities", Storage = "_bgpCommunities", DbType = "VARCHAR(128)", UpdateCheck = UpdateCheck.Never)]
        public string BgpCommunities
        {
            get => _bgpCommunities;
            set => ConfigParameter.SetMember(ref _bgpCommunities, value, 128, "ReportTestAlertNotificationItem.BgpCommunities", ConfigParameter.SetMemberOptions.None);
        }

        /// <summary>
        /// The four wpt columns are VARCHAR, three at 255 and the waterfall one at 64, and each
        /// setter passes the width of its own column.
        /// </summary>
        [Column(Name = "wpt_device_type", Storage = "_wptDeviceType", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.Never)]
        public string WptDeviceType
        {
            get => _wptDeviceType;
            set => ConfigParameter.SetMember(ref _wptDeviceType, value, 255, "ReportTestAlertNotificationItem.WptDeviceType", ConfigParameter.SetMemberOptions.None);
        }

        [Column(Name = "wpt_connection_type", Storage = "_wptConnectionType", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.Never)]
        public string WptConnectionType
        {
            get => _wptConnectionType;
            set => ConfigParameter.SetMember(ref _wptConnectionType, value, 255, "ReportTestAlertNotificationItem.WptConnectionType", ConfigParameter.SetMemberOptions.None);
        }

        [Column(Name = "wpt_browser_type", Storage = "_wptBrowserType", DbType = "VARCHAR(255)", UpdateCheck = UpdateCheck.Never)]
        public string WptBrowserType
        {
            get => _wptBrowserType;
            set => ConfigParameter.SetMember(ref _wptBrowserType, value, 255, "ReportTestAlertNotificationItem.WptBrowserType", ConfigParameter.SetMemberOptions.None);
        }

        /// <summary>
        /// The column is named wpt_waterfall_type while the property is WptWaterfallId, so raw SQL
        /// must use the column name given here.
        /// </summary>
        [Column(Name = "wpt_waterfall_type", Storage = "_wptWaterfallId", DbType = "VARCHAR(64)", UpdateCheck = UpdateCheck.Never)]
        public string WptWaterfallId
        {
            get => _wptWaterfallId;
            set => ConfigParameter.SetMember(ref _wptWaterfallId, value, 64, "ReportTestAlertNotificationItem.WptWaterfallId", ConfigParameter.SetMemberOptions.None);
        }
    }
}
