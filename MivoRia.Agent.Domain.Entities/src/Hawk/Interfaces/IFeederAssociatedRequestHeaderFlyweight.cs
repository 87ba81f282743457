/*
 * Exposes a get-only request header entry: a header name, its value, a header type and a child
 * host pattern string.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederAssociatedRequestHeaderFlyweight
    {
        string ChildHostPattern { get; }
        string HeaderName { get; }
        AvailableRequestHeaderType RequestHeaderTypeId { get; }
        string RequestValue { get; }
        byte Version { get; }
    }
}
