/*
 * Models a DNS client configuration with value equality over its five settings, plus a factory
 * that loads it from the network settings file. The public Equals accepts only objects of exactly
 * the same runtime type and then defers to the private overload. That overload compares the four
 * flags exactly and the IP address text ignoring case. FromNetworkSettingsFile reads the whole
 * settings file and passes its text to FromJson.
 */
using System;
using System.IO;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using Mivoria.Hawk.Agent.Common;
using Newtonsoft.Json;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public partial class DnsConfiguration : IDnsConfiguration
    {
        public bool use_dns_client { get; set; }
        public bool has_local_dns_server { get; set; }
        public bool use_local_dns_server { get; set; }
        public bool use_dhcp_dns_addresses { get; set; }
        public string ip_addresses { get; set; }

        private bool Equals(IDnsConfiguration other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }

            // Example: ip_addresses FE80::1 and fe80::1 compare equal, but any single flag
            // difference makes the result false.
            return use_dns_client == other.use_dns_client &&
                   has_local_dns_server == other.has_local_dns_server &&
                   use_local_dns_server == other.use_local_dns_server &&
                   use_dhcp_dns_addresses == other.use_dhcp_dns_addresses &&
                   string.Equals(ip_addresses, other.ip_addresses, StringComparison.InvariantCultureIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Because of this exact type check, an instance of a derived type never equals a base
            // instance, even with identical values.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals(obj as IDnsConfiguration);
        }

        /// <summary>
        /// File read errors propagate to the caller.
        /// </summary>
        public static DnsConfiguration FromNetworkSettingsFile()
        {
            return FromJson(File.ReadAllText(NetworkSettingsConstants.SettingsFilePath));
        }
    }
}
