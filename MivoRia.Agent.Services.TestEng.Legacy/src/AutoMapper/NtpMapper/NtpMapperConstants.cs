using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.NtpMapper;

/// <summary>
/// Serves as a container for constant values that are relevant the NTP mapping operations.
/// </summary>
internal class NtpMapperConstants
{
    /// <summary>
    /// Table which maps/translates applicable step engine error code "tags" to NTP error command enumeration entries.
    /// </summary>
    public static readonly IDictionary<string, AvailableNtpErrorCode> NtpErrorsTable = new Dictionary<string, AvailableNtpErrorCode>()
    {
        // URI/socket failures
        { "common.results.error.dns-resolution-failure", AvailableNtpErrorCode.AddressResolutionFailure },

        // URl/socket packet request formation failures
        { "common.results.error.host-name-too-long", AvailableNtpErrorCode.InvalidHostnameOrAddress },
        { "common.results.error.invalid-host-name", AvailableNtpErrorCode.InvalidHostnameOrAddress },
        { "common.results.error.missing-host-name-or-address", AvailableNtpErrorCode.InvalidHostnameOrAddress },

        // generic socket failures
        { "common.results.error.unknown-connect-failure", AvailableNtpErrorCode.ConnectionFailure },

        // other request contruction failures
        { "common.results.error.other.invalid-url", AvailableNtpErrorCode.InvalidHostnameOrAddress },
        { "common.results.error.other.too-much-time", AvailableNtpErrorCode.Timeout },

        // NTP protocol packet reception failures
        { "cp-ntp.results.error.invalid-operating-mode", AvailableNtpErrorCode.InvalidPacketReceived },
        { "cp-ntp.results.error.kiss-of-death-code-received", AvailableNtpErrorCode.KissOfDeath },

        // catch all "other" failure type
        { "cp-ntp.results.error.other-socket-failure", AvailableNtpErrorCode.ConnectionFailure }
    };
}
