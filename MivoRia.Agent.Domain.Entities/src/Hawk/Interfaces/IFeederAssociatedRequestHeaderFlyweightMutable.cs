/*
 * Settable twin of the get-only request header entry, carrying the same header name, value, type,
 * child host pattern and version.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederAssociatedRequestHeaderFlyweightMutable
    {
        string ChildHostPattern { get; set; }
        string HeaderName { get; set; }
        AvailableRequestHeaderType RequestHeaderTypeId { get; set; }
        string RequestValue { get; set; }
        byte Version { get; set; }
    }
}
