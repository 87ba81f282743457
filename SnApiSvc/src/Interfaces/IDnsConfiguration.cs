/*
 * DNS settings: flags for DNS client and local DNS server use, DHCP-supplied addresses, and
 * addresses held in one string.
 */
namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    public interface IDnsConfiguration
    {
        bool use_dns_client { get; set; }
        bool has_local_dns_server { get; set; }
        bool use_local_dns_server { get; set; }
        bool use_dhcp_dns_addresses { get; set; }
        string ip_addresses { get; set; }
    }
}
