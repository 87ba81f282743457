/*
 * Settable twin of the proxy configuration; its authentications are an IList of the get-only
 * authentication interface, so entries can be swapped in or out but not edited through it.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederProxyConfigMutable
    {
        DateTime ChangeDate { get; set; }
        DateTime CreateDate { get; set; }
        string Description { get; set; }
        int DivisionId { get; set; }
        int Id { get; set; }
        bool IsActive { get; set; }
        IList<IFeederAuthentication> ListAuthentications { get; set; }
        string Name { get; set; }
        string ProxyBypassUrl { get; set; }
        AvailableProxyConfigType ProxyType { get; set; }
        string ProxyUrl { get; set; }
        byte Version { get; set; }
    }
}
