/*
 * An IP address string with its prefix length, such as 24 for mask 255.255.255.0.
 */
namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    public interface IIpAddress
    {
        string address { get; set; }
        int prefix_length { get; set; }
    }
}
