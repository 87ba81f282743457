/*
 * Rebuilds a single IPingProbeData, the element type of a probe group's ListProbeData, from a
 * MessagePack map with integer keys. A destination is reused when given, otherwise the factory
 * makes one, and it is written through IPingProbeDataMutable. Eleven keys are read, each converted
 * by the context mapper to its property's type. A key that is missing leaves its property
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

/// <summary>
/// Converts serialized ping probe data from MessagePack into domain entity.
/// </summary>
public class PingProbeDataConverter : ITypeConverter<object, IPingProbeData>
{
    #region Properties

    protected IDtoEntityFactory Factory { get; }

    #endregion Properties

    #region Constructors

    public PingProbeDataConverter(IDtoEntityFactory factory)
    {
        Factory = factory;
    }

    #endregion Constructors

    #region ITypeConverter<object,IPingProbeData> Members

    public IPingProbeData Convert(object src, IPingProbeData dst, ResolutionContext context)
    {
        // Any src that is not an IDictionary<int, object> throws InvalidCastException at this
        // cast.
        var serialized = (IDictionary<int, object>)src;

        // Create new if we weren't supplied one
        dst ??= Factory.Create<IPingProbeData>();

        // The cast throws InvalidCastException when the entity from the factory or caller lacks
        // IPingProbeDataMutable.
        var typedDst = (IPingProbeDataMutable)dst;

        if (serialized.TryGetValue(5, out var destinationUnreachableCode))
        {
            typedDst.DestinationUnreachableCode = context.Mapper.Map<Domain.Entities.Hawk.Enumerations.AvailablePingProbeDestinationUnreachableCode>(destinationUnreachableCode);
        }

        if (serialized.TryGetValue(1, out var dscp))
        {
            typedDst.Dscp = context.Mapper.Map<byte>(dscp);
        }

        if (serialized.TryGetValue(6, out var ecn))
        {
            typedDst.Ecn = context.Mapper.Map<byte>(ecn);
        }

        if (serialized.TryGetValue(2, out var index))
        {
            typedDst.Index = context.Mapper.Map<short>(index);
        }

        if (serialized.TryGetValue(3, out var mpls))
        {
            typedDst.Mpls = context.Mapper.Map<string>(mpls);
        }

        // The three QUIC counts come from keys 11, 9 and 10 and are each mapped to byte; the
        // checks follow property names rather than key numbers.
        if (serialized.TryGetValue(11, out var quicEcnCeCount))
        {
            typedDst.QuicEcnCeCount = context.Mapper.Map<byte>(quicEcnCeCount);
        }

        if (serialized.TryGetValue(9, out var quicEct0Count))
        {
            typedDst.QuicEct0Count = context.Mapper.Map<byte>(quicEct0Count);
        }

        if (serialized.TryGetValue(10, out var quicEct1Count))
        {
            typedDst.QuicEct1Count = context.Mapper.Map<byte>(quicEct1Count);
        }

        if (serialized.TryGetValue(4, out var roundTripTimeMSec))
        {
            typedDst.RoundTripTimeMSec = context.Mapper.Map<ushort>(roundTripTimeMSec);
        }

        if (serialized.TryGetValue(7, out var tcpFlagValue))
        {
            typedDst.TcpFlagValue = context.Mapper.Map<ushort>(tcpFlagValue);
        }

        if (serialized.TryGetValue(0, out var version))
        {
            // Version, at key 0, is read last; {0: 1, 4: 23} yields Version 1 and
            // RoundTripTimeMSec 23.
            typedDst.Version = context.Mapper.Map<byte>(version);
        }

        return dst;
    }

    #endregion ITypeConverter<object,IPingProbeData> Members
}
