/*
 * Maps an IP range held as longs, Start to End, to a router host id; nothing here requires Start
 * to be at most End.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IIpRangeRouterHostIndexDataContract
    {
        long End { get; }
        int RouterHostId { get; }
        long Start { get; }
    }

    public interface IIpRangeRouterHostIndexDataContractMutable
    {
        long End { get; set; }
        int RouterHostId { get; set; }
        long Start { get; set; }
    }
}
