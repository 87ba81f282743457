/*
 * A request header entry made of a header name, value, type code and child host pattern, in
 * read-only and settable forms.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederAssociatedRequestHeaderFlyweight
    {
        /// <summary>
        /// A plain string; the contract does not say how it is matched against hosts.
        /// </summary>
        string ChildHostPattern { get; }
        string HeaderName { get; }
        AvailableRequestHeaderType RequestHeaderTypeId { get; }
        string RequestValue { get; }
    }

    public interface IFeederAssociatedRequestHeaderFlyweightMutable
    {
        string ChildHostPattern { get; set; }
        string HeaderName { get; set; }
        AvailableRequestHeaderType RequestHeaderTypeId { get; set; }
        string RequestValue { get; set; }
    }
}
