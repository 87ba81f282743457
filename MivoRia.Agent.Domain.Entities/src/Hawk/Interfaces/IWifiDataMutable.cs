/*
 * Declares the same nineteen members as IWifiData, each with a setter added. It does not inherit
 * IWifiData, so an object typed only as IWifiDataMutable cannot be used where IWifiData is
 * expected. Code that fills a wifi object and then needs its read-only view must use a type that
 * implements both interfaces.
 */
using System.Net;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

public interface IWifiDataMutable
{
    byte? Channel { get; set; }
    int? ConnectionDuration { get; set; }
    AvailableWifiErrorCode ErrorCode { get; set; }
    float? Frequency { get; set; }
    IPAddress Ip4Address { get; set; }
    IPAddress Ip6Address { get; set; }
    string MacAddress { get; set; }
    float? MaxReceiveRate { get; set; }
    float? MaxTransmitRate { get; set; }
    AvailableWifiModeType? Mode { get; set; }
    int? ReceivedBytes { get; set; }
    ushort? Rssi { get; set; }
    ushort? RssiMax { get; set; }
    AvailableWifiSecurityType? SecurityType { get; set; }
    float? SignalQuality { get; set; }
    int? SignalStrength { get; set; }
    string Ssid { get; set; }
    int? TransmittedBytes { get; set; }
    byte Version { get; set; }
}
