/*
 * Rebuilds an IPingProbeGroupData, the element type of a probe container's ListProbeGroups, from a
 * MessagePack map with integer keys 0 through 8. The destination comes from the caller or the
 * factory and is filled through IPingProbeGroupDataMutable. Key 6 holds the group's probes and
 * goes back to the mapper as a List<IPingProbeData>, the type PingProbeDataConverter produces. One
 * call here can therefore build a whole nested list. Any key not present leaves its property
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

/// <summary>
/// Converts serialized ping probe group data from MessagePack into domain entity.
/// </summary>
public class PingProbeGroupDataConverter : ITypeConverter<object, IPingProbeGroupData>
{
    #region Properties

    protected IDtoEntityFactory Factory { get; }

    #endregion Properties

    #region Constructors

    public PingProbeGroupDataConverter(IDtoEntityFactory factory)
    {
        Factory = factory;
    }

    #endregion Constructors

    #region ITypeConverter<object,IPingProbeGroupData> Members

    public IPingProbeGroupData Convert(object src, IPingProbeGroupData dst, ResolutionContext context)
    {
        // Any src that is not an IDictionary<int, object> throws InvalidCastException here.
        var serialized = (IDictionary<int, object>)src;

        // Create new if we weren't supplied one
        dst ??= Factory.Create<IPingProbeGroupData>();

        var typedDst = (IPingProbeGroupDataMutable)dst;

        if (serialized.TryGetValue(1, out var address))
        {
            // Key 1 is mapped to IPAddress, while the host name under key 5 stays a string.
            typedDst.Address = context.Mapper.Map<IPAddress>(address);
        }

        if (serialized.TryGetValue(3, out var cityId))
        {
            typedDst.CityId = context.Mapper.Map<int>(cityId);
        }

        if (serialized.TryGetValue(4, out var countryId))
        {
            typedDst.CountryId = context.Mapper.Map<byte>(countryId);
        }

        if (serialized.TryGetValue(5, out var hostName))
        {
            typedDst.HostName = context.Mapper.Map<string>(hostName);
        }

        if (serialized.TryGetValue(2, out var listAsnValues))
        {
            // ASN values arrive as a collection at key 2 and become a List<uint>.
            typedDst.ListAsnValues = context.Mapper.Map<List<uint>>(listAsnValues);
        }

        if (serialized.TryGetValue(6, out var listProbeData))
        {
            typedDst.ListProbeData = context.Mapper.Map<List<IPingProbeData>>(listProbeData);
        }

        if (serialized.TryGetValue(7, out var matchedPrefix))
        {
            typedDst.MatchedPrefix = context.Mapper.Map<string>(matchedPrefix);
        }

        if (serialized.TryGetValue(8, out var stateId))
        {
            typedDst.StateId = context.Mapper.Map<short>(stateId);
        }

        if (serialized.TryGetValue(0, out var version))
        {
            typedDst.Version = context.Mapper.Map<byte>(version);
        }

        return dst;
    }

    #endregion ITypeConverter<object,IPingProbeGroupData> Members
}
