/*
 * Turns a MessagePack map keyed by integers into an INodeToNodeInfo for AutoMapper. It fills the
 * destination it is given, or one made by the injected factory. Key 1 becomes Address and key 2
 * becomes NodeId, each converted by the context mapper. A missing key leaves that property as it
 * was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

/// <summary>
/// Converts serialized node-to-node info from MessagePack into domain entity.
/// </summary>
public class NodeToNodeInfoConverter : ITypeConverter<object, INodeToNodeInfo>
{
    #region Properties

    protected IDtoEntityFactory Factory { get; }

    #endregion Properties

    #region Constructors

    public NodeToNodeInfoConverter(IDtoEntityFactory factory)
    {
        Factory = factory;
    }

    #endregion Constructors

    #region ITypeConverter<object,INodeToNodeInfo> Members

    public INodeToNodeInfo Convert(object src, INodeToNodeInfo dst, ResolutionContext context)
    {
        // A src that is not an IDictionary<int, object> throws InvalidCastException here.
        var serialized = (IDictionary<int, object>)src;

        // Create new if we weren't supplied one
        dst ??= Factory.Create<INodeToNodeInfo>();

        var typedDst = (INodeToNodeInfoMutable)dst;

        if (serialized.TryGetValue(1, out var address))
        {
            typedDst.Address = context.Mapper.Map<string>(address);
        }

        // For example, {2: 7} sets NodeId to 7 and keeps any existing Address.
        if (serialized.TryGetValue(2, out var nodeId))
        {
            typedDst.NodeId = context.Mapper.Map<int>(nodeId);
        }

        return dst;
    }

    #endregion ITypeConverter<object,INodeToNodeInfo> Members
}
