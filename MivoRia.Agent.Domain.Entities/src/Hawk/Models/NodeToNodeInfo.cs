/*
 * Pairs a node id with an address string, readable through INodeToNodeInfo and writable through
 * INodeToNodeInfoMutable. Both forward to the same public properties, which can also be set
 * directly on the class.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    using Interfaces;

    /// <inheritdoc cref="INodeToNodeInfo" />
    internal class NodeToNodeInfo : INodeToNodeInfo, INodeToNodeInfoMutable
    {
        /// <inheritdoc />
        public string Address { get; set; }

        /// <inheritdoc />
        public int NodeId { get; set; }

        string INodeToNodeInfo.Address
        {
            get { return Address; }
        }

        string INodeToNodeInfoMutable.Address
        {
            get { return Address; }
            set { Address = value; }
        }

        int INodeToNodeInfo.NodeId
        {
            get { return NodeId; }
        }

        int INodeToNodeInfoMutable.NodeId
        {
            get { return NodeId; }
            set { NodeId = value; }
        }
    }
}
