/*
 * Supplies the header values for the machine's MAC address and the machine name.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

internal interface IMachineInfo
{
    string GetMachineMacAddressHeaderValue();

    string GetMachineNameHeaderValue();
}
