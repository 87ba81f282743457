/*
 * Describes one HTTP request header configured for a test (its name, value, header type and a
 * child host pattern), in a read-only form mapped onto IFeederAssociatedRequestHeaderFlyweight and
 * a mutable form with setters.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
    [SourceEntityMapping(typeof(IFeederAssociatedRequestHeaderFlyweight))]
    public interface IRequestHeader
    {
        [SourceEntityMapping(typeof(IFeederAssociatedRequestHeaderFlyweight), PropertyName = "ChildHostPattern")]
        string ChildHostPattern { get; }

        [SourceEntityMapping(typeof(IFeederAssociatedRequestHeaderFlyweight), PropertyName = "HeaderName")]
        string HeaderName { get; }

        [SourceEntityMapping(typeof(IFeederAssociatedRequestHeaderFlyweight), PropertyName = "RequestHeaderTypeId")]
        AvailableRequestHeaderType RequestHeaderTypeId { get; }

        [SourceEntityMapping(typeof(IFeederAssociatedRequestHeaderFlyweight), PropertyName = "RequestValue")]
        string RequestValue { get; }
    }

    public interface IRequestHeaderMutable
    {
        string ChildHostPattern { get; set; }
        string HeaderName { get; set; }

        /// <summary>
        /// Only this member of the mutable interface carries a mapping attribute; the mutable
        /// interfaces around it otherwise leave setters unmapped.
        /// </summary>
        [SourceEntityMapping(typeof(IFeederAssociatedRequestHeaderFlyweight), PropertyName = "RequestHeaderTypeId")]
        AvailableRequestHeaderType RequestHeaderTypeId { get; set; }

        string RequestValue { get; set; }
    }
}
