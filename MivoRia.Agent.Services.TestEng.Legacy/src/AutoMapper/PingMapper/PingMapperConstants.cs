/*
 * Holds fixed values for mapping ping results, chiefly a read-only table that sorts many specific
 * ping error keys into a few AvailablePingErrorCode categories.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.PingMapper
{
  internal static class PingMapperConstants
  {
    /// <summary>
    /// The four-character text "null", not a null reference, so it can be compared against string
    /// values.
    /// </summary>
    public const string NullString = "null";
    /// <summary>
    /// A key name held as a constant so that code comparing against it uses one shared spelling.
    /// </summary>
    public const string IsPingMonitor = "IsPingMonitor";

    /// <summary>
    /// Many keys share a category: address-failure, destination-unreachable, network-unreachable
    /// and destination-unrecognized all give ConnectFailure. Lookups use the default string
    /// comparer, so they are exact and case-sensitive. The shared key
    /// common.results.error.other.invalid-url gives DnsFailure here, while the SSH table gives
    /// UrlFailure for the same key.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, AvailablePingErrorCode> PingErrorsTable = new Dictionary<string, AvailablePingErrorCode>()
    {
      {
        "cp-ping.results.error.address-failure",
        AvailablePingErrorCode.ConnectFailure
      },
      {
        "cp-ping.results.error.destination-unreachable",
        AvailablePingErrorCode.ConnectFailure
      },
      {
        "cp-ping.results.error.network-unreachable",
        AvailablePingErrorCode.ConnectFailure
      },
      {
        "cp-ping.results.error.destination-unrecognized",
        AvailablePingErrorCode.ConnectFailure
      },
      {
        "cp-ping.results.error.missing-host",
        AvailablePingErrorCode.UrlFailure
      },
      {
        "cp-ping.results.error.hostname-too-long",
        AvailablePingErrorCode.DnsFailure
      },
      {
        "cp-ping.results.error.invalid-host-address",
        AvailablePingErrorCode.DnsFailure
      },
      {
        "common.results.error.other.invalid-url",
        AvailablePingErrorCode.DnsFailure
      },
      {
        "cp-ping.results.error.resolution-failed",
        AvailablePingErrorCode.DnsFailure
      },
      {
        "cp-ping.results.error.timeout",
        AvailablePingErrorCode.TimedOut
      },
      {
        "cp-ping.results.error.unknown",
        AvailablePingErrorCode.Unknown
      }
    };
  }
}
