using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Domain.DataTypes.Wifi;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.WifiTestMonitor
{
    // Wireless Command (CP_iw)
    // https://wireless.wiki.kernel.org/en/users/documentation/iw
    //
    // Network Manager Command (CP_nmcli)
    // https://developer.gnome.org/NetworkManager/stable/nmcli.html
    //
    //
    //
    // Raspberry Device Outputs:
    //
    // **************************************************************************************************
    //
    // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_iw/dev"
    //
    // phy#0
    //    Interface wlan1
    //        ifindex 4
    //        wdev 0x1
    //        addr b8:27:eb:87:db:35
    //        ssid <ssid>
    //        type managed
    //        channel 6 (2437 MHz), width: 20 MHz, center1: 2437 MHz
    //
    // **************************************************************************************************
    //
    // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_iw/dev wlan1 link"
    //
    // Connected to 14:cc:20:e1:d2:f0 (on wlan1)
    //     SSID: <ssid>
    //     freq: 2437
    //     RX: 589365761 bytes (1271566 packets)
    //     TX: 262498 bytes (1945 packets)
    //     signal: -29 dBm
    //     rx bitrate: 6.5 MBit/s
    //     tx bitrate: 65.0 MBit/s
    //
    //     bss flags:
    //     dtim period: 20
    //     beacon int: 100
    //
    // **************************************************************************************************
    //
    // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_iw/dev wlan1 station dump"
    //
    // Station 14:cc:20:e1:d2:f0 (on wlan1)
    //     inactive time:	330 ms
    //     rx bytes:	614217803
    //     rx packets:	1314094
    //     tx bytes:	740967
    //     tx packets:	5599
    //     tx retries:	71
    //     tx failed:	2
    //     rx drop misc:	8166
    //     signal:  	-28 dBm
    //     signal avg:	-30 dBm
    //     tx bitrate:	65.0 MBit/s MCS 7 short GI
    //     rx bitrate:	6.5 MBit/s MCS 0
    //     authorized:	yes
    //     authenticated: 	yes
    //     preamble:	long
    //     WMM/WME:	yes
    //     MFP:		no
    //     TDLS peer:	no
    //     DTIM period:	20
    //     beacon interval:100
    //     short slot time:yes
    //     connected time:	936 seconds
    //
    // **************************************************************************************************
    //
    // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_iw/dev wlan1 info"
    //
    // Interface wlan1
    //     ifindex 4
    //     wdev 0x1
    //     addr b8:27:eb:87:db:35
    //     type managed
    //
    // **************************************************************************************************
    //
    // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_nmcli/-t -f SECURITY device wifi list ifname wlan1 bssid 14:cc:20:e1:d2:f0"
    //
    // WPA1 WPA2
    //
    // **************************************************************************************************
    //
    // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_nmcli/-t -m tabular -f GENERAL.CONNECTION device show wlan1"
    //
    // <ssid>
    //
    // **************************************************************************************************
    //
    // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_nmcli/-f IP4.ADDRESS device show wlan1"
    //
    // IP4.ADDRESS[1]:                         192.168.137.201/24
    //
    // **************************************************************************************************
    //
    // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_nmcli/-f IP6.ADDRESS device show wlan1"
    //
    // IP6.ADDRESS[1]:                         fe80::85a8:5f64:a987:2eb7/64
    //
    // **************************************************************************************************
    //
    // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_nmcli/-m tabular -t -f active,signal,in-use device wifi"
    //
    // yes:72:*
    //
    // **************************************************************************************************

    /// <summary>
    /// This class dynamically gathers all, if possible, the wifi metrics on a Linux device.
    /// </summary>
    internal class LinuxWifiDataProvider : WifiDataProvider
    {
        #region Static

        /// <summary>
        /// This is static but set in each constructor, so the most recently constructed provider's
        /// log is the one every static Store method writes to.
        /// </summary>
        private static ILog _log = null;
        /// <summary>
        /// The same 3000 ms limit is applied to every regex below, and each one is matched against
        /// a single command's output.
        /// </summary>
        private static readonly Milliseconds RegexTimeout = new Milliseconds(3000);

        // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_iw/dev wlan1 link"
        private static readonly Regex RegexWifiConnectDuration = new Regex(pattern: @"(?<=connected time:\s+)[\w\.]+", RegexOptions.Compiled, TimeSpan.FromMilliseconds((double)RegexTimeout));

        // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_iw/dev wlan1 info"
        private static readonly Regex RegexWifiChannel = new Regex(pattern: @"(?<=channel\s+)\w+", RegexOptions.Compiled, TimeSpan.FromMilliseconds((double)RegexTimeout));

        // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_nmcli/-f IP4.ADDRESS device show wlan1"
        private static readonly Regex RegexWifiIpv4Address = new Regex(pattern: @"(?<=IP4.ADDRESS\[1\]:\s+)[\w\.]+", RegexOptions.Compiled, TimeSpan.FromMilliseconds((double)RegexTimeout));

        // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_nmcli/-f IP6.ADDRESS device show wlan1"
        private static readonly Regex RegexWifiIpv6Address = new Regex(pattern: @"(?<=IP6.ADDRESS\[1\]:\s+)[\w\:]+", RegexOptions.Compiled, TimeSpan.FromMilliseconds((double)RegexTimeout));

        // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_iw/dev wlan1 link"
        private static readonly Regex RegexWifiMacAddress = new Regex(pattern: @"(?<=Connected to\s+)[\w\:]+", RegexOptions.Compiled, TimeSpan.FromMilliseconds((double)RegexTimeout));

        // "dev wlan1 info" or "/?dev wlan1 info"
        private static readonly Regex RegexWifiMode = new Regex(pattern: @"(?<=type\s+)((\w)[^\t]+)", RegexOptions.Compiled, TimeSpan.FromMilliseconds((double)RegexTimeout));

        // "dev wlan1 link"
        private static readonly Regex RegexWifiNetworkInterface = new Regex(pattern: @"(?<=Interface\s+)\b\w+\b", RegexOptions.Compiled, TimeSpan.FromMilliseconds((double)RegexTimeout));

        // "dev wlan1 link"
        private static readonly Regex RegexWifiReceivedBytes = new Regex(pattern: @"(?<=rx bytes:\s+)[\w\.]+", RegexOptions.Compiled, TimeSpan.FromMilliseconds((double)RegexTimeout));

        // "dev wlan1 link"
        private static readonly Regex RegexWifiReceiveRate = new Regex(pattern: @"(?<=rx bitrate:\s+)[\w\.]+", RegexOptions.Compiled, TimeSpan.FromMilliseconds((double)RegexTimeout));

        // "dev wlan1 link"
        private static readonly Regex RegexWifiSignal = new Regex(pattern: @"(?<=signal:\s+)\-\w+", RegexOptions.Compiled, TimeSpan.FromMilliseconds((double)RegexTimeout));

        // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_iw/dev wlan1 link"
        private static readonly Regex RegexWifiTransmitRate = new Regex(pattern: @"(?<=tx bitrate:\s+)[\w\.]+", RegexOptions.Compiled, TimeSpan.FromMilliseconds((double)RegexTimeout));

        // "dev wlan1 link"
        private static readonly Regex RegexWifiTransmittedBytes = new Regex(pattern: @"(?<=tx bytes:\s+)[\w\.]+", RegexOptions.Compiled, TimeSpan.FromMilliseconds((double)RegexTimeout));

        /// <summary>
        /// The keys must match WifiMetrics property names exactly, because
        /// CheckIfWifiMetricsAreNull looks them up by PropertyInfo.Name; nameof keeps them in step
        /// with renames.
        /// </summary>
        private static readonly IDictionary<string, string> CriticalWifiMetricsToErrorCodesMap = new Dictionary<string, string>
        {
            { nameof(WifiMetrics.LinkQuality), "cp-wifi.results.error.wifi-metric-link-quality-not-found" },
            { nameof(WifiMetrics.MacAddress), "cp-wifi.results.error.wifi-metric-macadddress-not-found" },
            { nameof(WifiMetrics.SignalStrength), "cp-wifi.results.error.wifi-metric-signal-strength-not-found" },
            { nameof(WifiMetrics.Ssid), "cp-wifi.results.error.wifi-metric-ssid-not-found" }
        };

        private static readonly List<string> NonCriticalWifiMetrics = new List<string>
        {
            nameof(WifiMetrics.Channel),
            nameof(WifiMetrics.ConnectDuration),
            nameof(WifiMetrics.Ipv4Address),
            nameof(WifiMetrics.Ipv6Address),
            nameof(WifiMetrics.Mode),
            nameof(WifiMetrics.ReceivedBytes),
            nameof(WifiMetrics.ReceiveRate),
            nameof(WifiMetrics.SecurityType),
            nameof(WifiMetrics.TransmitRate),
            nameof(WifiMetrics.TransmittedBytes)
        };

        // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_iw/dev wlan1 link"
        private static IReadOnlyCollection<string> MetricsRetreivedWithLinkOption = new string[]
        {
            nameof(WifiMetrics.SignalStrength),
            nameof(WifiMetrics.MacAddress),
            nameof(WifiMetrics.LinkQuality)
        };

        // "dev wlan1 info"
        private static IReadOnlyCollection<string> MetricsRetreivedWithInfoOption = new string[]
        {
            nameof(WifiMetrics.Channel),
            nameof(WifiMetrics.Mode)
        };

        // "dev wlan1 station dump"
        private static IReadOnlyCollection<string> MetricsRetreivedWithStationDumpOption = new string[]
        {
            nameof(WifiMetrics.ReceiveRate),
            nameof(WifiMetrics.TransmitRate),
            nameof(WifiMetrics.ConnectDuration),
            nameof(WifiMetrics.ReceivedBytes),
            nameof(WifiMetrics.TransmittedBytes)
        };

        /// <summary>
        /// Each iw option here is appended after "dev &lt;interface&gt;", so each begins with a
        /// space; every metric listed must have an entry in StoreWifiMetric, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        private static IReadOnlyDictionary<string, IReadOnlyCollection<string>> LinuxWirelessCommandOptionAndAssociatedMetricsMap = new Dictionary<string, IReadOnlyCollection<string>>
        {
            {
                LinuxWirelessLinkOption,
                MetricsRetreivedWithLinkOption
            },

            {
                LinuxWirelessInfoOption,
                MetricsRetreivedWithInfoOption
            },

            {
                LinuxWirelessStationDumpOption,
                MetricsRetreivedWithStationDumpOption
            }
        };

        /// <summary>
        /// Each of these options ends with a trailing space because the interface name is appended
        /// directly to it.
        /// </summary>
        private static IReadOnlyDictionary<string, string> NetworkManagerCommandOptionAndAssociatedMetricMap = new Dictionary<string, string>
        {
            {
                NetworkManagerWirelessSSIDOption,
                nameof(WifiMetrics.Ssid)
            },

            {
                NetworkManagerWirelessIpv4Option,
                nameof(WifiMetrics.Ipv4Address)
            },

            {
                NetworkManagerWirelessIpv6Option,
                nameof(WifiMetrics.Ipv6Address)
            },
        };

        /// <summary>
        /// Maps a metric name to the method that parses that metric from a command's output. Every
        /// name used by the option maps and by GatherWifiData must be present here.
        /// </summary>
        private static Dictionary<string, Action<WifiMetrics, string>> StoreWifiMetric = new Dictionary<string, Action<WifiMetrics, string>>
        {
            {
                nameof(WifiMetrics.Channel),
                (measuredWifiMetric, wirelessInterfaceLinkInfo) => StoreWifiChannel(measuredWifiMetric, wirelessInterfaceLinkInfo)
            },

            {
                nameof(WifiMetrics.ConnectDuration),
                (measuredWifiMetric, wirelessInterfaceLinkInfo) => StoreWifiConnectDuration(measuredWifiMetric, wirelessInterfaceLinkInfo)
            },

            {
                nameof(WifiMetrics.Ipv4Address),
                (measuredWifiMetric, wirelessInterfaceLinkInfo) => StoreNodeIpv4Address(measuredWifiMetric, wirelessInterfaceLinkInfo)
            },

            {
                nameof(WifiMetrics.Ipv6Address),
                (measuredWifiMetric, wirelessInterfaceLinkInfo) => StoreNodeIpv6Address(measuredWifiMetric, wirelessInterfaceLinkInfo)
            },

            {
                nameof(WifiMetrics.LinkQuality),
                (measuredWifiMetric, wirelessInterfaceLinkInfo) => StoreWifiLinkQuality(measuredWifiMetric, wirelessInterfaceLinkInfo)
            },

            {
                nameof(WifiMetrics.MacAddress),
                (measuredWifiMetric, wirelessInterfaceLinkInfo) => StoreAccessPointMacAddress(measuredWifiMetric, wirelessInterfaceLinkInfo)
            },

            {
                nameof(WifiMetrics.Mode),
                (measuredWifiMetric, wirelessInterfaceLinkInfo) => StoreWifiMode(measuredWifiMetric, wirelessInterfaceLinkInfo)
            },

            {
                nameof(WifiMetrics.ReceivedBytes),
                (measuredWifiMetric, wirelessInterfaceLinkInfo) => StoreWifiReceivedBytes(measuredWifiMetric, wirelessInterfaceLinkInfo)
            },

            {
                nameof(WifiMetrics.ReceiveRate),
                (measuredWifiMetric, wirelessInterfaceLinkInfo) => StoreWifiReceiveRate(measuredWifiMetric, wirelessInterfaceLinkInfo)
            },

            {
                nameof(WifiMetrics.SecurityType),
                (measuredWifiMetric, wirelessInterfaceLinkInfo) => StoreWifiSecurityType(measuredWifiMetric, wirelessInterfaceLinkInfo)
            },

            {
                nameof(WifiMetrics.SignalQuality),
                (measuredWifiMetric, wirelessInterfaceLinkInfo) => StoreWifiSignalQuality(measuredWifiMetric, wirelessInterfaceLinkInfo)
            },

            {
                nameof(WifiMetrics.SignalStrength),
                (measuredWifiMetric, wirelessInterfaceLinkInfo) => StoreWifiSignalStrength(measuredWifiMetric, wirelessInterfaceLinkInfo)
            },

            {
                nameof(WifiMetrics.Ssid),
                (measuredWifiMetric, wirelessInterfaceLinkInfo) => StoreWifiSsid(measuredWifiMetric, wirelessInterfaceLinkInfo)
            },

            {
                nameof(WifiMetrics.TransmitRate),
                (measuredWifiMetric, wirelessInterfaceLinkInfo) => StoreWifiTransmitRate(measuredWifiMetric, wirelessInterfaceLinkInfo)
            },

            {
                nameof(WifiMetrics.TransmittedBytes),
                (measuredWifiMetric, wirelessInterfaceLinkInfo) => StoreWifiTransmittedBytes(measuredWifiMetric, wirelessInterfaceLinkInfo)
            }
        };

        /// <summary>
        /// Store the sanitized access point MacAddress.
        /// </summary>
        /// <param name="measuredWifiMetric">The one place of data so far.</param>
        /// <param name="wirelessInterfaceLinkInfo">The result data string of the link command.</param>
        private static void StoreAccessPointMacAddress(WifiMetrics measuredWifiMetric, string wirelessInterfaceLinkInfo)
        {
            string metricValue = null;
            try
            {
                if (RegexMatch(RegexWifiMacAddress, wirelessInterfaceLinkInfo, out metricValue))
                {
                    measuredWifiMetric.MacAddress = new Domain.DataTypes.Wifi.MacAddress(metricValue);
                }
                else
                {
                    // Throwing here only routes the failure to the debug log below; the metric
                    // stays null and is later reported if it is critical.
                    throw new InvalidOperationException($"RegexMatch failed for {nameof(measuredWifiMetric.MacAddress)}");
                }
            }
            catch (RegexMatchTimeoutException timeout)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - Regex for {2} timed out after {3} interval.", MethodBase.GetCurrentMethod().DeclaringType, nameof(StoreAccessPointMacAddress), nameof(measuredWifiMetric.MacAddress), timeout.MatchTimeout));
            }
            catch (Exception ex)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - {2}", MethodBase.GetCurrentMethod().DeclaringType, nameof(StoreAccessPointMacAddress), ex.Message));
            }
        }

        /// <summary>
        /// Store the sanitized node ipv4 address.
        /// </summary>
        /// <param name="measuredWifiMetric">The one place of data so far.</param>
        /// <param name="wirelessInterfaceLinkInfo">The result data string of the link command.</param>
        private static void StoreNodeIpv4Address(WifiMetrics measuredWifiMetric, string wirelessInterfaceLinkInfo)
        {
            string metricValue = null;

            try
            {
                if (RegexMatch(RegexWifiIpv4Address, wirelessInterfaceLinkInfo, out metricValue))
                {
                    if (metricValue == null)
                    {
                        throw new ArgumentNullException("metricValue", "cp-wifi.internal.failure.metric-null");
                    }

                    if (string.IsNullOrWhiteSpace(metricValue))
                    {
                        throw new ArgumentException("metricValue", "cp-wifi.internal.failure.metric-value-invalid");
                    }

                    // IPAddress.TryParse accepts forms other than dotted quads, so the
                    // address-family check below is what restricts this to IPv4.
                    if (!IPAddress.TryParse(metricValue, out IPAddress ipAddress))
                    {
                        throw new ArgumentOutOfRangeException(nameof(StoreWifiMetric), metricValue, "cp-wifi.internal.failure.metric-value-parse-error");
                    }

                    if (ipAddress.AddressFamily != AddressFamily.InterNetwork)
                    {
                        throw new ArgumentOutOfRangeException(nameof(StoreWifiMetric), metricValue, "cp-wifi.internal.failure.metric-value-invalid");
                    }

                    measuredWifiMetric.Ipv4Address = ipAddress;
                }
                else
                {
                    throw new InvalidOperationException($"RegexMatch failed for {nameof(measuredWifiMetric.Ipv4Address)}");
                }
            }
            catch (Exception ex)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - {2}", MethodBase.GetCurrentMethod().DeclaringType, nameof(StoreNodeIpv4Address), ex.Message));
            }
        }

        /// <summary>
        /// Store the sanitized node ipv6 address.
        /// </summary>
        /// <param name="measuredWifiMetric">The one place of data so far.</param>
        /// <param name="wirelessInterfaceLinkInfo">The result data string of the link command.</param>
        private static void StoreNodeIpv6Address(WifiMetrics measuredWifiMetric, string wirelessInterfaceLinkInfo)
        {
            string metricValue = null;

            try
            {
                if (RegexMatch(RegexWifiIpv6Address, wirelessInterfaceLinkInfo, out metricValue))
                {
                    if (metricValue == null)
                    {
                        throw new ArgumentNullException("metricValue", "cp-wifi.internal.failure.metric-null");
                    }

                    if (string.IsNullOrWhiteSpace(metricValue))
                    {
                        throw new ArgumentException("metricValue", "cp-wifi.internal.failure.metric-value-invalid");
                    }

                    if (!IPAddress.TryParse(metricValue, out IPAddress ipAddress))
                    {
                        throw new ArgumentOutOfRangeException(nameof(StoreWifiMetric), metricValue, "cp-wifi.internal.failure.metric-value-parse-error");
                    }

                    if (ipAddress.AddressFamily != AddressFamily.InterNetworkV6)
                    {
                        throw new ArgumentOutOfRangeException(nameof(StoreWifiMetric), metricValue, "cp-wifi.internal.failure.metric-value-invalid");
                    }

                    measuredWifiMetric.Ipv6Address = ipAddress;
                }
                else
                {
                    throw new InvalidOperationException($"RegexMatch failed for {nameof(measuredWifiMetric.Ipv6Address)}");
                }
            }
            catch (Exception ex)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - {2}", MethodBase.GetCurrentMethod().DeclaringType, nameof(StoreNodeIpv6Address), ex.Message));
            }
        }

        /// <summary>
        /// Store the sanitized wifi channel.
        /// </summary>
        /// <param name="measuredWifiMetric">The one place of data so far.</param>
        /// <param name="wirelessInterfaceLinkInfo">The result data string of the link command.</param>
        private static void StoreWifiChannel(WifiMetrics measuredWifiMetric, string wirelessInterfaceLinkInfo)
        {
            string metricValue = null;
            try
            {
                if (RegexMatch(RegexWifiChannel, wirelessInterfaceLinkInfo, out metricValue))
                {
                    measuredWifiMetric.Channel = new Domain.DataTypes.Wifi.Channel(metricValue);
                }
                else
                {
                    throw new InvalidOperationException($"RegexMatch failed for {nameof(measuredWifiMetric.Channel)}");
                }
            }
            catch (Exception ex)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - {2}", MethodBase.GetCurrentMethod().DeclaringType, nameof(StoreWifiChannel), ex.Message));
            }
        }

        /// <summary>
        /// Store the sanitized wifi connect duration.
        /// </summary>
        /// <param name="measuredWifiMetric">The one place of data so far.</param>
        /// <param name="wirelessInterfaceLinkInfo">The result data string of the link command.</param>
        private static void StoreWifiConnectDuration(WifiMetrics measuredWifiMetric, string wirelessInterfaceLinkInfo)
        {
            string metricValue = null;

            try
            {
                if (RegexMatch(RegexWifiConnectDuration, wirelessInterfaceLinkInfo, out metricValue))
                {
                    if (metricValue == null)
                    {
                        throw new ArgumentNullException("metricValue", "cp-wifi.internal.failure.metric-null");
                    }

                    if (string.IsNullOrWhiteSpace(metricValue))
                    {
                        throw new ArgumentException("metricValue", "cp-wifi.internal.failure.metric-value-invalid");
                    }

                    // The duration is parsed with the current culture; a value such as "936"
                    // becomes 936 seconds.
                    if (!long.TryParse(metricValue, out long seconds))
                    {
                        throw new ArgumentOutOfRangeException(nameof(StoreWifiMetric), metricValue, "cp-wifi.internal.failure.metric-value-parse-error");
                    }

                    measuredWifiMetric.ConnectDuration = new Seconds(seconds);
                }
                else
                {
                    throw new InvalidOperationException($"RegexMatch failed for {nameof(measuredWifiMetric.ConnectDuration)}");
                }
            }
            catch (Exception ex)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - {2}", MethodBase.GetCurrentMethod().DeclaringType, nameof(StoreWifiConnectDuration), ex.Message));
            }
        }

        /// <summary>
        /// Store the sanitized wifi link quality.
        /// </summary>
        /// <param name="measuredWifiMetric">The one place of data so far.</param>
        /// <param name="wirelessInterfaceLinkInfo">The result data string of the link command.</param>
        private static void StoreWifiLinkQuality(WifiMetrics measuredWifiMetric, string wirelessInterfaceLinkInfo)
        {
            string metricValue;

            try
            {
                // LinkQuality is derived from the same signal line as SignalStrength, and the
                // pattern requires a leading '-', so a non-negative signal reading never matches
                // and neither metric is stored.
                if (RegexMatch(RegexWifiSignal, wirelessInterfaceLinkInfo, out metricValue))
                {
                    int intValue;
                    if (int.TryParse(metricValue, out intValue))
                    {
                        int quality = intValue;

                        // Code borrowed from rssi2linkquality.sh
                        // compute link quality out of signal level.
                        quality = quality + 110;

                        if (quality > 70)
                        {
                            quality = 70;
                        }

                        metricValue = string.Format("{0}/{1}", quality, 70);
                        _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} WifiLinkQuality computed is {2} starting from signalStrength={3}", MethodBase.GetCurrentMethod().DeclaringType, nameof(StoreWifiLinkQuality), metricValue, intValue));
                        measuredWifiMetric.LinkQuality = new Domain.DataTypes.Wifi.LinkQuality(metricValue);

                        // Rssi and RssiMax are split from the LinkQuality text, so they are set
                        // only when LinkQuality was stored; if LinkQuality.ToString() does not
                        // contain '/', indexing arr[1] throws and is logged inside
                        // StoreWifiRssiAndRssiMax.
                        StoreWifiRssiAndRssiMax(measuredWifiMetric, measuredWifiMetric.LinkQuality.ToString());
                    }
                    else
                    {
                        throw new InvalidOperationException("Failed to convert to int the Signal Strength " + metricValue);
                    }
                }
                else
                {
                    throw new InvalidOperationException($"RegexMatch failed for {nameof(measuredWifiMetric.LinkQuality)}");
                }
            }
            catch (RegexMatchTimeoutException timeout)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - Regex for {2} timed out after {3} interval.", MethodBase.GetCurrentMethod().DeclaringType, nameof(StoreWifiLinkQuality), nameof(measuredWifiMetric.LinkQuality), timeout.MatchTimeout));
            }
            catch (Exception ex)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - {2}", MethodBase.GetCurrentMethod().DeclaringType, nameof(StoreWifiLinkQuality), ex.Message));
            }
        }

        /// <summary>
        /// Store the sanitized wifi mode.
        /// </summary>
        /// <param name="measuredWifiMetric">The one place of data so far.</param>
        /// <param name="wirelessInterfaceLinkInfo">The result data string of the link command.</param>
        private static void StoreWifiMode(WifiMetrics measuredWifiMetric, string wirelessInterfaceLinkInfo)
        {
            string metricValue = null;
            try
            {
                if (RegexMatch(RegexWifiMode, wirelessInterfaceLinkInfo, out metricValue))
                {
                    measuredWifiMetric.Mode = new Mode(metricValue);
                    _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - Gathered mode=`{2}` stored as `{3}`", MethodBase.GetCurrentMethod().DeclaringType, nameof(StoreWifiMode), metricValue, measuredWifiMetric.Mode));
                }
                else
                {
                    throw new InvalidOperationException($"RegexMatch failed for {nameof(measuredWifiMetric.Mode)})");
                }
            }
            catch (Exception ex)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - {2}", MethodBase.GetCurrentMethod().DeclaringType, nameof(StoreWifiMode), ex.Message));
            }
        }

        /// <summary>
        /// Store the sanitized wifi received bytes.
        /// </summary>
        /// <param name="measuredWifiMetric">The one place of data so far.</param>
        /// <param name="wirelessInterfaceLinkInfo">The result data string of the link command.</param>
        private static void StoreWifiReceivedBytes(WifiMetrics measuredWifiMetric, string wirelessInterfaceLinkInfo)
        {
            string metricValue = null;
            try
            {
                if (RegexMatch(RegexWifiReceivedBytes, wirelessInterfaceLinkInfo, out metricValue))
                {
                    measuredWifiMetric.ReceivedBytes = new Domain.DataTypes.Wifi.ReceivedBytes(metricValue);
                }
                else
                {
                    throw new InvalidOperationException($"RegexMatch failed for {nameof(measuredWifiMetric.ReceivedBytes)}");
                }
            }
            catch (Exception ex)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - {2}", MethodBase.GetCurrentMethod().DeclaringType, nameof(StoreWifiReceivedBytes), ex.Message));
            }
        }

        /// <summary>
        /// Store the sanitized wifi receive rate.
        /// </summary>
        /// <param name="measuredWifiMetric">The one place of data so far.</param>
        /// <param name="wirelessInterfaceLinkInfo">The result data string of the link command.</param>
        private static void StoreWifiReceiveRate(WifiMetrics measuredWifiMetric, string wirelessInterfaceLinkInfo)
        {
            string metricValue = null;
            try
            {
                if (RegexMatch(RegexWifiReceiveRate, wirelessInterfaceLinkInfo, out metricValue))
                {
                    measuredWifiMetric.ReceiveRate = new Domain.DataTypes.Wifi.ReceiveRate(metricValue);
                }
                else
                {
                    throw new InvalidOperationException($"RegexMatch failed for {nameof(measuredWifiMetric.ReceiveRate)}");
                }
            }
            catch (Exception ex)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - {2}", MethodBase.GetCurrentMethod().DeclaringType, nameof(StoreWifiReceiveRate), ex.Message));
            }
        }

        /// <summary>
        /// Store the sanitized wifi security type.
        /// </summary>
        /// <param name="measuredWifiMetric">The one place of data so far.</param>
        /// <param name="wirelessInterfaceLinkInfo">The result data string of the link command.</param>
        private static void StoreWifiSecurityType(WifiMetrics measuredWifiMetric, string wirelessInterfaceLinkInfo)
        {
            try
            {
                // The whole command output, trimmed, is taken as the security type, for example
                // "WPA1 WPA2"; a null output throws here and is only logged.
                string metricValue = wirelessInterfaceLinkInfo.Trim();
                measuredWifiMetric.SecurityType = new Domain.DataTypes.Wifi.SecurityType(metricValue);
            }
            catch (Exception ex)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - {2}", MethodBase.GetCurrentMethod().DeclaringType, nameof(StoreWifiSecurityType), ex.Message));
            }
        }

        /// <summary>
        /// Store the Rssi and RssiMax when generating the LinkQuality
        /// </summary>
        /// <param name="measuredWifiMetric">The one place of data so far.</param>
        /// <param name="metricValue">The generated LinkQuality in the format of {LinkQuality}/ for {x/y} as 
        /// the file format for wireless link quality.</param>
        private static void StoreWifiRssiAndRssiMax(WifiMetrics measuredWifiMetric, string metricValue)
        {
            try
            {
                string[] arr = metricValue.Split('/');
                measuredWifiMetric.Rssi = new Domain.DataTypes.Wifi.Rssi(arr[0]);
                measuredWifiMetric.RssiMax = new Domain.DataTypes.Wifi.RssiMax(arr[1]);
            }
            catch (Exception ex)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - {2}", MethodBase.GetCurrentMethod().DeclaringType, nameof(StoreWifiRssiAndRssiMax), ex.Message));
            }
        }

        /// <summary>
        /// Store the sanitized wifi signal quality.
        /// </summary>
        /// <param name="measuredWifiMetric">The one place of data so far.</param>
        /// <param name="wirelessInterfaceLinkInfo">The result data string of the link command.</param>
        private static void StoreWifiSignalQuality(WifiMetrics measuredWifiMetric, string wirelessInterfaceLinkInfo)
        {
            try
            {
                string signalQuality = wirelessInterfaceLinkInfo.Trim();
                // With the reply "yes:72:*", the start index is just past "yes:" and the end index
                // is at the last ":*", so the value taken is "72". If "yes:" is absent, IndexOf
                // returns -1 and the start becomes 3, so the substring is taken from the wrong
                // place or Substring throws; either way the outcome only reaches the log.
                int startIndexOf = signalQuality.IndexOf(WifiStatusIsActivePatternStart) + WifiStatusIsActivePatternStart.Length;
                int endIndexOf = signalQuality.LastIndexOf(WifiStatusIsActivePatternEnd);

                string signalQualityMetricValue = signalQuality.Substring(startIndexOf, endIndexOf - startIndexOf);
                measuredWifiMetric.SignalQuality = new Domain.DataTypes.Wifi.SignalQuality(signalQualityMetricValue);
            }
            catch (Exception ex)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - {2}", MethodBase.GetCurrentMethod().DeclaringType, nameof(StoreWifiSignalQuality), ex.Message));
            }
        }

        /// <summary>
        /// Store the sanitized wifi signal strength.
        /// </summary>
        /// <param name="measuredWifiMetric">The one place of data so far.</param>
        /// <param name="wirelessInterfaceLinkInfo">The result data string of the link command.</param>
        private static void StoreWifiSignalStrength(WifiMetrics measuredWifiMetric, string wirelessInterfaceLinkInfo)
        {
            string metricValue = null;
            try
            {
                if (RegexMatch(RegexWifiSignal, wirelessInterfaceLinkInfo, out metricValue))
                {
                    measuredWifiMetric.SignalStrength = new Domain.DataTypes.Wifi.SignalStrength(metricValue);
                }
                else
                {
                    throw new InvalidOperationException($"RegexMatch failed for {nameof(measuredWifiMetric.SignalStrength)}");
                }
            }
            catch (Exception ex)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - {2}", MethodBase.GetCurrentMethod().DeclaringType, nameof(StoreWifiSignalStrength), ex.Message));
            }
        }

        /// <summary>
        /// Store the sanitized wifi ssid.
        /// </summary>
        /// <param name="measuredWifiMetric">The one place of data so far.</param>
        /// <param name="wirelessInterfaceLinkInfo">The result data string of the link command.</param>
        private static void StoreWifiSsid(WifiMetrics measuredWifiMetric, string wirelessInterfaceLinkInfo)
        {
            try
            {
                // The full command output, untrimmed, is passed as the SSID, so any trailing
                // newline from the command reaches the Ssid constructor.
                measuredWifiMetric.Ssid = new Domain.DataTypes.Wifi.Ssid(wirelessInterfaceLinkInfo);
            }
            catch (Exception ex)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - {2}", MethodBase.GetCurrentMethod().DeclaringType, nameof(StoreWifiSsid), ex.Message));
            }
        }

        /// <summary>
        /// Store the sanitized wifi tranmit rate.
        /// </summary>
        /// <param name="measuredWifiMetric">The one place of data so far.</param>
        /// <param name="wirelessInterfaceLinkInfo">The result data string of the link command.</param>
        private static void StoreWifiTransmitRate(WifiMetrics measuredWifiMetric, string wirelessInterfaceLinkInfo)
        {
            string metricValue = null;
            try
            {
                if (RegexMatch(RegexWifiTransmitRate, wirelessInterfaceLinkInfo, out metricValue))
                {
                    measuredWifiMetric.TransmitRate = new Domain.DataTypes.Wifi.TransmitRate(metricValue);
                }
                else
                {
                    throw new InvalidOperationException($"RegexMatch failed for {nameof(measuredWifiMetric.TransmitRate)}");
                }
            }
            catch (Exception ex)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - {2}", MethodBase.GetCurrentMethod().DeclaringType, nameof(StoreWifiTransmitRate), ex.Message));
            }
        }

        /// <summary>
        /// Store the sanitized wifi transmitted bytes.
        /// </summary>
        /// <param name="measuredWifiMetric">The one place of data so far.</param>
        /// <param name="wirelessInterfaceLinkInfo">The result data string of the link command.</param>
        private static void StoreWifiTransmittedBytes(WifiMetrics measuredWifiMetric, string wirelessInterfaceLinkInfo)
        {
            string metricValue = null;
            try
            {
                if (RegexMatch(RegexWifiTransmittedBytes, wirelessInterfaceLinkInfo, out metricValue))
                {
                    measuredWifiMetric.TransmittedBytes = new Domain.DataTypes.Wifi.TransmittedBytes(metricValue);
                }
                else
                {
                    throw new InvalidOperationException($"RegexMatch failed for {nameof(measuredWifiMetric.TransmittedBytes)}");
                }
            }
            catch (Exception ex)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - {2}", MethodBase.GetCurrentMethod().DeclaringType, nameof(StoreWifiTransmittedBytes), ex.Message));
            }
        }

        #endregion

        private const string LinuxWirelessCommand = "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_iw";
        private const string NetworkManagerCommand = "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_nmcli";
        private const string WiFiConnected = "Connected to";
        private const string WifiNotConnected = "Not connected.";

        /// <summary>
        /// One metrics instance is kept per provider and filled in place, so calling GatherWifiData
        /// twice on the same instance keeps earlier values and appends duplicate error codes.
        /// </summary>
        private MivoRia.Agent.Monitor.Domain.DataTypes.WifiMetrics _measuredWifiMetric = new MivoRia.Agent.Monitor.Domain.DataTypes.WifiMetrics();
        
        // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_nmcli/-t -f SECURITY device wifi list ifname wlan1 bssid 14:cc:20:e1:d2:f0"
        private const string NetworkManagerSecurityKeyOption = "-t -f SECURITY device wifi list ifname ";
        
        // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_nmcli/-t -f SECURITY device wifi list ifname wlan1 bssid 14:cc:20:e1:d2:f0"
        private const string NetworkManagerSecurityKeyBssid = " bssid ";
        
        // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_nmcli/-t -m tabular -f GENERAL.CONNECTION device show wlan1"
        private const string NetworkManagerWirelessSSIDOption = "-t -m tabular -f GENERAL.CONNECTION device show ";
        
        // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_nmcli/-f 802-11-wireless.mode connection show wlan1"
        // not used
        private const string NetworkManagerWirelessModeOption = "-f 802-11-wireless.mode connection show ";
        
        // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_nmcli/-f IP4.ADDRESS device show wlan1"
        private const string NetworkManagerWirelessIpv4Option = "-f IP4.ADDRESS device show ";
        
        // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_nmcli/-f IP6.ADDRESS device show wlan1"
        private const string NetworkManagerWirelessIpv6Option = "-f IP6.ADDRESS device show ";
        
        // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_nmcli/-m tabular -t -f active,signal,in-use device wifi"
        private const string NetworkManagerWirelessSignalQualityOption = "-m tabular -t -f active,signal,in-use device wifi";

        // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_iw/dev wlan1 link"
        private const string LinuxWirelessDeviceOption = "dev ";
        private const string LinuxWirelessLinkOption = " link";

        // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_iw/dev wlan1 station dump"
        private const string LinuxWirelessStationDumpOption = " station dump";

        // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_iw/dev wlan1 info"
        private const string LinuxWirelessInfoOption = " info";

        // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_nmcli/-m tabular -t -f active,signal,in-use device wifi" reply of "yes:72:*"
        // LinkQuality parsing start
        private const string WifiStatusIsActivePatternEnd = ":*";
        private const string WifiStatusIsActivePatternStart = "yes:";

        private string _errorCode;

        private List<string> _wirelessNetworkInterfaces = new List<string>();

        private string _wirelessInterfaceLinkInfo;

        /// <summary>
        /// Gets or sets the name of the managed wireless network dev interface - picked as topmost in the list.
        /// </summary>
        public string ConnectedWirelessNetworkInterface { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinuxWifiDataProvider"/> class.
        /// </summary>
        /// <param name="log">Stores the log to use in debugging errors.</param>
        /// <param name="policy">Polymorphic object to capture some data from.</param>
        public LinuxWifiDataProvider(ILog log, MonitorTestSessionPolicy policy): base(log, policy)
        {
            _log = log;
        }

        /// <summary>
        /// Gather the Wifi Data for the tool.
        /// </summary>
        /// <returns>WifiMetrics object with readings made from the child's native code side.</returns>
        public override Tuple<MivoRia.Agent.Monitor.Domain.DataTypes.WifiMetrics, string, List<string>> GatherWifiData()
        {
            try
            {
                string arguments = null;

                // The order is link, info, then station dump, following the dictionary's insertion
                // order. All three commands use ConnectedWirelessNetworkInterface, so
                // IsConnectedToWifi must have set it; otherwise the arguments contain no interface
                // name.
                foreach (var pair in LinuxWirelessCommandOptionAndAssociatedMetricsMap)
                {
                    ProcessLinuxWirelessCommand(commandOption: pair.Key, metricsThatCanBeRetrieved: pair.Value);
                }

                foreach (var pair in NetworkManagerCommandOptionAndAssociatedMetricMap)
                {
                    arguments = pair.Key + ConnectedWirelessNetworkInterface;

                    // execute commands
                    _wirelessInterfaceLinkInfo = RunExternalCommand(fileName: NetworkManagerCommand, arguments: arguments);

                    // parse response
                    if (_wirelessInterfaceLinkInfo != null)
                    {
                        // The key of each pair is the command option and the value is the metric
                        // name, so the output of each network-manager command feeds exactly one
                        // Store method.
                        StoreWifiMetric[pair.Value].Invoke(_measuredWifiMetric, _wirelessInterfaceLinkInfo);
                    }
                }

                // get the Security Type
                if (_measuredWifiMetric.MacAddress.HasValue)
                {
                    // The BSSID is appended last, giving for example "-t -f SECURITY device wifi
                    // list ifname wlan1 bssid 14:cc:20:e1:d2:f0".
                    string arguments1 = NetworkManagerSecurityKeyOption + ConnectedWirelessNetworkInterface + NetworkManagerSecurityKeyBssid;
                    _wirelessInterfaceLinkInfo = RunExternalCommand(fileName: NetworkManagerCommand, arguments: arguments1 + _measuredWifiMetric.MacAddress.ToString());
                    StoreWifiMetric[nameof(WifiMetrics.SecurityType)].Invoke(_measuredWifiMetric, _wirelessInterfaceLinkInfo);
                }

                // Final Requests

                // get the SignalQuality - this process differs from other commands because the connected
                // wireless network device interface is part of the response string instead of part of the command option
                _wirelessInterfaceLinkInfo = RunExternalCommand(fileName: NetworkManagerCommand, arguments: NetworkManagerWirelessSignalQualityOption);
                // This is called even when the command returned null; Trim then throws inside
                // StoreWifiSignalQuality and the exception is logged there, so gathering continues
                // to the null check.
                StoreWifiMetric[nameof(WifiMetrics.SignalQuality)].Invoke(_measuredWifiMetric, _wirelessInterfaceLinkInfo);

                // This must run last, after every Store method has had its chance to fill the
                // metrics; it records error codes only for critical properties that are still
                // null.
                CheckIfWifiMetricsAreNull();
            }
            catch (Exception ex)
            {
                // Any exception thrown in the steps above ends gathering early, but the partial
                // metrics and any error codes gathered so far are still returned below.
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - Wifi Metric gathering failure{2}{3}", GetType().Name, nameof(GatherWifiData), Environment.NewLine, ex));
            }

            // The returned tuple holds the metrics object, the error code field and the list of
            // missing-metric codes; the list is the same instance stored on the metrics object.
            return new Tuple<WifiMetrics, string, List<string>>(_measuredWifiMetric, _errorCode, _measuredWifiMetric.MetricNotFoundStatusErrorCodes);
        }

        /// <summary>
        /// Returns whether the network is connected or not
        /// </summary>
        /// <returns>True if the network is connected, False otherwise.</returns>
        public override bool IsConnectedToWifi()
        {
            string arguments = null;

            try
            {
                // The interface list is filled only by IsWifiNetworkInterfaceExists, so that must
                // run first; with an empty list this always returns false.
                foreach (string interfaceName in _wirelessNetworkInterfaces)
                {
                    // add target interface wlan1 "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_iw/dev wlan1 link"
                    arguments = LinuxWirelessDeviceOption + interfaceName + LinuxWirelessLinkOption;

                    // parse response - empty or "Not connected."
                    _wirelessInterfaceLinkInfo = RunExternalCommand(LinuxWirelessCommand, arguments);
                
                    // A "Connected to" line marks the interface as connected. Otherwise any reply
                    // other than exactly "Not connected." (for example empty output or trailing
                    // whitespace) also selects this interface and returns true, so the first
                    // interface listed that does not report exactly that text wins.
                    if (RegexWifiMacAddress.Match(_wirelessInterfaceLinkInfo).Success)
                    {
                        ConnectedWirelessNetworkInterface = interfaceName;
                        return true;
                    }
                    else if (!string.Equals(_wirelessInterfaceLinkInfo, WifiNotConnected))
                    {
                        // interface exists but not connected, still update the connected interface name
                        ConnectedWirelessNetworkInterface = interfaceName;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - Wi-Fi is not connected failure{2}{3}", GetType().Name, nameof(IsConnectedToWifi), Environment.NewLine, ex));
            }
            
            return false;
        }

        /// <summary>
        /// Returns whether the network interface exists.
        /// </summary>
        /// <returns>True if the interface is found, False otherwise.</returns>
        public override bool IsWifiNetworkInterfaceExists()
        {
            try
            {
                // "/opt/MivoRia/Agent/Plugins/Native/Wifi/CP_iw/dev"
                string linuxWirelessInterfaceInformationString = RunExternalCommand(LinuxWirelessCommand, LinuxWirelessDeviceOption);

                MatchCollection regexWifiNetworkInterfaceMatches = RegexWifiNetworkInterface.Matches(linuxWirelessInterfaceInformationString);
                if (regexWifiNetworkInterfaceMatches.Count > 0)
                {
                    foreach (Match regexWifiNetworkInterfaceMatch in regexWifiNetworkInterfaceMatches)
                    {
                        // Every "Interface <name>" line from the device listing is appended;
                        // calling this method again appends the same names again, because the list
                        // is never cleared.
                        _wirelessNetworkInterfaces.Add(regexWifiNetworkInterfaceMatch.Value);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - Wi-Fi Interface doesn't exist failure{2}{3}", GetType().Name, nameof(IsWifiNetworkInterfaceExists), Environment.NewLine, ex));
            }

            return false;
        }

        private void CheckIfWifiMetricsAreNull()
        {
            try
            {
                // Reflection walks every public property of the metrics object. Only the four
                // names in CriticalWifiMetricsToErrorCodesMap add codes; a property missing from
                // both lists is ignored just like the non-critical ones.
                foreach (PropertyInfo pi in _measuredWifiMetric.GetType().GetProperties())
                {
                    // A value-type property never returns null here, so only reference-typed or
                    // nullable properties can be reported as missing.
                    if (pi.GetValue(_measuredWifiMetric) == null)
                    {
                        if (CriticalWifiMetricsToErrorCodesMap.ContainsKey(pi.Name))
                        {
                            _measuredWifiMetric.MetricNotFoundStatusErrorCodes.Add(CriticalWifiMetricsToErrorCodesMap[pi.Name]);
                        }
                        else if (NonCriticalWifiMetrics.Contains(pi.Name))
                        {
                            // do not fail the task, but return with available results
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - Error when checking for validity of gathered wifi metrics{2}{3}", GetType().Name, nameof(CheckIfWifiMetricsAreNull), Environment.NewLine, ex));
            }
        }

        private void ProcessLinuxWirelessCommand(string commandOption, IReadOnlyCollection<string> metricsThatCanBeRetrieved)
        {
            string arguments = null;

            // The option already carries its leading space, giving for example "dev wlan1 link".
            arguments = LinuxWirelessDeviceOption + ConnectedWirelessNetworkInterface + commandOption;

            // execute commands
            _wirelessInterfaceLinkInfo = RunExternalCommand(fileName: LinuxWirelessCommand, arguments: arguments);

            // parse response
            if (_wirelessInterfaceLinkInfo != null)
            {
                foreach (string metric in metricsThatCanBeRetrieved)
                {
                    StoreWifiMetric[metric].Invoke(_measuredWifiMetric, _wirelessInterfaceLinkInfo);
                }
            }
        }

        /// <summary>
        /// Returns the first match of the regex in the argument; on no match, a null argument or a
        /// timeout it returns false with a null metric, so callers only see a value when the bool
        /// is true. Other regex exceptions propagate to the calling Store method.
        /// </summary>
        private static bool RegexMatch(Regex regex, string argument, out string metric)
        {
            try
            {
                Match match = regex.Match(argument);
                if (match.Success)
                {
                    metric = match.Value;
                    return true;
                }
            }
            catch (ArgumentNullException ex)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - argument is null!{2}{3}", MethodBase.GetCurrentMethod().DeclaringType, nameof(RegexMatch), Environment.NewLine, ex));
            }
            catch (RegexMatchTimeoutException to)
            {
                _log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}.{1} - Regex match for input '{2}' timed-out after interval '{3}'.{4}{5}", MethodBase.GetCurrentMethod().DeclaringType, nameof(RegexMatch), to.Input, to.MatchTimeout, Environment.NewLine, to));
            }

            metric = null;
            return false;
        }
    }
}
