namespace MivoRia.Agent.Foundation.Network.Interfaces;

/// <summary>
/// Provides abstraction to the underlying network utility.
/// </summary>
public interface INetworkUtility
{
     /// <summary>
     /// Gets MAC address of the default network adapter.
     /// </summary>
     string DefaultNetworkAdapterMac { get; }
}
