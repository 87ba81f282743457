/*
 * Identifies a node by an integer id and a string address, in read-only and settable forms without
 * serialization attributes.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface INodeToNodeInfo
    {
        string Address { get; }

        int NodeId { get; }
    }

    public interface INodeToNodeInfoMutable
    {
        string Address { get; set; }

        int NodeId { get; set; }
    }
}
