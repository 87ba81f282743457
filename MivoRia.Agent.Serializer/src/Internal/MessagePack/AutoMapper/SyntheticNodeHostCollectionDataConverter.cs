/*
 * Turns an integer-keyed map of boxed values into an ISyntheticNodeHostCollectionData. Convert
 * fills the destination it is given, or one made by the factory when none is given. Each key that
 * is present is converted through the AutoMapper context and written through the mutable
 * interface. Absent keys leave the property as it was. Key 254 carries the base part, which the
 * context maps as a nested object.
 */
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

public class SyntheticNodeHostCollectionDataConverter :
    ITypeConverter<object, ISyntheticNodeHostCollectionData> {
    #region Properties

    /// <summary>
    /// Used only when Convert receives a null destination; a supplied destination is filled in
    /// place instead.
    /// </summary>
    protected IDtoEntityFactory Factory { get; }

    #endregion

    #region Constructor

    public SyntheticNodeHostCollectionDataConverter(IDtoEntityFactory factory)
        => Factory = factory;

    #endregion

    public ISyntheticNodeHostCollectionData Convert(object src, ISyntheticNodeHostCollectionData dst,
        ResolutionContext context) {
        // Throws InvalidCastException if src is not a dictionary keyed by int; the keys are member
        // indexes, not names.
        var source = (IDictionary<int, object>)src;

        if (dst == null) dst = Factory.Create<ISyntheticNodeHostCollectionData>();

        // The setters live on the mutable interface, so a destination whose class lacks it fails
        // here with InvalidCastException.
        var dest = (ISyntheticNodeHostCollectionDataMutable)dst;

        #region structMembers

        if (source.TryGetValue(254, out var xBase)) {
            var tBase = false;
            // The flag is false when tested, so whenever key 254 exists its value is mapped and
            // replaces _Base.
            if (tBase == false) dest._Base = context.Mapper.Map<IBaseZoneData>(xBase);
        }

        if (source.TryGetValue(1, out var xConnectTimeMSec)) {
            var tConnectTimeMSec = false;
            // Going through the mapper rather than an (int) unbox matters, because an unbox needs
            // the boxed value to be exactly an int.
            if (tConnectTimeMSec == false) dest.ConnectTimeMSec = context.Mapper.Map<int>(xConnectTimeMSec);
        }

        if (source.TryGetValue(2, out var xDnsTimeMSec)) {
            var tDnsTimeMSec = false;
            if (tDnsTimeMSec == false) dest.DnsTimeMSec = context.Mapper.Map<int>(xDnsTimeMSec);
        }

        if (source.TryGetValue(3, out var xNameForSerialization)) {
            var tNameForSerialization = false;
            if (tNameForSerialization == false) dest.NameForSerialization = context.Mapper.Map<string>(xNameForSerialization);
        }

        if (source.TryGetValue(4, out var xReceiveTimeMSec)) {
            var tReceiveTimeMSec = false;
            if (tReceiveTimeMSec == false) dest.ReceiveTimeMSec = context.Mapper.Map<int>(xReceiveTimeMSec);
        }

        if (source.TryGetValue(5, out var xSendTimeMSec)) {
            var tSendTimeMSec = false;
            if (tSendTimeMSec == false) dest.SendTimeMSec = context.Mapper.Map<int>(xSendTimeMSec);
        }

        if (source.TryGetValue(6, out var xSslTimeMSec)) {
            var tSslTimeMSec = false;
            if (tSslTimeMSec == false) dest.SslTimeMSec = context.Mapper.Map<int>(xSslTimeMSec);
        }

        if (source.TryGetValue(0, out var xVersionHostCollection)) {
            var tVersionHostCollection = false;
            if (tVersionHostCollection == false) dest.VersionHostCollection = context.Mapper.Map<byte>(xVersionHostCollection);
        }

        if (source.TryGetValue(7, out var xWaitTimeMSec)) {
            var tWaitTimeMSec = false;
            if (tWaitTimeMSec == false) dest.WaitTimeMSec = context.Mapper.Map<int>(xWaitTimeMSec);
        }

        #endregion

        return dst;
    }
}
