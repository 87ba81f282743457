/*
 * Builds a WifiData record by hand from one Wi-Fi step result through the static Convert method,
 * outside AutoMapper. Link readings come from the first metric item, while the duration and error
 * code come from the step's OtherData. Each value is copied only when its key is found. Mode and
 * security type are matched to target enums by name, and byte counters are clamped to int.
 * Error-code strings are translated through a fixed table, and 255 is stored for any code the
 * table lacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.DataTypes.Wifi;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    /// <summary>
    /// This class is not an AutoMapper type converter and holds no instance state; callers invoke
    /// Convert directly.
    /// </summary>
    internal class WifiDataMetricConverter
    {
        /******************************************************************************
         * Attributes
         ******************************************************************************/
        #region Constants
        
        private const string Empty = "";
        /// <summary>
        /// Only the security-type parse uses these two constants, to delete every space from the
        /// reading's text before it is matched to an enum name.
        /// </summary>
        private const string Space = " ";
        
        #endregion
        
        /******************************************************************************
         * Static Attributes
         ******************************************************************************/
        #region Static Attributes
        
        private static readonly IReadOnlyDictionary<string, AvailableWifiErrorCode> TemporaryWifiErrorsTable=new Dictionary<string, AvailableWifiErrorCode>
        {
            {"cp-wifi.results.error.unknown-host-platform", AvailableWifiErrorCode.UnknownAgentHostPlatform},
            {"cp-wifi.results.error.wifi-adaptor-not-present", AvailableWifiErrorCode.WifiAdaptorNotPresent},
            {"cp-wifi.results.error.wifi-not-connected", AvailableWifiErrorCode.WifiNotConnected},
            
            {"cp-wifi.results.error.wifi-metric-not-found", AvailableWifiErrorCode.FailedToReadWifiAdaptorData},
            {"cp-wifi.internal.failure.metric-null", AvailableWifiErrorCode.FailedToReadWifiAdaptorData},
            {"cp-wifi.internal.failure.metric-value-parse-error", AvailableWifiErrorCode.FailedToReadWifiAdaptorData},
            {"cp-wifi.internal.failure.metric-value-invalid", AvailableWifiErrorCode.FailedToReadWifiAdaptorData},            
            {"cp-wifi.results.error.wifi-metric-link-quality-not-found", AvailableWifiErrorCode.FailedToReadWifiAdaptorData},   
            {"cp-wifi.results.error.wifi-metric-macadddress-not-found", AvailableWifiErrorCode.FailedToReadWifiAdaptorData},    
            {"cp-wifi.results.error.wifi-metric-signal-strength-not-found", AvailableWifiErrorCode.FailedToReadWifiAdaptorData},
            {"cp-wifi.results.error.wifi-metric-ssid-not-found", AvailableWifiErrorCode.FailedToReadWifiAdaptorData}
        };
        
        #endregion
        
        /******************************************************************************
         * Methods
         ******************************************************************************/
        #region Methods
        
        #region Publics Methods
        
        public static WifiData Convert(IStepResults stepResults)
        {
            // A null step or a null OtherData yields null. OtherData is required because the error
            // code is always read from it.
            if (stepResults == null || stepResults.OtherData == null)
            {
                return null;
            }
            
            // If Metrics is null the record is returned with every field but the error code left
            // at its default.
            var testResultsData = new WifiData();
            
            // The duration lookup sits inside this block even though it reads OtherData, so with
            // no metric items SpanMSec stays unset even when the duration key is present.
            if (stepResults.Metrics != null && stepResults.Metrics.Any())
            {
                // Only the first metric item is read; an empty Metrics list is skipped like a
                // null one.
                var wifiMetricData = stepResults.Metrics[0].MetricData;
                
                if (stepResults.OtherData.TryGetValue("cp-wifi.results.duration.ms", out Milliseconds duration))
                {
                    testResultsData.SpanMSec = (int)duration;
                }
                
                if(wifiMetricData.TryGetValue("cp-wifi.results.channel", out Channel channel))
				{
					testResultsData.Channel = (byte)(int)channel;
				}
                
                if (wifiMetricData.TryGetValue("cp-wifi.results.connect-duration.sec", out Seconds connectionDuration))
                {
                    // Seconds is taken as long first and only then narrowed to int.
                    testResultsData.ConnectionDuration = (int)(long)connectionDuration;
                }
                
                if (wifiMetricData.TryGetValue("cp-wifi.results.ipv4.address", out IPAddress ip4Address))
                {
                    testResultsData.Ip4Address = ip4Address;
                }
                
                if (wifiMetricData.TryGetValue("cp-wifi.results.ipv6.address", out IPAddress ip6Address))
                {
                    testResultsData.Ip6Address = ip6Address;
                }
                
                if (wifiMetricData.TryGetValue("cp-wifi.results.mac", out MacAddress macAddress))
                {
                    // MacAddress and Ssid are both stored as their ToString text.
                    testResultsData.MacAddress = macAddress.ToString();
                }
                
                if (wifiMetricData.TryGetValue("cp-wifi.results.mode", out Mode mode))
                {
                    // Enum.TryParse is case-sensitive here, so the mode's text must match an
                    // AvailableWifiModeType member name exactly; when nothing matches, Mode keeps
                    // its default.
                    if (System.Enum.TryParse(mode.ToString(), out AvailableWifiModeType availableModeType))
                    {
                        testResultsData.Mode = availableModeType;
                    }
                }
                
                if (wifiMetricData.TryGetValue("cp-wifi.results.received-bytes", out ReceivedBytes receiveBytes))
                {
                    // A count above int.MaxValue is stored as -1 instead of wrapping. For example,
                    // 3,000,000,000 exceeds 2,147,483,647 and gives -1, while 1,000,000 is stored
                    // as is.
                    testResultsData.ReceivedBytes = (ulong)receiveBytes > int.MaxValue ? -1 : (int)(ulong)receiveBytes;
                }
                
                if (wifiMetricData.TryGetValue("cp-wifi.results.max.receive-rate", out ReceiveRate maxReceiveRate))
                {
                    testResultsData.MaxReceiveRate = (float)maxReceiveRate;
                }
                
                if (wifiMetricData.TryGetValue("cp-wifi.results.rssi", out Rssi rssi))
                {
                    testResultsData.Rssi = (ushort)(int)rssi;
                }
                
                if (wifiMetricData.TryGetValue("cp-wifi.results.max-rssi", out RssiMax maxRssi))
                {
                    testResultsData.RssiMax = (ushort)(int)maxRssi;
                }
                
                if (wifiMetricData.TryGetValue("cp-wifi.results.security-type", out SecurityType securityType))
                {
                    // Spaces are stripped before matching, so a reading whose text is "A B" is
                    // looked up as member "AB"; an unmatched name leaves SecurityType at its
                    // default.
                    if (System.Enum.TryParse(securityType.ToString().Replace(Space, Empty), out AvailableWifiSecurityType availableSecurityType))
                    {
                        testResultsData.SecurityType = availableSecurityType;
                    }
                }
                
                if (wifiMetricData.TryGetValue("cp-wifi.results.signal-quality", out SignalQuality signalQuality))
                {
                    testResultsData.SignalQuality = (int)signalQuality;
                }
                
                if (wifiMetricData.TryGetValue("cp-wifi.results.signal-strength", out SignalStrength signalStrength))
                {
                    testResultsData.SignalStrength = (int)signalStrength;
                }
                
                if (wifiMetricData.TryGetValue("cp-wifi.results.ssid", out Ssid ssid))
                {
                    testResultsData.Ssid = ssid.ToString();
                }
                
                if (wifiMetricData.TryGetValue("cp-wifi.results.max.transmit-rate", out TransmitRate maxTransmitRate))
                {
                    testResultsData.MaxTransmitRate = (float)maxTransmitRate;
                }
                
                if (wifiMetricData.TryGetValue("cp-wifi.results.transmitted-bytes", out TransmittedBytes transmittedBytes))
                {
                    // This uses the same clamp as ReceivedBytes, so -1 marks a transmitted count
                    // too large for int.
                    testResultsData.TransmittedBytes = (ulong)transmittedBytes > int.MaxValue ? -1 : (int)(ulong)transmittedBytes;
                }
            }
            
            // This runs whether or not metrics were present, so a result with no metric items
            // still carries its error code.
            if (stepResults.OtherData.TryGetValue("common.results.error-code", out string errorCode))
            {
                // 255 is the fallback for any error-code string not found in
                // TemporaryWifiErrorsTable; a successful lookup just below replaces it.
                testResultsData.ErrorCode = 255;
                // The table maps eight of its eleven keys, including every metric-not-found key
                // and the internal failure keys, onto FailedToReadWifiAdaptorData, so the stored
                // code cannot tell those causes apart. The other three keys each have their own
                // member.
                if(TemporaryWifiErrorsTable.TryGetValue(errorCode, out AvailableWifiErrorCode error))
                {
                    testResultsData.ErrorCode = (int)error;
                }
            }
            
            // When Metrics was null or empty, the record carries at most the error code and every
            // other field stays at its default.
            return testResultsData;
        }
        
        #endregion
        
        #endregion
    }
}
