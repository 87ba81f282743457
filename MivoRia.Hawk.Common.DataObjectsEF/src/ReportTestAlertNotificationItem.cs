/*
 * Maps one detail row of an alert notification as an EF Core entity, with a database-generated
 * long key and a required parent id. Every string property routes its setter through
 * ConfigParameter.SetMember, passing that column's character limit and a Class.Property name for
 * the member; how an over-length value is handled is decided inside SetMember, not here. The other
 * columns are plain properties, most of them nullable, so a measure left unset is saved as NULL
 * rather than zero.
 */
using System;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Database;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// One detail line of a notification, linked by ReportTestAlertNotificationId. Id is
    /// database-generated.
    /// </summary>
    [Serializable]
    [Table("report_test_alert_notification_item")]
    public class ReportTestAlertNotificationItem
    {
        /// <summary>
        /// EF Core treats the CLR default 0 as unset, leaves the column out of the insert, and
        /// copies the generated value back into Id once SaveChanges completes.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }

        /// <summary>
        /// Not nullable, so every item carries a parent id; because the parent's Id is
        /// identity-generated, the parent row must be saved first to have a value to copy here.
        /// </summary>
        [Column("report_test_alert_notification_id")]
        public long ReportTestAlertNotificationId { get; set; }

        /// <summary>
        /// A nullable int here, unlike the short location id used by the keyless report tables.
        /// </summary>
        [Column("synthetic_location_id")]
        public int? SyntheticLocationId { get; set; }
        /// <summary>
        /// Has no setter, so EF does not map it. A null location reads as 0, which callers cannot
        /// distinguish from a real id of 0.
        /// </summary>
        public int SyntheticLocationIdValue { get => SyntheticLocationId ?? 0; }

        /// <summary>
        /// EF Core by default finds backing fields named like this one and writes them directly
        /// when loading rows, so values read from the database bypass the SetMember limit; only
        /// assignments made through the property are checked.
        /// </summary>
        private string _dimensionKey;
        [Column("dimension_key")]
        public string DimensionKey {
            get => _dimensionKey;
            // Most text columns here go through ConfigParameter.SetMember with a limit equal to
            // the column width: 64, 128, 255 or 512 characters.
            set => ConfigParameter.SetMember(ref _dimensionKey, value, 64, nameof(ReportTestAlertNotificationItem) + "." + nameof(DimensionKey), ConfigParameter.SetMemberOptions.None);
        }

        private string _clientAddress;
        /// <summary>
        /// Client and server addresses pass the same 64-character limit to SetMember.
        /// </summary>
        [Column("client_address")]
        public string ClientAddress {
            get => _clientAddress;
            set => ConfigParameter.SetMember(ref _clientAddress, value, 64, nameof(ReportTestAlertNotificationItem) + "." + nameof(ClientAddress), ConfigParameter.SetMemberOptions.None);
        }

        private string _serverAddress;
        [Column("server_address")]
        public string ServerAddress {
            get => _serverAddress;
            set => ConfigParameter.SetMember(ref _serverAddress, value, 64, nameof(ReportTestAlertNotificationItem) + "." + nameof(ServerAddress), ConfigParameter.SetMemberOptions.None);
        }

        /// <summary>
        /// The failure code and its explanation type are both nullable and stay null when not set.
        /// </summary>
        [Column("page_failure_error_code")]
        public int? PageFailureErrorCode { get; set; }

        [Column("page_failure_error_explanation_type_id")]
        public byte? PageFailureErrorExplanationTypeId { get; set; }

        private string _errorKey;
        [Column("error_key")]
        public string ErrorKey {
            get => _errorKey;
            // The error key allows 512 characters, but its paired ErrorValue allows only 64.
            set => ConfigParameter.SetMember(ref _errorKey, value, 512, nameof(ReportTestAlertNotificationItem) + "." + nameof(ErrorKey), ConfigParameter.SetMemberOptions.None);
        }

        private string _errorValue;
        [Column("error_value")]
        public string ErrorValue {
            get => _errorValue;
            set => ConfigParameter.SetMember(ref _errorValue, value, 64, nameof(ReportTestAlertNotificationItem) + "." + nameof(ErrorValue), ConfigParameter.SetMemberOptions.None);
        }

        /// <summary>
        /// Three states: true, false, or null when criticality was not set.
        /// </summary>
        [Column("is_critical")]
        public bool? IsCritical { get; set; }

        [Column("trigger_value")]
        public float? TriggerValue { get; set; }

        /// <summary>
        /// Each counter and statistic pairs a plain column with a Triggered column; nothing in this
        /// record derives one from the other or checks that they agree.
        /// </summary>
        [Column("counter")]
        public int? Counter { get; set; }

        [Column("counter_triggered")]
        public int? CounterTriggered { get; set; }

        [Column("mean")]
        public float? Mean { get; set; }

        [Column("mean_triggered")]
        public float? MeanTriggered { get; set; }

        [Column("median_triggered")]
        public float? MedianTriggered { get; set; }

        /// <summary>
        /// Min and max triggered are ints while mean and median triggered are floats, so fractional
        /// extremes cannot be stored.
        /// </summary>
        [Column("min_triggered")]
        public int? MinTriggered { get; set; }

        [Column("max_triggered")]
        public int? MaxTriggered { get; set; }

        /// <summary>
        /// Non-nullable, so the caller should set it; left alone it holds DateTime.MinValue rather
        /// than NULL.
        /// </summary>
        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        private string _worstHost;
        [Column("worst_host")]
        public string WorstHost {
            get => _worstHost;
            set => ConfigParameter.SetMember(ref _worstHost, value, 128, nameof(ReportTestAlertNotificationItem) + "." + nameof(WorstHost), ConfigParameter.SetMemberOptions.None);
        }

        private string _worstHostDetails;
        [Column("worst_host_details")]
        public string WorstHostDetails {
            get => _worstHostDetails;
            // 65535 characters, far wider than the other text columns in this record.
            set => ConfigParameter.SetMember(ref _worstHostDetails, value, 65535, nameof(ReportTestAlertNotificationItem) + "." + nameof(WorstHostDetails), ConfigParameter.SetMemberOptions.None);
        }

        /// <summary>
        /// A byte, so the count must stay within 0 to 255.
        /// </summary>
        [Column("total_hosts_with_failures")]
        public byte? TotalHostsWithFailures { get; set; }

        /// <summary>
        /// A byte, so step indexes range from 0 to 255, and null when the item has no step.
        /// </summary>
        [Column("transaction_step_index")]
        public byte? TransactionStepIndex { get; set; }

        [Column("trailing_value")]
        public float? TrailingValue { get; set; }

        /// <summary>
        /// Nullable and independent of ReportInterval; neither date is truncated or checked against
        /// the other in this record.
        /// </summary>
        [Column("actual_runtime")]
        public DateTime? ActualRuntime { get; set; }

        /// <summary>
        /// Not rounded here, unlike the keyless report types. The value is stored as supplied.
        /// </summary>
        [Column("report_interval")]
        public DateTime? ReportInterval { get; set; }

        private string _bgpPrefix;
        /// <summary>
        /// The prefix is limited to 64 characters, while the AS path and communities columns below
        /// allow 128 each.
        /// </summary>
        [Column("bgp_prefix")]
        public string BgpPrefix {
            get => _bgpPrefix;
            set => ConfigParameter.SetMember(ref  _bgpPrefix , value, 64, nameof(ReportTestAlertNotificationItem) + "." + nameof(BgpPrefix), ConfigParameter.SetMemberOptions.None);
        }

        private string _bgpAsnPath;
        [Column("bgp_asn_path")]
        public string BgpAsnPath {
            get => _bgpAsnPath;
            set => ConfigParameter.SetMember(ref  _bgpAsnPath , value, 128, nameof(ReportTestAlertNotificationItem) + "." + nameof(BgpAsnPath), ConfigParameter.SetMemberOptions.None);
        }

        private string _bgpCommunities;
        [Column("bgp_communities")]
        public string BgpCommunities {
            get => _bgpCommunities;
            set => ConfigParameter.SetMember(ref  _bgpCommunities , value, 128, nameof(ReportTestAlertNotificationItem) + "." + nameof(BgpCommunities), ConfigParameter.SetMemberOptions.None);
        }

        /// <summary>
        /// Unlike the string fields, this setter applies no length or range check and stores any
        /// int as given.
        /// </summary>
        private int _wptDeviceId;
        [Column("wpt_device_id")]
        public int WptDeviceId {
            get => _wptDeviceId;
            // A plain int, so it is non-nullable and defaults to 0 when never set.
            set => _wptDeviceId = value;
        }

        private string _wptDeviceType;
        [Column("wpt_device_type")]
        public string WptDeviceType {
            get => _wptDeviceType;
            set => ConfigParameter.SetMember(ref _wptDeviceType, value, 255, nameof(ReportTestAlertNotificationItem) + "." + nameof(WptDeviceType), ConfigParameter.SetMemberOptions.None);
        }

        private string _wptConnectionType;
        [Column("wpt_connection_type")]
        public string WptConnectionType {
            get => _wptConnectionType;
            set => ConfigParameter.SetMember(ref _wptConnectionType, value, 255, nameof(ReportTestAlertNotificationItem) + "." + nameof(WptConnectionType), ConfigParameter.SetMemberOptions.None);
        }

        private string _wptBrowserType;
        [Column("wpt_browser_type")]
        public string WptBrowserType {
            get => _wptBrowserType;
            set => ConfigParameter.SetMember(ref _wptBrowserType, value, 255, nameof(ReportTestAlertNotificationItem) + "." + nameof(WptBrowserType), ConfigParameter.SetMemberOptions.None);
        }

        private string _wptWaterfallId;
        /// <summary>
        /// The column name says waterfall_type while the property is WptWaterfallId. Queries on the
        /// column must use the mapped name.
        /// </summary>
        [Column("wpt_waterfall_type")]
        public string WptWaterfallId {
            get => _wptWaterfallId;
            // Limited to 64 characters, narrower than the other wpt_ text columns at 255.
            set => ConfigParameter.SetMember(ref _wptWaterfallId, value, 64, nameof(ReportTestAlertNotificationItem) + "." + nameof(WptWaterfallId), ConfigParameter.SetMemberOptions.None);
        }

    }
}
