/*
 * Fills an ISyntheticNodeTriggeredAlertBottleneckData from an integer-keyed map. Key 0 is the
 * version, key 1 the host string and key 2 the impact time in milliseconds. A null destination is
 * replaced by a factory-made instance. Keys that are missing leave the matching property
 * untouched.
 */
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

public class SyntheticNodeTriggeredAlertBottleneckDataConverter :
    ITypeConverter<object, ISyntheticNodeTriggeredAlertBottleneckData> {
    #region Properties

    protected IDtoEntityFactory Factory { get; }

    #endregion

    #region Constructor

    public SyntheticNodeTriggeredAlertBottleneckDataConverter(IDtoEntityFactory factory)
        => Factory = factory;

    #endregion

    public ISyntheticNodeTriggeredAlertBottleneckData Convert(object src, ISyntheticNodeTriggeredAlertBottleneckData dst,
        ResolutionContext context) {
        // The alert group item converter maps each element of its key 9 list into this type, so
        // those elements must also be IDictionary<int, object>.
        var source = (IDictionary<int, object>)src;

        if (dst == null) dst = Factory.Create<ISyntheticNodeTriggeredAlertBottleneckData>();

        var dest = (ISyntheticNodeTriggeredAlertBottleneckDataMutable)dst;

        #region structMembers

        if (source.TryGetValue(1, out var xHost)) {
            var tHost = false;
            if (tHost == false) dest.Host = context.Mapper.Map<string>(xHost);
        }

        if (source.TryGetValue(2, out var xImpactTimeMSec)) {
            var tImpactTimeMSec = false;
            if (tImpactTimeMSec == false) dest.ImpactTimeMSec = context.Mapper.Map<int>(xImpactTimeMSec);
        }

        if (source.TryGetValue(0, out var xVersion)) {
            var tVersion = false;
            if (tVersion == false) dest.Version = context.Mapper.Map<byte>(xVersion);
        }

        #endregion

        return dst;
    }
}
