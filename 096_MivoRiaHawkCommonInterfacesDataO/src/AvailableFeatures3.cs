/*
 * Feature switches held in a 64-bit flag set, one bit per feature, filling bits 0 through 22 with
 * no gaps, so features combine with a bitwise OR and are tested with HasFlag or a bitwise AND.
 * Each binary literal is written as sixteen four-bit groups, and the rightmost digit is bit 0.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableFeatures3 : long
    {
        None = 0,
        /// <summary>
        /// Bit 0, value 1; each later member doubles the one before it.
        /// </summary>
        InternetWeatherPointPricingEnabled  = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0001,
        CDNBenchmarksPublicSubscription     = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0010,
        TracingSyntheticTraceEnabled        = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0100,
        TracingRealUserTraceEnabled         = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_1000,
        RumMobileRecords                    = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0001_0000,
        PortalIPRestriction                 = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0010_0000,
        /// <summary>
        /// Value 64 (bit 6), the same as the member of this name in AvailableDivisionFeatures3.
        /// </summary>
        UseClickHouseForRumWebQueries       = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0100_0000,
        TracingMetricPointPricingEnabled    = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_1000_0000,
        TracingMetricFixedPricingEnabled    = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0001_0000_0000,
        HeartbeatTest                       = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0010_0000_0000,
        UseClickHouseForSyntheticBgpQueries = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0100_0000_0000,
        /// <summary>
        /// Value 2048 (bit 11), which also matches the member of this name in
        /// AvailableDivisionFeatures3, so both shared switches hold one numeric value across the
        /// two enums.
        /// </summary>
        UseClickHouseForN2nQueries          = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_1000_0000_0000,
        CDNBenchmarksPublicTests            = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0001_0000_0000_0000,
        CDNBenchmarksPrivateTests           = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0010_0000_0000_0000,
        CDNBenchmarksPrivateTestsOnPublicTraffics = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0100_0000_0000_0000,
        AllowReportTestAlertNotificationToDbBulk  = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_1000_0000_0000_0000,
        WebpageClientAnonymous                    = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0001_0000_0000_0000_0000,
        RestAPIMultiDivisionAlertEndpoint         = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0010_0000_0000_0000_0000,
        UseClickHouseForHttpQueries               = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0100_0000_0000_0000_0000,
        CopilotEnabled                            = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_1000_0000_0000_0000_0000,
        EdwinEnabled                              = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0001_0000_0000_0000_0000_0000,
        InfrastructureEnabled                     = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0010_0000_0000_0000_0000_0000,
        /// <summary>
        /// Bit 22, value 4194304; bit 23 is the lowest free bit, and the long base type allows bits
        /// up to 63.
        /// </summary>
        EdwinNavEnabled                           = 0b_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0100_0000_0000_0000_0000_0000,
    }
}
