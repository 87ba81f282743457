/*
 * Adds the registry subkey and value name for the machine id to the activation token holder
 * policy.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Interfaces.Policies;

public interface IActivationTokenHolderPolicy2 : IActivationTokenHolderPolicy
{
    string MachineIdRegistrySubKey { get; }

    string MachineIdRegistryValueName { get; }
}
