/*
 * Read-only set of wifi connection readings. Most numeric and enum readings are nullable value
 * types, so a reading that was not reported is null rather than zero. ErrorCode and Version are
 * non-nullable and always hold a value.
 */
using System.Net;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

public interface IWifiData
{
    byte? Channel { get; }
    int? ConnectionDuration { get; }
    AvailableWifiErrorCode ErrorCode { get; }
    float? Frequency { get; }
    IPAddress Ip4Address { get; }
    IPAddress Ip6Address { get; }
    string MacAddress { get; }
    float? MaxReceiveRate { get; }
    float? MaxTransmitRate { get; }
    AvailableWifiModeType? Mode { get; }
    int? ReceivedBytes { get; }
    ushort? Rssi { get; }
    ushort? RssiMax { get; }
    AvailableWifiSecurityType? SecurityType { get; }
    float? SignalQuality { get; }
    int? SignalStrength { get; }
    string Ssid { get; }
    int? TransmittedBytes { get; }
    byte Version { get; }
}
