/*
 * Gives report code one EF Core DbSet per report kind, sixteen in all, plus a command timeout,
 * behind IHawkReportDataContext, so callers can be handed either this type or the fake beside it.
 * Every member is a plain auto-property that holds whatever a caller assigns.
 */
using Microsoft.EntityFrameworkCore;
using System.Data;
using MivoRia.Hawk.Common.Interfaces;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    public class HawkReportDataContext : IHawkReportDataContext
    {
        #region Constructors
        /// <summary>
        /// The connection argument is not kept in any member, so a new context has every set null
        /// and CommandTimeout at 0.
        /// </summary>
        public HawkReportDataContext(IDbConnection connection)
        {
        }
        #endregion

        public int CommandTimeout { get; set; }
        /// <summary>
        /// The class does not derive from DbContext, so EF Core does not fill these sets on its
        /// own, and each stays null until a caller assigns it.
        /// </summary>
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
