using MivoRia.Agent.Domain.Entities.Hawk;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
/// One node-to-node target, made of an address and a node id. ITestManagement.MultiTestInfo holds a
/// list of these.
/// </summary>
[SourceEntityMapping(typeof(INodeToNodeInfo))]
public interface IMultiTestType
{
    #region Instance Properties

    /// <remarks>
    ///   Source: <see cref="INodeToNodeInfo.Address" />
    /// </remarks>
    [SourceEntityMapping(typeof(INodeToNodeInfo), PropertyName = nameof(INodeToNodeInfo.Address))]
    // ReSharper disable once UnusedMember.Global
    string Address { get; }

    /// <remarks>
    ///   Source: <see cref="INodeToNodeInfo.NodeId" />
    /// </remarks>
    [SourceEntityMapping(typeof(INodeToNodeInfo), PropertyName = nameof(INodeToNodeInfo.NodeId))]
    // ReSharper disable once UnusedMember.Global
    NodeId NodeId { get; }

    #endregion
}

/// <inheritdoc cref="IMultiTestType" />
[SourceEntityMapping(typeof(INodeToNodeInfo))]
public interface IMultiTestTypeMutable
{
    #region Instance Properties

    /// <remarks>
    ///   Source: <see cref="INodeToNodeInfo.Address" />
    /// </remarks>
    [SourceEntityMapping(typeof(INodeToNodeInfo), PropertyName = nameof(INodeToNodeInfo.Address))]
    string Address { get; set; }

    /// <remarks>
    ///   Source: <see cref="INodeToNodeInfo.NodeId" />
    /// </remarks>
    [SourceEntityMapping(typeof(INodeToNodeInfo), PropertyName = nameof(INodeToNodeInfo.NodeId))]
    NodeId NodeId { get; set; }

    #endregion
}
