using System.IO;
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

        public static ProxyConfig FromNetworkSettingsFile()
        {
            return FromJson(File.ReadAllText(NetworkSettingsConstants.SettingsFilePath));
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
