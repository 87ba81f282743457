/*
 * Exposes a get-only proxy configuration: a proxy type, proxy and bypass URL strings, a name and
 * description, creation and change dates, a division, and the list of authentication records it
 * carries.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederProxyConfig
    {
        DateTime ChangeDate { get; }
        DateTime CreateDate { get; }
        string Description { get; }
        int DivisionId { get; }
        int Id { get; }
        bool IsActive { get; }
        IReadOnlyList<IFeederAuthentication> ListAuthentications { get; }
        string Name { get; }
        string ProxyBypassUrl { get; }
        AvailableProxyConfigType ProxyType { get; }
        string ProxyUrl { get; }
        byte Version { get; }
    }
}
