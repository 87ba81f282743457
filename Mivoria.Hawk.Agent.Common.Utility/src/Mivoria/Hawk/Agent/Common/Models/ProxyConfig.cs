using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Mivoria.Hawk.Agent.Common.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mivoria.Hawk.Agent.Common.Models
{
    public class ProxyConfig : IProxyConfig
    {
        public bool use_proxy { get; set; }
        public bool use_fixed { get; set; }
        public string ip_address { get; set; }
        public string port { get; set; }
        public bool bypass_local { get; set; }
        public string bypass_list { get; set; }
        public bool use_pac { get; set; }
        public string pac_url { get; set; }
        public bool use_wpad { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string username { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string password { get; set; }

        /// <summary>The Harmony CommEng service's system and managed policy files (key=value lines, see 091's Linux conf sources).</summary>
        public static string HarmonyCommEngSettingsFilePath { get; set; } = "/etc/mivoria.d/CommEng.conf";
        public static string HarmonyCommEngManagedSettingsFilePath { get; set; } = "/var/MivoRia/Agent/Services/CommEng/CommEng.conf";

        private const string HarmonyKeyPrefix = "ProxyConfig_";

        /// <summary>
        /// The fixed proxy as "host:port", or "host" when no port is set.
        /// </summary>
        public string GenerateFixedProxyConfig()
        {
            return string.IsNullOrWhiteSpace(port) ? ip_address : ip_address + ":" + port;
        }

        /// <summary>
        /// Reads the "proxy" section of the given JSON; a file holding only proxy fields is also accepted.
        /// </summary>
        public static ProxyConfig FromJson(string json)
        {
            JObject settings = JObject.Parse(json);
            return (settings[NetworkSettingsConstants.ProxySection] ?? settings).ToObject<ProxyConfig>();
        }

        /// <summary>
        /// Reads the ProxyConfig_* policies of the Harmony CommEng files; the managed file (may be
        /// null) wins over the settings file. The fixed proxy table gives the http (or first) entry.
        /// </summary>
        public static ProxyConfig FromHarmonyConfiguration(TextReader settingsReader, TextReader managedSettingsReader)
        {
            var policies = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (TextReader reader in new[] { settingsReader, managedSettingsReader }.Where(r => r != null))
            {
                using (reader)
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        int separator = line.IndexOf('=');
                        if (line.StartsWith("#") || separator < 1 || !line.StartsWith(HarmonyKeyPrefix, StringComparison.OrdinalIgnoreCase)) continue;
                        policies[line.Substring(HarmonyKeyPrefix.Length, separator - HarmonyKeyPrefix.Length).Trim()] = line.Substring(separator + 1).Trim().Trim('"');
                    }
                }
            }
            bool Flag(string key) => policies.TryGetValue(key, out var value) && bool.TryParse(value, out var flag) && flag;
            string Text(string key) => policies.TryGetValue(key, out var value) && value.Length > 0 ? value : null;

            var config = new ProxyConfig
            {
                use_proxy = Flag("UseProxy"), use_fixed = Flag("UseFixed"), bypass_local = Flag("BypassLocal"), bypass_list = Text("BypassList"),
                use_pac = Flag("UsePac"), pac_url = Text("PacUrl"), use_wpad = Flag("UseWpad"), username = Text("Username"), password = Text("Password"),
            };
            string[] entries = (Text("FixedProxyTable") ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            string fixedProxy = entries.FirstOrDefault(e => e.Trim().StartsWith("http=", StringComparison.OrdinalIgnoreCase)) ?? entries.FirstOrDefault();
            if (fixedProxy != null)
            {
                fixedProxy = fixedProxy.Substring(fixedProxy.IndexOf('=') + 1).Trim();
                int colon = fixedProxy.LastIndexOf(':');
                config.ip_address = colon > 0 ? fixedProxy.Substring(0, colon) : fixedProxy;
                config.port = colon > 0 ? fixedProxy.Substring(colon + 1) : null;
            }
            return config;
        }

        /// <summary>Credentials are stored base64 encoded; a value that does not decode stays as it is.</summary>
        public void Unprotect()
        {
            username = Unprotect(username);
            password = Unprotect(password);
        }

        private static string Unprotect(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            try
            {
                return new UTF8Encoding(false, true).GetString(Convert.FromBase64String(value));
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException)
            {
                return value;
            }
        }

        /// <summary>The bypass list in WinHttp form: entries separated by ';', plus "&lt;local&gt;" when local hosts bypass.</summary>
        public string GenerateFixedProxyBypassList()
        {
            var entries = (bypass_list ?? string.Empty).Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (bypass_local && !entries.Contains("<local>")) entries.Add("<local>");
            return entries.Count == 0 ? null : string.Join(";", entries);
        }

        public static ProxyConfig FromNetworkSettingsFile()
        {
            return FromJson(File.ReadAllText(NetworkSettingsConstants.SettingsFilePath));
        }

        /// <summary>The settings as JSON, the password masked.</summary>
        public override string ToString()
        {
            JObject json = JObject.FromObject(this);
            if (!string.IsNullOrEmpty(password)) json[nameof(password)] = "**********";
            return json.ToString(Formatting.None);
        }
    }
}
