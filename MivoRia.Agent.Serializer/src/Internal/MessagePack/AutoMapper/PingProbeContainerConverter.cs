/*
 * Rebuilds an IPingProbeContainer from a MessagePack map with integer keys, reusing a passed
 * destination or creating one through the factory. Key 2 becomes ListProbeFailures, key 1 becomes
 * ListProbeGroups and key 0 becomes Version. The two lists go back to the mapper as lists of
 * IPingProbeFailureData and IPingProbeGroupData, the types the failure and group converters here
 * produce. Absent keys leave the existing values alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

/// <summary>
/// Converts serialized ping probe container from MessagePack into domain entity.
/// </summary>
public class PingProbeContainerConverter : ITypeConverter<object, IPingProbeContainer>
{
    #region Properties

    protected IDtoEntityFactory Factory { get; }

    #endregion Properties

    #region Constructors

    public PingProbeContainerConverter(IDtoEntityFactory factory)
    {
        Factory = factory;
    }

    #endregion Constructors

    #region ITypeConverter<object,IPingProbeContainer> Members

    public IPingProbeContainer Convert(object src, IPingProbeContainer dst, ResolutionContext context)
    {
        // A src of another type throws InvalidCastException; a null src fails at the first lookup.
        var serialized = (IDictionary<int, object>)src;

        // Create new if we weren't supplied one
        dst ??= Factory.Create<IPingProbeContainer>();

        var typedDst = (IPingProbeContainerMutable)dst;

        if (serialized.TryGetValue(2, out var listProbeFailures))
        {
            typedDst.ListProbeFailures =
                context.Mapper.Map<List<IPingProbeFailureData>>(listProbeFailures);
        }

        if (serialized.TryGetValue(1, out var listProbeGroups))
        {
            typedDst.ListProbeGroups = context.Mapper.Map<List<IPingProbeGroupData>>(listProbeGroups);
        }

        if (serialized.TryGetValue(0, out var version))
        {
            typedDst.Version = context.Mapper.Map<byte>(version);
        }

        return dst;
    }

    #endregion ITypeConverter<object,IPingProbeContainer> Members
}
