/*
 * A license request carrying the license text, a MAC address and a machine name, all as strings,
 * in read-only and settable forms.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface ISyntheticAgentLicenseRequestData
    {
        string License { get; }
        string MACAddress { get; }
        string MachineName { get; }
    }

    public interface ISyntheticAgentLicenseRequestDataMutable
    {
        string License { get; set; }
        string MACAddress { get; set; }
        string MachineName { get; set; }
    }
}
