namespace MivoRia.Agent.Foundation.Network.Internal;

using MivoRia.Agent.Foundation.Network.Interfaces;

/// <summary>
/// NetworkUtility class wrapper.
/// </summary>
internal class NetworkUtilityWrapper : INetworkUtility
{
    /// <inheritdoc />
    public string DefaultNetworkAdapterMac => NetworkUtility.GetMacFromNic() ?? string.Empty;
}
