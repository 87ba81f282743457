/*
 * Policy naming the HTTP header key and the registry subkey, key name and data value name used for
 * the activation token.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

public interface IActivationTokenHolderPolicy
{
    string HttpHeaderKeyName { get; }

    string RegistryDataValueName { get; }

    string RegistryKeyValueName { get; }

    string RegistrySubKey { get; }
}
