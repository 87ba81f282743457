/*
 * Declares a read-only and a mutable view of the same two values, an address and a node id. Each
 * interface and each property carries a SourceEntityMapping attribute that points at
 * INodeToNodeInfo and its property of the same name.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces
{
    [SourceEntityMapping(typeof(INodeToNodeInfo))]
    public interface IMultiTest
    {
        [SourceEntityMapping(typeof(INodeToNodeInfo), PropertyName = nameof(INodeToNodeInfo.Address))]
        string Address { get; }

        [SourceEntityMapping(typeof(INodeToNodeInfo), PropertyName = nameof(INodeToNodeInfo.NodeId))]
        NodeId NodeId { get; }
    }

    /// <summary>
    /// Same mappings as IMultiTest, but with setters, so code that fills the values can use this
    /// view.
    /// </summary>
    [SourceEntityMapping(typeof(INodeToNodeInfo))]
    public interface IMultiTestMutable
    {
        [SourceEntityMapping(typeof(INodeToNodeInfo), PropertyName = nameof(INodeToNodeInfo.Address))]
        string Address { get; set; }

        [SourceEntityMapping(typeof(INodeToNodeInfo), PropertyName = nameof(INodeToNodeInfo.NodeId))]
        NodeId NodeId { get; set; }
    }
}
