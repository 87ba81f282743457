/*
 * Subscription kinds are single bits from 16 (1 << 4) to 32768 (1 << 15), so several combine into
 * one int. Bits 0 to 3 are unused, and no member is 0.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableReportSubscriptionTypes : int
    {
        OverviewReportPerformance = 1 << 4,
        PreAggregatedPerformanceOverviewReport = 1 << 5,
        DataviewAggregatedOverviewReport = 1 << 6,
        OverviewReportTransaction = 1 << 7,

        ClientAccountActivity = 1 << 8,
        DivisionAccountActivity = 1 << 9,
        ClientsActivity = 1 << 10,
        TrialUsage = 1 << 11,
        ClientsContractSummary = 1 << 12,
        NonTrialUsage = 1 << 13,
        UserList = 1 << 14,
        PointsUsage = 1 << 15,
    }
}
