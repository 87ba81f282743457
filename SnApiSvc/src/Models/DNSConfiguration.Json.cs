using Mivoria.Hawk.Agent.Common;
using Newtonsoft.Json.Linq;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public partial class DnsConfiguration
    {
        /// <summary>
        /// Reads the "dns" section of the network settings JSON; a file holding only DNS fields is
        /// also accepted.
        /// </summary>
        public static DnsConfiguration FromJson(string json)
        {
            JObject settings = JObject.Parse(json);
            return (settings[NetworkSettingsConstants.DnsSection] ?? settings).ToObject<DnsConfiguration>();
        }
    }
}
