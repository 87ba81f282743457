/*
 * Adds the registry sub key and value name that hold the machine ID.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Interfaces.Policies;
public interface IActivationTokenHolderPolicy2 : IActivationTokenHolderPolicy
{
    string MachineIdRegistrySubKey { get; }


    string MachineIdRegistryValueName { get; }
}
