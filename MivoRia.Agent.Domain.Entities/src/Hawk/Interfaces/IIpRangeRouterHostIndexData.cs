/*
 * Maps a span of long values, Start to End, onto an int router host identifier. Only End carries a
 * serialization key ('e'), in both the read-only and the settable form.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    using MivoRia.Agent.Foundation.Container.Attributes;

    public interface IIpRangeRouterHostIndexDataContract
    {
        [FromSerialization(Name = "e")]
        long End { get; }

        int RouterHostId { get; }

        long Start { get; }
    }

    public interface IIpRangeRouterHostIndexDataContractMutable
    {
        [FromMutableSerialization(Name = "e")]
        long End { get; set; }

        int RouterHostId { get; set; }

        long Start { get; set; }
    }
}
