namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    /// <summary>
    /// Marks the module that serves /network.
    /// </summary>
    public interface INetworkNancyModule
    {
    }
}
