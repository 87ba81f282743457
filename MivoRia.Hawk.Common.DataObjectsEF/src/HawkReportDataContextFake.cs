/*
 * Stands in for HawkReportDataContext wherever an IHawkReportDataContext is expected, with the
 * same sixteen report sets and command timeout as settable auto-properties. It declares no
 * constructor, so a new instance starts with every set null and CommandTimeout at 0, and a caller
 * assigns whichever sets it needs.
 */
using Microsoft.EntityFrameworkCore;
using MivoRia.Hawk.Common.Interfaces;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    public class HawkReportDataContextFake : IHawkReportDataContext
    {        
        /// <summary>
        /// Static, taking the fake to work on; its body is empty, so the passed context keeps its
        /// current sets (null on a fresh instance), and a null argument is never dereferenced.
        /// </summary>
        public static void SetupEmptyTables(HawkReportDataContextFake context)
        {
        }

        public int CommandTimeout { get; set; }
        public DbSet<ReportEndpointGroupBillingMonth> ReportEndpointGroupBillingMonth { get; set; }
        public DbSet<ReportGlimpseSiteDay> ReportGlimpseSiteDay { get; set; }
        public DbSet<ReportSyntheticLocationCapacityStats> ReportSyntheticLocationCapacityStats { get; set; }
        public DbSet<ReportSyntheticLocationDivisionStats> ReportSyntheticLocationDivisionStats { get; set; }
        public DbSet<ReportSyntheticLocationMachineHealth> ReportSyntheticLocationMachineHealth { get; set; }
        public DbSet<ReportSyntheticLocationMachineOnlineStatus> ReportSyntheticLocationMachineOnlineStatus { get; set; }
        public DbSet<ReportSyntheticLocationMachineStats> ReportSyntheticLocationMachineStats { get; set; }
        public DbSet<ReportSyntheticLocationSlippage> ReportSyntheticLocationSlippage { get; set; }
        public DbSet<ReportSyntheticLocationSlippageMinute> ReportSyntheticLocationSlippageMinute { get; set; }
        public DbSet<ReportTestAlertNotification> ReportTestAlertNotification { get; set; }
        public DbSet<ReportTestAlertNotificationItem> ReportTestAlertNotificationItem { get; set; }
        public DbSet<ReportTestBillingDay> ReportTestBillingDay { get; set; }
        public DbSet<ReportTestBillingHour> ReportTestBillingHour { get; set; }
        public DbSet<ReportTestMonitorDay> ReportTestMonitorDay { get; set; }
        public DbSet<ReportTestMonitorHour> ReportTestMonitorHour { get; set; }
        public DbSet<ReportTestSyntheticLocationMonitorHour> ReportTestSyntheticLocationMonitorHour { get; set; }
    }
}
