/*
 * Gives typed access to the reporting tables through LINQ to SQL, with one property per entity
 * class and four constructors. Each property getter calls GetTable<T>() for its entity type, and
 * LINQ to SQL finds that class's table and columns through the context's mapping source. Unless a
 * caller passes a MappingSource, that source is the shared static AttributeMappingSource. That
 * source reads the [Table] and [Column] attributes declared on each entity class. A query built on
 * one of these properties is turned into SQL and run on the context's connection only when it is
 * enumerated.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;

namespace MivoRia.Hawk.Common.ReportDataObjects
{
    public class HawkReportDataContext : DataContext
    {
        /// <summary>
        /// Every table property follows the same pattern: no field caches the Table&lt;T&gt;, so
        /// each get asks the base DataContext again. The returned table belongs to this context, so
        /// rows read or attached through it are tracked by this context's SubmitChanges.
        /// </summary>
        public Table<ReportEndpointGroupBillingMonth> ReportEndpointGroupBillingMonth
        {
            get
            {
                return GetTable<ReportEndpointGroupBillingMonth>();
            }
        }

        public Table<ReportGlimpseSiteDay> ReportGlimpseSiteDay
        {
            get
            {
                return GetTable<ReportGlimpseSiteDay>();
            }
        }

        public Table<ReportSyntheticLocationDivisionStats> ReportSyntheticLocationDivisionStats
        {
            get
            {
                return GetTable<ReportSyntheticLocationDivisionStats>();
            }
        }

        public Table<ReportSyntheticLocationMachineHealth> ReportSyntheticLocationMachineHealth
        {
            get
            {
                return GetTable<ReportSyntheticLocationMachineHealth>();
            }
        }

        public Table<ReportSyntheticLocationMachineStats> ReportSyntheticLocationMachineStats
        {
            get
            {
                return GetTable<ReportSyntheticLocationMachineStats>();
            }
        }

        public Table<ReportSyntheticLocationMonitorHealth> ReportSyntheticLocationMonitorHealth
        {
            get
            {
                return GetTable<ReportSyntheticLocationMonitorHealth>();
            }
        }

        public Table<ReportSyntheticLocationSlippage> ReportSyntheticLocationSlippage
        {
            get
            {
                return GetTable<ReportSyntheticLocationSlippage>();
            }
        }

        public Table<ReportTestAlertNotification> ReportTestAlertNotification
        {
            get
            {
                return GetTable<ReportTestAlertNotification>();
            }
        }

        public Table<ReportTestAlertNotificationItem> ReportTestAlertNotificationItem
        {
            get
            {
                return GetTable<ReportTestAlertNotificationItem>();
            }
        }

        public Table<ReportTestBillingDay> ReportTestBillingDay
        {
            get
            {
                return GetTable<ReportTestBillingDay>();
            }
        }

        public Table<ReportTestBillingHour> ReportTestBillingHour
        {
            get
            {
                return GetTable<ReportTestBillingHour>();
            }
        }

        public Table<ReportTestMonitorDay> ReportTestMonitorDay
        {
            get
            {
                return GetTable<ReportTestMonitorDay>();
            }
        }

        public Table<ReportTestMonitorHour> ReportTestMonitorHour
        {
            get
            {
                return GetTable<ReportTestMonitorHour>();
            }
        }

        public Table<ReportTestMonitorMinute> ReportTestMonitorMinute
        {
            get
            {
                return GetTable<ReportTestMonitorMinute>();
            }
        }

        public Table<ReportTestMonitorSet> ReportTestMonitorSet
        {
            get
            {
                return GetTable<ReportTestMonitorSet>();
            }
        }

        /// <summary>
        /// The per-minute location table class maps its interval, test, location and monitor-type
        /// columns from its own attributes, like every other entity exposed here.
        /// </summary>
        public Table<ReportTestSyntheticLocationMonitorMinute> ReportTestSyntheticLocationMonitorMinute
        {
            get
            {
                return GetTable<ReportTestSyntheticLocationMonitorMinute>();
            }
        }

        public Table<ReportTestSyntheticLocationMonitorHour> ReportTestSyntheticLocationMonitorHour
        {
            get
            {
                return GetTable<ReportTestSyntheticLocationMonitorHour>();
            }
        }

        /// <summary>
        /// Static, so every context built with the two single-argument constructors shares one
        /// attribute-based mapping source. The model built from the entity attributes can then be
        /// reused instead of rebuilt for each new context.
        /// </summary>
        private static MappingSource DefaultMappingSource = new AttributeMappingSource();

        /// <summary>
        /// Attribute mapping with a connection string: the context opens and closes its own
        /// connection as queries need it.
        /// </summary>
        public HawkReportDataContext(string connectionString) : base(connectionString, DefaultMappingSource) { }
        /// <summary>
        /// Attribute mapping on a connection the caller supplies, which lets this context run on a
        /// connection the caller already set up.
        /// </summary>
        public HawkReportDataContext(IDbConnection connection) : base(connection, DefaultMappingSource) { }
        /// <summary>
        /// The caller's MappingSource replaces the attribute mapping, so the attributes on the
        /// entity classes may then be ignored.
        /// </summary>
        public HawkReportDataContext(string connectionString, MappingSource mappingSource) : base(connectionString, mappingSource) { }
        public HawkReportDataContext(IDbConnection connection, MappingSource mappingSource) : base(connection, mappingSource) { }
    }
}
