/*
 * Builds a WifiData record from a Wi-Fi test step's results and registers an AutoMapper map for
 * the step results type. Convert reads the scan duration and the error code from the step's
 * OtherData, and every radio measurement from the first entry of Metrics. Each value is copied
 * only when its key is found, so absent keys leave WifiData defaults in place. Measurements are
 * narrowed into the destination's field types, byte counts too large for int become -1, and mode
 * and security type are matched to destination enums by name. The error code is resolved last
 * through a fixed lookup table, with 255 for unlisted codes.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
    internal class WifiDataMetricConverter
    {
        /// <summary>
        /// Used with Space to strip blanks from the security-type name before enum parsing.
        /// </summary>
        private const string Empty = "";
        private const string Space = " ";

        /// <summary>
        /// Returns null when the step results or their OtherData are null. When Metrics is null or
        /// empty it returns a WifiData holding only the error code, if any.
        /// </summary>
        public static WifiData Convert(IStepResults stepResults)
        {
            if (stepResults is null ||
                stepResults.OtherData is null)
            {
                return null;
            }

            var wifiData = new WifiData();

            if (stepResults.Metrics is not null && stepResults.Metrics.Count > 0)
            {
                // Only the first metric entry is read. An empty Metrics collection is treated as
                // absent.
                var metricData = stepResults.Metrics[0].MetricData;

                // The duration comes from OtherData, not from the metric entry, yet it is read
                // only inside this block, so a step with no metrics carries no SpanMSec.
                if (stepResults.OtherData.TryGetValue("cp-wifi.results.duration.ms", out Agent.Domain.ValueTypes.Time.Milliseconds scanDuration))
                {
                    wifiData.SpanMSec = (int)scanDuration;
                }

                if (metricData.TryGetValue("cp-wifi.results.channel", out Agent.Monitor.Domain.DataTypes.Wifi.Channel channel))
                {
                    // The channel is taken as int, then narrowed to the destination's byte field.
                    wifiData.Channel = (byte)(int)channel;
                }

                if (metricData.TryGetValue("cp-wifi.results.connect-duration.sec", out Agent.Domain.ValueTypes.Time.Seconds connectDuration))
                {
                    // The Seconds value is taken as long, then narrowed to int whole seconds.
                    wifiData.ConnectionDuration = (int)(long)connectDuration;
                }

                if (metricData.TryGetValue("cp-wifi.results.ipv4.address", out System.Net.IPAddress ipAddress))
                {
                    wifiData.Ip4Address = ipAddress;
                }

                // Reuses ipAddress as the out variable. Ip6Address is assigned only when the ipv6
                // key is found, so an IPv4 value left in the variable is never copied into it.
                if (metricData.TryGetValue("cp-wifi.results.ipv6.address", out ipAddress))
                {
                    wifiData.Ip6Address = ipAddress;
                }

                if (metricData.TryGetValue("cp-wifi.results.mac", out Agent.Monitor.Domain.DataTypes.Wifi.MacAddress macAddress))
                {
                    wifiData.MacAddress = macAddress.ToString();
                }

                if (metricData.TryGetValue("cp-wifi.results.mode", out Agent.Monitor.Domain.DataTypes.Wifi.Mode mode))
                {
                    // Matched by its string form against AvailableWifiModeType; an unmatched name
                    // leaves Mode unset.
                    if (Enum.TryParse(mode.ToString(), out Hawk.Common.Interfaces.DataObjects.AvailableWifiModeType modeType))
                    {
                        wifiData.Mode = modeType;
                    }
                }

                if (metricData.TryGetValue("cp-wifi.results.received-bytes", out Agent.Monitor.Domain.DataTypes.Wifi.ReceivedBytes receivedBytes))
                {
                    // Counts above int.MaxValue become -1 rather than wrapping. For example,
                    // 3,000,000,000 gives -1, and 2,147,483,647 is kept as is.
                    wifiData.ReceivedBytes = (ulong)receivedBytes > int.MaxValue ? -1 : (int)(ulong)receivedBytes;
                }

                if (metricData.TryGetValue("cp-wifi.results.max.receive-rate", out Agent.Monitor.Domain.DataTypes.Wifi.ReceiveRate receiveRate))
                {
                    wifiData.MaxReceiveRate = (float)receiveRate;
                }

                if (metricData.TryGetValue("cp-wifi.results.rssi", out Agent.Monitor.Domain.DataTypes.Wifi.Rssi rssi))
                {
                    wifiData.Rssi = (ushort)(int)rssi;
                }

                if (metricData.TryGetValue("cp-wifi.results.max-rssi", out Agent.Monitor.Domain.DataTypes.Wifi.RssiMax rssiMax))
                {
                    wifiData.RssiMax = (ushort)(int)rssiMax;
                }

                if (metricData.TryGetValue("cp-wifi.results.security-type", out Agent.Monitor.Domain.DataTypes.Wifi.SecurityType securityType))
                {
                    // Spaces are removed before the case-sensitive parse, so a name such as "A B"
                    // can match a member AB. A failed parse leaves SecurityType unset.
                    if (Enum.TryParse(securityType.ToString().Replace(Space, Empty), out Hawk.Common.Interfaces.DataObjects.AvailableWifiSecurityType securityTypeEnum))
                    {
                        wifiData.SecurityType = securityTypeEnum;
                    }
                }

                if (metricData.TryGetValue("cp-wifi.results.signal-quality", out Agent.Monitor.Domain.DataTypes.Wifi.SignalQuality signalQuality))
                {
                    // Taken as int, then stored as float.
                    wifiData.SignalQuality = (float)(int)signalQuality;
                }

                if (metricData.TryGetValue("cp-wifi.results.signal-strength", out Agent.Monitor.Domain.DataTypes.Wifi.SignalStrength signalStrength))
                {
                    wifiData.SignalStrength = (int)signalStrength;
                }

                if (metricData.TryGetValue("cp-wifi.results.ssid", out Agent.Monitor.Domain.DataTypes.Wifi.Ssid ssid))
                {
                    wifiData.Ssid = ssid.ToString();
                }

                if (metricData.TryGetValue("cp-wifi.results.max.transmit-rate", out Agent.Monitor.Domain.DataTypes.Wifi.TransmitRate transmitRate))
                {
                    wifiData.MaxTransmitRate = (float)transmitRate;
                }

                // Same -1 cap for values above int.MaxValue as received bytes.
                if (metricData.TryGetValue("cp-wifi.results.transmitted-bytes", out Agent.Monitor.Domain.DataTypes.Wifi.TransmittedBytes transmittedBytes))
                {
                    // https://docs.microsoft.com/en-us/dotnet/api/system.int32.maxvalue?view=net-6.0#remarks
                    wifiData.TransmittedBytes = (ulong)transmittedBytes > int.MaxValue ? -1 : (int)(ulong)transmittedBytes;
                }
            }

            // Read whether or not Metrics had entries. Any error code first sets 255, and a table
            // hit replaces it with the enum's int value. For example,
            // "cp-wifi.results.error.wifi-not-connected" gives (int)NoNetwork, while an unlisted
            // code stays 255.
            if (stepResults.OtherData.TryGetValue("common.results.error-code", out string stepErrorCode))
            {
                wifiData.ErrorCode = 255;

                if (TemporaryWifiErrorsTable.TryGetValue(stepErrorCode, out Hawk.Common.Interfaces.DataObjects.AvailableWifiErrorCode internalErrorCode))
                {
                    wifiData.ErrorCode = (int)internalErrorCode;
                }
            }

            return wifiData;
        }

        /// <summary>
        /// Keys must match exactly, since the default string comparer is case-sensitive, and
        /// several internal failure codes all map to Stale. As a static field it is initialized
        /// before Convert reads it, even though it is declared after Convert.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, Hawk.Common.Interfaces.DataObjects.AvailableWifiErrorCode> TemporaryWifiErrorsTable = new Dictionary<string, Hawk.Common.Interfaces.DataObjects.AvailableWifiErrorCode>()
        {
            { "cp-wifi.results.error.unknown-host-platform", Hawk.Common.Interfaces.DataObjects.AvailableWifiErrorCode.Client },
            { "cp-wifi.results.error.wifi-adaptor-not-present", Hawk.Common.Interfaces.DataObjects.AvailableWifiErrorCode.NoAdapter },
            { "cp-wifi.results.error.wifi-not-connected", Hawk.Common.Interfaces.DataObjects.AvailableWifiErrorCode.NoNetwork },
            { "cp-wifi.results.error.wifi-metric-not-found", Hawk.Common.Interfaces.DataObjects.AvailableWifiErrorCode.Stale },
            { "cp-wifi.internal.failure.metric-null", Hawk.Common.Interfaces.DataObjects.AvailableWifiErrorCode.Stale },
            { "cp-wifi.internal.failure.metric-value-parse-error", Hawk.Common.Interfaces.DataObjects.AvailableWifiErrorCode.Stale },
            { "cp-wifi.internal.failure.metric-value-invalid", Hawk.Common.Interfaces.DataObjects.AvailableWifiErrorCode.Stale },
            { "cp-wifi.results.error.wifi-metric-link-quality-not-found", Hawk.Common.Interfaces.DataObjects.AvailableWifiErrorCode.Stale },
            { "cp-wifi.results.error.wifi-metric-macadddress-not-found", Hawk.Common.Interfaces.DataObjects.AvailableWifiErrorCode.Stale },
            { "cp-wifi.results.error.wifi-metric-signal-strength-not-found", Hawk.Common.Interfaces.DataObjects.AvailableWifiErrorCode.Stale },
            { "cp-wifi.results.error.wifi-metric-ssid-not-found", Hawk.Common.Interfaces.DataObjects.AvailableWifiErrorCode.Stale },
        };
    }

    /// <summary>
    /// Maps IStepResults to SyntheticNodeWifiTestResultsData. The destination is created with the
    /// constructor taking true, and the remaining members are filled by AutoMapper's name-matching
    /// conventions.
    /// </summary>
    public class WifiDataProfile : Profile
    {
        public override string ProfileName => nameof(WifiDataProfile);

        public WifiDataProfile()
        {
            CreateMap<IStepResults, SyntheticNodeWifiTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodeWifiTestResultsData(true));
        }
    }
}
