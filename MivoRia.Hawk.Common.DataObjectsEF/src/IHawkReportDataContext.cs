/*
 * Declares the data access that report code uses: a settable command timeout plus one read-write
 * Entity Framework Core DbSet for each report entity type. Callers query or add rows through these
 * sets instead of a concrete context. Implementations own the sets and the timeout, and the
 * interface requires no order of calls.
 */
using System.Data.Common;
using System.Linq.Expressions;
using MivoRia.Common.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    public interface IHawkReportDataContext
    {
        /// <summary>
        /// This value can be changed at run time, but the interface gives no unit, range or
        /// default; the implementing context decides those.
        /// </summary>
        int CommandTimeout
        {
            get;
            set;
        }

        /// <summary>
        /// Each DbSet property has a setter as well as a getter, so an implementation or a test
        /// double can assign its own set instance.
        /// </summary>
        DbSet<ReportEndpointGroupBillingMonth> ReportEndpointGroupBillingMonth
        {
            get;
            set;
        }

        DbSet<ReportGlimpseSiteDay> ReportGlimpseSiteDay
        {
            get;
            set;
        }

        DbSet<ReportSyntheticLocationCapacityStats> ReportSyntheticLocationCapacityStats
        {
            get;
            set;
        }

        DbSet<ReportSyntheticLocationDivisionStats> ReportSyntheticLocationDivisionStats
        {
            get;
            set;
        }

        DbSet<ReportSyntheticLocationMachineHealth> ReportSyntheticLocationMachineHealth
        {
            get;
            set;
        }

        DbSet<ReportSyntheticLocationMachineOnlineStatus> ReportSyntheticLocationMachineOnlineStatus
        {
            get;
            set;
        }

        DbSet<ReportSyntheticLocationMachineStats> ReportSyntheticLocationMachineStats
        {
            get;
            set;
        }

        DbSet<ReportSyntheticLocationSlippage> ReportSyntheticLocationSlippage
        {
            get;
            set;
        }

        DbSet<ReportSyntheticLocationSlippageMinute> ReportSyntheticLocationSlippageMinute
        {
            get;
            set;
        }

        DbSet<ReportTestAlertNotification> ReportTestAlertNotification
        {
            get;
            set;
        }

        DbSet<ReportTestAlertNotificationItem> ReportTestAlertNotificationItem
        {
            get;
            set;
        }

        DbSet<ReportTestBillingDay> ReportTestBillingDay
        {
            get;
            set;
        }

        DbSet<ReportTestBillingHour> ReportTestBillingHour
        {
            get;
            set;
        }

        DbSet<ReportTestMonitorDay> ReportTestMonitorDay
        {
            get;
            set;
        }

        DbSet<ReportTestMonitorHour> ReportTestMonitorHour
        {
            get;
            set;
        }

        /// <summary>
        /// This set is read-write like every other set here, and the interface states no link
        /// between it and the other hourly sets.
        /// </summary>
        DbSet<ReportTestSyntheticLocationMonitorHour> ReportTestSyntheticLocationMonitorHour
        {
            get;
            set;
        }
    }
}
