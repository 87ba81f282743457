/*
 * Gives the names of the machine-name and MAC-address headers and builds each header as a
 * key-value pair. The MAC header is built from a machine token and an override value, and the name
 * header from a host-name override.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Internal;

internal interface IHttpHeaderUtility
{
    string HeaderNameMachineName { get; }

    string HeaderNameMachineMacAddress { get; }

    KeyValuePair<string, string> CreateMachineMacAddressHeader(string machineToken, string machineMacAddressOverride);

    KeyValuePair<string, string> CreateMachineNameHeader(string machineHostNameOverride);
}
