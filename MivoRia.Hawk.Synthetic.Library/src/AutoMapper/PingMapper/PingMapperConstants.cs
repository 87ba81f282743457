/*
 * Holds fixed values for ping result mapping, chiefly a read-only table that turns ping error-code
 * strings into AvailablePingErrorCode values. The table is many-to-one. For example,
 * address-failure, destination-unreachable, network-unreachable and destination-unrecognized all
 * become PingDestinationUnreachable. Lookups use the Dictionary default comparer, which is
 * case-sensitive and ordinal, so a code that differs only in letter case is not found.
 */
using System.Collections.Generic;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.PingMapper
{
    /// <summary>
    /// Defines constants for the ping mapper.
    /// </summary>
    internal static class PingMapperConstants
    {
        /// <summary>
        /// This is the four-letter text "null", not a null reference, so only a string with exactly
        /// that content equals it.
        /// </summary>
        public const string NullString = "null";
        /// <summary>
        /// As a const, its value is copied into each place that reads it when that code is
        /// compiled.
        /// </summary>
        public const string IsPingMonitor = "IsPingMonitor";

        /// <summary>
        /// Defines table with PING error define matching to internal enum type.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, AvailablePingErrorCode> PingErrorsTable = 
            new Dictionary<string, AvailablePingErrorCode>
            {
                { "cp-ping.results.error.address-failure", AvailablePingErrorCode.PingDestinationUnreachable },
                { "cp-ping.results.error.destination-unreachable", AvailablePingErrorCode.PingDestinationUnreachable },
                { "cp-ping.results.error.network-unreachable", AvailablePingErrorCode.PingDestinationUnreachable },
                { "cp-ping.results.error.destination-unrecognized", AvailablePingErrorCode.PingDestinationUnreachable },
                { "cp-ping.results.error.missing-host", AvailablePingErrorCode.MissingHost },
                { "cp-ping.results.error.hostname-too-long", AvailablePingErrorCode.HostNameTooLong },
                { "cp-ping.results.error.invalid-host-address", AvailablePingErrorCode.HostNameTooLong },
                { "common.results.error.other.invalid-url", AvailablePingErrorCode.HostNameTooLong },
                { "cp-ping.results.error.resolution-failed", AvailablePingErrorCode.HostNameTooLong },
                { "cp-ping.results.error.timeout", AvailablePingErrorCode.PingTimeOut },
                { "cp-ping.results.error.unknown", AvailablePingErrorCode.PingCannotBeParsed }
            };
    }
}
