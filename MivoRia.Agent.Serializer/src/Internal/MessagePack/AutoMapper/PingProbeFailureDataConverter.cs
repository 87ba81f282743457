/*
 * Rebuilds an IPingProbeFailureData, the element type of a probe container's ListProbeFailures,
 * from a MessagePack map with integer keys. Key 1 gives Index, key 2 gives Status as an
 * AvailablePingErrorCode and key 0 gives Version, each through the context mapper. Missing keys
 * leave those properties as they were on the supplied or factory-made entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

/// <summary>
/// Converts serialized ping probe failure data from MessagePack into domain entity.
/// </summary>
public class PingProbeFailureDataConverter : ITypeConverter<object, IPingProbeFailureData>
{
    #region Properties

    protected IDtoEntityFactory Factory { get; }

    #endregion Properties

    #region Constructors

    public PingProbeFailureDataConverter(IDtoEntityFactory factory)
    {
        Factory = factory;
    }

    #endregion Constructors

    #region ITypeConverter<object,IPingProbeFailureData> Members

    public IPingProbeFailureData Convert(object src, IPingProbeFailureData dst, ResolutionContext context)
    {
        var serialized = (IDictionary<int, object>)src;

        // Create new if we weren't supplied one
        dst ??= Factory.Create<IPingProbeFailureData>();

        var typedDst = (IPingProbeFailureDataMutable)dst;

        if (serialized.TryGetValue(1, out var index))
        {
            typedDst.Index = context.Mapper.Map<short>(index);
        }

        // For {1: 3, 2: v}, Index becomes 3 and Status is whatever the mapper makes of v as the
        // enum, while Version keeps its prior value.
        if (serialized.TryGetValue(2, out var status))
        {
            typedDst.Status = context.Mapper.Map<Domain.Entities.Hawk.Enumerations.AvailablePingErrorCode>(status);
        }

        if (serialized.TryGetValue(0, out var version))
        {
            typedDst.Version = context.Mapper.Map<byte>(version);
        }

        return dst;
    }

    #endregion ITypeConverter<object,IPingProbeFailureData> Members
}
