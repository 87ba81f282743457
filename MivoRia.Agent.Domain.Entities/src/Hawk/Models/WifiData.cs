/*
 * Records one Wi-Fi connection sample: channel, frequency, rates, signal readings, addresses, MAC
 * and SSID, traffic byte counts and an error code. Every reading except ErrorCode and Version is
 * nullable, so a missing reading is null rather than zero. A read-only interface and a mutable
 * interface forward each member to the same public auto-properties.
 */
using System.Net;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models;

internal class WifiData : Hawk.Interfaces.IWifiData, Hawk.Interfaces.IWifiDataMutable
{
    /// <summary>
    /// Holds 0 to 255, and null means no channel value was set.
    /// </summary>
    public byte? Channel { get; set; }
    public int? ConnectionDuration { get; set; }
    /// <summary>
    /// Not nullable, so an unset error code reads as the enum's zero value.
    /// </summary>
    public AvailableWifiErrorCode ErrorCode { get; set; }
    public float? Frequency { get; set; }
    /// <summary>
    /// Nothing checks the address family, so an IPv6 address can be stored here and an IPv4 one in
    /// Ip6Address. A caller needing the right family should check IPAddress.AddressFamily.
    /// </summary>
    public IPAddress? Ip4Address { get; set;  }
    public IPAddress? Ip6Address { get; set; }
    public string? MacAddress { get; set; }
    public float? MaxReceiveRate { get; set; }
    public float? MaxTransmitRate { get; set; }
    public AvailableWifiModeType? Mode { get; set; }
    /// <summary>
    /// Byte counts are int?, so the largest count is 2,147,483,647; an unchecked cast of a larger
    /// long such as 2,147,483,648 wraps to -2,147,483,648.
    /// </summary>
    public int? ReceivedBytes { get; set; }
    /// <summary>
    /// Rssi and RssiMax are unsigned, 0 to 65,535, while SignalStrength is a signed int, so a
    /// negative reading fits only in SignalStrength.
    /// </summary>
    public ushort? Rssi { get; set; }
    public ushort? RssiMax { get; set; }
    public AvailableWifiSecurityType? SecurityType { get; set; }
    public float? SignalQuality { get; set; }
    public int? SignalStrength { get; set; }
    public string? Ssid { get; set; }
    public int? TransmittedBytes { get; set; }
    /// <summary>
    /// Version is a plain byte and reads 0 until assigned.
    /// </summary>
    public byte Version { get; set; }

    byte? Interfaces.IWifiData.Channel => Channel;
    byte? Interfaces.IWifiDataMutable.Channel
    {
        get => Channel;
        set => Channel = value;
    }

    int? Interfaces.IWifiData.ConnectionDuration => ConnectionDuration;
    int? Interfaces.IWifiDataMutable.ConnectionDuration
    {
        get => ConnectionDuration;
        set => ConnectionDuration = value;
    }

    AvailableWifiErrorCode Interfaces.IWifiData.ErrorCode => ErrorCode;
    AvailableWifiErrorCode Interfaces.IWifiDataMutable.ErrorCode
    {
        get => ErrorCode;
        set => ErrorCode = value;
    }

    float? Interfaces.IWifiData.Frequency => Frequency;
    float? Interfaces.IWifiDataMutable.Frequency
    {
        get => Frequency;
        set => Frequency = value;
    }

    /// <summary>
    /// IPAddress is a reference type, so both views hand out the same instance that was assigned.
    /// </summary>
    IPAddress? Interfaces.IWifiData.Ip4Address => Ip4Address;
    IPAddress? Interfaces.IWifiDataMutable.Ip4Address
    {
        get => Ip4Address;
        set => Ip4Address = value;
    }

    IPAddress? Interfaces.IWifiData.Ip6Address => Ip6Address;
    IPAddress? Interfaces.IWifiDataMutable.Ip6Address
    {
        get => Ip6Address;
        set => Ip6Address = value;
    }

    string? Interfaces.IWifiData.MacAddress => MacAddress;
    string? Interfaces.IWifiDataMutable.MacAddress
    {
        get => MacAddress;
        set => MacAddress = value;
    }

    float? Interfaces.IWifiData.MaxReceiveRate => MaxReceiveRate;
    float? Interfaces.IWifiDataMutable.MaxReceiveRate
    {
        get => MaxReceiveRate;
        set => MaxReceiveRate = value;
    }

    float? Interfaces.IWifiData.MaxTransmitRate => MaxTransmitRate;
    float? Interfaces.IWifiDataMutable.MaxTransmitRate
    {
        get => MaxTransmitRate;
        set => MaxTransmitRate = value;
    }

    AvailableWifiModeType? Interfaces.IWifiData.Mode => Mode;
    AvailableWifiModeType? Interfaces.IWifiDataMutable.Mode
    {
        get => Mode;
        set => Mode = value;
    }

    int? Interfaces.IWifiData.ReceivedBytes => ReceivedBytes;
    int? Interfaces.IWifiDataMutable.ReceivedBytes
    {
        get => ReceivedBytes;
        set => ReceivedBytes = value;
    }

    ushort? Interfaces.IWifiData.Rssi => Rssi;
    ushort? Interfaces.IWifiDataMutable.Rssi
    {
        get => Rssi;
        set => Rssi = value;
    }

    ushort? Interfaces.IWifiData.RssiMax => RssiMax;
    ushort? Interfaces.IWifiDataMutable.RssiMax
    {
        get => RssiMax;
        set => RssiMax = value;
    }

    AvailableWifiSecurityType? Interfaces.IWifiData.SecurityType => SecurityType;
    AvailableWifiSecurityType? Interfaces.IWifiDataMutable.SecurityType
    {
        get => SecurityType;
        set => SecurityType = value;
    }

    float? Interfaces.IWifiData.SignalQuality => SignalQuality;
    float? Interfaces.IWifiDataMutable.SignalQuality
    {
        get => SignalQuality;
        set => SignalQuality = value;
    }

    int? Interfaces.IWifiData.SignalStrength => SignalStrength;
    int? Interfaces.IWifiDataMutable.SignalStrength
    {
        get => SignalStrength;
        set => SignalStrength = value;
    }

    string? Interfaces.IWifiData.Ssid => Ssid;
    string? Interfaces.IWifiDataMutable.Ssid
    {
        get => Ssid;
        set => Ssid = value;
    }

    int? Interfaces.IWifiData.TransmittedBytes => TransmittedBytes;
    int? Interfaces.IWifiDataMutable.TransmittedBytes
    {
        get => TransmittedBytes;
        set => TransmittedBytes = value;
    }

    byte Interfaces.IWifiData.Version => Version;
    byte Interfaces.IWifiDataMutable.Version
    {
        get => Version;
        set => Version = value;
    }
}
