/*
 * Report subscription choices as a flag set using bits 4 through 15 (16 up to 32768); bits 0–3 are
 * unused and no member is 0, so 0 prints as a number.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableReportSubscriptionTypes
    {
        /// <summary>
        /// Each literal is split into 24 high bits followed by two four-bit groups; this member is
        /// bit 4, value 16.
        /// </summary>
        OverviewReportPerformance              = 0b_000000000000000000000000_0001_0000,
        PreAggregatedPerformanceOverviewReport = 0b_000000000000000000000000_0010_0000,
        DataviewAggregatedOverviewReport       = 0b_000000000000000000000000_0100_0000,
        OverviewReportTransaction              = 0b_000000000000000000000000_1000_0000,
        ClientAccountActivity                  = 0b_000000000000000000000001_0000_0000,
        DivisionAccountActivity                = 0b_000000000000000000000010_0000_0000,
        ClientsActivity                        = 0b_000000000000000000000100_0000_0000,
        TrialUsage                             = 0b_000000000000000000001000_0000_0000,
        ClientsContractSummary                 = 0b_000000000000000000010000_0000_0000,
        NonTrialUsage                          = 0b_000000000000000000100000_0000_0000,
        UserList                               = 0b_000000000000000001000000_0000_0000,
        PointsUsage                            = 0b_000000000000000010000000_0000_0000
    }
}
