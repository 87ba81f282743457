/*
 * Rebuilds an IPingData from a MessagePack map whose integer keys stand for fields, with key 0
 * carrying Version. The injected factory supplies a destination only when AutoMapper passes none,
 * and the entity is then written through its mutable interface. Each of the keys 0 to 25 is looked
 * up on its own and converted by the context mapper. Absent keys leave earlier values in place,
 * and the checks can run in any order. Key 23 hands its nested value back to the mapper as an
 * IPingProbeContainer, the type PingProbeContainerConverter builds.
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
/// Converts serialized ping data from MessagePack into domain entity.
/// </summary>
public class PingDataConverter : ITypeConverter<object, IPingData>
{
    #region Properties

    /// <summary>
    /// Creates the destination entity when Convert receives null; it is assigned once, by the
    /// constructor.
    /// </summary>
    protected IDtoEntityFactory Factory { get; }

    #endregion Properties

    #region Constructors

    /// <summary>
    /// The factory is stored without a null check, so a null factory only fails once Convert has to
    /// create a destination.
    /// </summary>
    public PingDataConverter(IDtoEntityFactory factory)
    {
        Factory = factory;
    }

    #endregion Constructors

    #region ITypeConverter<object,IPingData> Members

    public IPingData Convert(object src, IPingData dst, ResolutionContext context)
    {
        // A src that is not an IDictionary<int, object> throws InvalidCastException; a null src
        // passes the cast and then fails at the first TryGetValue.
        var serialized = (IDictionary<int, object>)src;

        // Create new if we weren't supplied one
        dst ??= Factory.Create<IPingData>();

        // The supplied or created entity must also implement IPingDataMutable, otherwise this cast
        // throws; dst itself is what gets returned, filled through this view.
        var typedDst = (IPingDataMutable)dst;

        if (serialized.TryGetValue(1, out var address))
        {
            // Key 1 fills the address property marked for serialization, converted to IPAddress by
            // the mapper.
            typedDst.AddressStructForSerialization = context.Mapper.Map<IPAddress>(address);
        }

        if (serialized.TryGetValue(2, out var asnValues))
        {
            typedDst.AsnValues = context.Mapper.Map<string>(asnValues);
        }

        // Keys are checked in property-name order, not key order: key 21 sits between keys 2 and 3
        // here.
        if (serialized.TryGetValue(21, out var bottleneckMtu))
        {
            typedDst.BottleneckMtu = context.Mapper.Map<ushort>(bottleneckMtu);
        }

        if (serialized.TryGetValue(3, out var bufferSize))
        {
            typedDst.BufferSize = context.Mapper.Map<short>(bufferSize);
        }

        if (serialized.TryGetValue(4, out var cityId))
        {
            typedDst.CityId = context.Mapper.Map<int>(cityId);
        }

        if (serialized.TryGetValue(24, out var continuousFrequencyMSec))
        {
            typedDst.ContinuousFrequencyMSec = context.Mapper.Map<ushort>(continuousFrequencyMSec);
        }

        if (serialized.TryGetValue(5, out var countryId))
        {
            typedDst.CountryId = context.Mapper.Map<byte>(countryId);
        }

        if (serialized.TryGetValue(6, out var failureStatus))
        {
            typedDst.FailureStatus = context.Mapper.Map<Domain.Entities.Hawk.Enumerations.AvailablePingErrorCode>(failureStatus);
        }

        if (serialized.TryGetValue(7, out var hostName))
        {
            typedDst.HostNameForSerialization = context.Mapper.Map<string>(hostName);
        }

        if (serialized.TryGetValue(8, out var isFromDebugOnFailure))
        {
            typedDst.IsFromDebugOnFailure = context.Mapper.Map<bool>(isFromDebugOnFailure);
        }

        // The mapper turns the serialized collection under key 17 into a List<int>.
        if (serialized.TryGetValue(17, out var serializedListRoundTripTimes))
        {
            typedDst.ListRoundTripTimes = context.Mapper.Map<List<int>>(serializedListRoundTripTimes);
        }

        if (serialized.TryGetValue(9, out var matchedPrefix))
        {
            typedDst.MatchedPrefix = context.Mapper.Map<string>(matchedPrefix);
        }

        if (serialized.TryGetValue(10, out var mplsBottomOfStack))
        {
            typedDst.MplsBottomOfStack = context.Mapper.Map<byte>(mplsBottomOfStack);
        }

        if (serialized.TryGetValue(22, out var mplsData))
        {
            typedDst.MplsData = context.Mapper.Map<string>(mplsData);
        }

        if (serialized.TryGetValue(11, out var mplsLabel))
        {
            typedDst.MplsLabel = context.Mapper.Map<int>(mplsLabel);
        }

        if (serialized.TryGetValue(12, out var mplsQualityOfService))
        {
            typedDst.MplsQualityOfService = context.Mapper.Map<byte>(mplsQualityOfService);
        }

        if (serialized.TryGetValue(13, out var mplsTtl))
        {
            typedDst.MplsTtl = context.Mapper.Map<byte>(mplsTtl);
        }

        if (serialized.TryGetValue(14, out var networkDeviceId))
        {
            typedDst.NetworkDeviceId = context.Mapper.Map<int>(networkDeviceId);
        }

        if (serialized.TryGetValue(15, out var networkDeviceName))
        {
            typedDst.NetworkDeviceName = context.Mapper.Map<string>(networkDeviceName);
        }

        if (serialized.TryGetValue(16, out var networkDeviceType))
        {
            typedDst.NetworkDeviceType = context.Mapper.Map<Domain.Entities.Hawk.Enumerations.AvailableGlimpseSonarNetworkDeviceType>(networkDeviceType);
        }

        if (serialized.TryGetValue(18, out var pingType))
        {
            typedDst.PingType = context.Mapper.Map<Domain.Entities.Hawk.Enumerations.AvailableMonitorType>(pingType);
        }

        // Key 23 holds a nested map, so this single call can build the container along with its
        // failure and group lists.
        if (serialized.TryGetValue(23, out var probeContainerSerialized))
        {
            typedDst.ProbeContainer = context.Mapper.Map<IPingProbeContainer>(probeContainerSerialized);
        }

        if (serialized.TryGetValue(19, out var spanMSec))
        {
            typedDst.SpanMSec = context.Mapper.Map<int>(spanMSec);
        }

        if (serialized.TryGetValue(20, out var stateId))
        {
            typedDst.StateId = context.Mapper.Map<short>(stateId);
        }

        if (serialized.TryGetValue(25, out var timeoutMSec))
        {
            typedDst.TimeoutMSec = context.Mapper.Map<ushort>(timeoutMSec);
        }

        // Version sits at key 0 but is read last; a map {0: 2, 19: 150} gives Version 2 and
        // SpanMSec 150 and leaves everything else untouched.
        if (serialized.TryGetValue(0, out var version))
        {
            typedDst.Version = context.Mapper.Map<byte>(version);
        }

        return dst;
    }

    #endregion ITypeConverter<object,IPingData> Members
}
