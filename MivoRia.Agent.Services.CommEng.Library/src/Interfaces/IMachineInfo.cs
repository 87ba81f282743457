/*
 * Supplies header value strings for the machine's MAC address and machine name.
 */
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces
{
    internal interface IMachineInfo
    {
        string GetMachineMacAddressHeaderValue();

        string GetMachineNameHeaderValue();
    }
}
