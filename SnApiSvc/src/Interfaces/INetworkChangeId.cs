using System;

namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    /// <summary>
    /// Id of one network-settings change transaction.
    /// </summary>
    public interface INetworkChangeId : IBaseId<Guid>
    {
    }
}
