using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Timers;
using Mivoria.Hawk.Agent.Common;
using Mivoria.Hawk.Agent.Common.Interfaces;
using Mivoria.Hawk.Agent.Common.Models;
using MivoRia.Hawk.Agent.Service.Api.Actors;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MivoRia.Hawk.Agent.Service.Api.Servers
{
    /// <summary>
    /// Reads the machine's network settings (interfaces, DNS, proxy, Wi-Fi) and runs the change
    /// transactions: begin stores the requested settings, commit writes proxy and DNS to the network
    /// settings file and hands Wi-Fi to the admin daemon, abort (or the timer) drops them.
    /// </summary>
    public class NetworkMediator : INetworkMediator
    {
        /// <summary>
        /// 5 * 60 * 1000 = 300000 ms, so an open transaction is aborted after five minutes unless
        /// it is committed or aborted first.
        /// </summary>
        private const double TransactionTimeoutMs = 5 * 60 * 1000;

        private NetworkTransactionSharedState _SharedState { get; set; }
        private IHawkSyntheticNodeServiceConfig _Config { get; set; }
        private IErrorAccumulator _ErrorAccumulator { get; set; }
        private ILoggerWrapper _Logger { get; set; }

        public NetworkMediator(NetworkTransactionSharedState sharedState, IHawkSyntheticNodeServiceConfig config,
            IErrorAccumulator errorAccumulator, ILoggerWrapper loggerWrapper)
        {
            _SharedState = sharedState;
            _Config = config;
            _ErrorAccumulator = errorAccumulator;
            _Logger = loggerWrapper;
        }

        public string CommonHttpProxyServerHost => _Config.CommonHttpProxyServerHost;
        public string CommonHttpProxyServerHostPort => _Config.CommonHttpProxyServerHostPort;

        public string GetNetworkSettings()
        {
            // Only interfaces that are up are listed. Down ones are left out of the addresses, the
            // adapters and the dns section.
            var adapters = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up).ToList();
            // DNS server addresses get a whole-host prefix length: 128 for IPv6 and 32 for
            // anything else.
            var network = new Network
            {
                ip_addresses = adapters.SelectMany(Addresses).ToList(),
                network_adapters = adapters.Select(n => new NetworkAdapter
                {
                    addresses = Addresses(n).ToList(),
                    dns_addresses = n.GetIPProperties().DnsAddresses.Select(a => new IpAddress { address = a.ToString(), prefix_length = a.AddressFamily == AddressFamily.InterNetworkV6 ? 128 : 32 }).ToList(),
                    mac_address = n.GetPhysicalAddress().ToString(),
                }).ToList(),
                proxies = new[] { new KeyValuePair<string, IProxyConfig>("common", CurrentProxy()) },
                dns = CurrentDns(adapters),
                wifi_properties = WifiProperties(),
            };
            return JsonConvert.SerializeObject(network);
        }

        public string BeginNetworkSettingsChangeTransaction(IDictionary<string, object> requestBody)
        {
            // Only one transaction runs at a time. A second begin gets 409 and leaves the open one
            // untouched.
            if (!_SharedState.BeginTransaction())
            {
                AddError(409, "error: a network change transaction is already in progress.");
                return null;
            }
            try
            {
                // A null body counts as empty, so every section falls back as below.
                var body = JObject.FromObject(requestBody ?? new Dictionary<string, object>());
                // The current settings are read first so that an omitted proxy or dns section
                // keeps them. Wifi and ip_address stay null when omitted. CurrentDns(null) reads
                // every interface, not only those that are up.
                _SharedState.LastNetworkConfig = new NetworkConfig { Proxy = CurrentProxy(), Dns = CurrentDns(null) };
                _SharedState.NextNetworkConfig = new NetworkConfig
                {
                    Proxy = body["proxy"]?.ToObject<ProxyConfig>() ?? _SharedState.LastNetworkConfig.Proxy,
                    Dns = body["dns"]?.ToObject<DnsConfiguration>() ?? _SharedState.LastNetworkConfig.Dns,
                    Wifi = body["wifi"]?.ToObject<WifiConfiguration>(),
                    IpAddress = body["ip_address"]?.ToObject<IpAddress>(),
                };
            }
            catch (Exception e)
            {
                // A body that does not convert gives 400 after the state is cleared. No timer has
                // been started on this path.
                _SharedState.Clear();
                AddError(400, "error: the network settings are not valid: " + e.Message);
                return null;
            }
            // The id is captured so the timer aborts only this transaction. Once another
            // transaction has begun, IsCurrent fails and the late timer does nothing.
            string changeId = _SharedState.ChangeId;
            // With AutoReset false the timeout fires once. Elapsed runs on a thread-pool thread,
            // outside any request.
            _SharedState.TransactionTimer = new Timer(TransactionTimeoutMs) { AutoReset = false };
            _SharedState.TransactionTimer.Elapsed += (s, e) => AbortNetworkSettingsChangeTransaction(changeId);
            _SharedState.TransactionTimer.Start();
            return changeId;
        }

        public bool AbortNetworkSettingsChangeTransaction(string changeId)
        {
            // A null, unknown or earlier id returns false and changes nothing. Ids are compared
            // ignoring case.
            if (!IsCurrent(changeId)) return false;
            _SharedState.EndTransaction();
            return true;
        }

        public string GetNetworkChangeTransactionSettings(string changeId)
        {
            if (!IsCurrent(changeId)) return null;
            NetworkConfig next = _SharedState.NextNetworkConfig;
            return JsonConvert.SerializeObject(new NetworkTransactionStatus { ip_address = next.IpAddress, proxy = next.Proxy, dns = next.Dns, wifi = next.Wifi });
        }

        public bool CommitNetworkSettingsChangeTransaction(string changeId)
        {
            if (!IsCurrent(changeId)) return false;
            NetworkConfig next = _SharedState.NextNetworkConfig;
            try
            {
                // A null proxy or dns is written as a JSON null section.
                var settings = new JObject
                {
                    [NetworkSettingsConstants.ProxySection] = next.Proxy == null ? null : JObject.FromObject(next.Proxy),
                    [NetworkSettingsConstants.DnsSection] = next.Dns == null ? null : JObject.FromObject(next.Dns),
                };
                // The folder is created if missing, and the file is then replaced whole.
                Directory.CreateDirectory(Path.GetDirectoryName(NetworkSettingsConstants.SettingsFilePath));
                File.WriteAllText(NetworkSettingsConstants.SettingsFilePath, settings.ToString());
                // Wi-Fi is sent only when the body had one, and only after the file is written. A
                // failed Wi-Fi change returns false with the new proxy and DNS already on disk.
                if (next.Wifi != null && !Fixme.ConfigWifi(_Logger, JsonConvert.SerializeObject(new { CONFIG_WIFI = new object[] { next.Wifi.ssid, next.Wifi.secType.ToString(), next.Wifi.secretKey } })))
                {
                    AddError(500, "error: the Wi-Fi settings were not applied.");
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                AddError(500, "error: the network settings were not written: " + e.Message);
                return false;
            }
            finally
            {
                // The transaction ends on success, failure or exception alike, so a failed commit
                // cannot be retried with the same id.
                _SharedState.EndTransaction();
            }
        }

        private bool IsCurrent(string changeId) => changeId != null && string.Equals(_SharedState.ChangeId, changeId, StringComparison.OrdinalIgnoreCase);

        private static IEnumerable<IIpAddress> Addresses(NetworkInterface adapter) =>
            adapter.GetIPProperties().UnicastAddresses.Select(a => new IpAddress { address = a.Address.ToString(), prefix_length = a.PrefixLength });

        /// <summary>
        /// Only the exact string "true" counts, case included, and only while the settings file
        /// exists. Otherwise the live settings are read.
        /// </summary>
        private bool UseNetworkSettingsFile => _Config.CommonProxyUseNetworkSettingsFile == "true" && File.Exists(NetworkSettingsConstants.SettingsFilePath);

        /// <summary>The node's proxy: from the network settings file when the node uses it, else its Common HTTP proxy setting.</summary>
        private IProxyConfig CurrentProxy()
        {
            if (UseNetworkSettingsFile) return ProxyConfig.FromNetworkSettingsFile();
            // A null or empty host means no proxy: use_proxy and use_fixed are false, and host and
            // port are passed on as they are.
            bool hasProxy = !string.IsNullOrEmpty(_Config.CommonHttpProxyServerHost);
            return new ProxyConfig { use_proxy = hasProxy, use_fixed = hasProxy, ip_address = _Config.CommonHttpProxyServerHost, port = _Config.CommonHttpProxyServerHostPort };
        }

        private IDnsConfiguration CurrentDns(IList<NetworkInterface> adapters)
        {
            if (UseNetworkSettingsFile) return DnsConfiguration.FromNetworkSettingsFile();
            var servers = (adapters ?? NetworkInterface.GetAllNetworkInterfaces()).SelectMany(n => n.GetIPProperties().DnsAddresses).Select(a => a.ToString()).Distinct();
            return new DnsConfiguration { use_dns_client = true, use_dhcp_dns_addresses = true, ip_addresses = string.Join(",", servers) };
        }

        private IWifiProperties WifiProperties()
        {
            try
            {
                return Fixme.GetWifiProperties();
            }
            catch (Exception e)
            {
                // An unreadable Wi-Fi state is logged and reported as null instead of failing the
                // whole read.
                _Logger.Warning(() => "Wi-Fi state not readable: " + e.Message);
                return null;
            }
        }

        private void AddError(int code, string message)
        {
            var entry = new ErrorEntry { code = code, message = message };
            _Logger.Error(entry);
            // The error is both logged and kept in this request's accumulator.
            _ErrorAccumulator.Errors.Add(entry);
        }
    }
}
