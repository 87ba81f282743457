/*
 * Maps an integer-keyed dictionary of boxed values onto the results of one synthetic-object test.
 * The result object is created by the factory when no destination is given. Each key present is
 * converted by the AutoMapper context and assigned through the mutable interface. Nested values
 * are themselves mapped by the context: the base at key 254, the content zone dictionary at key 4
 * and the host collection dictionary at key 5. Key 5 therefore leads on into the dictionary and
 * host collection converters' target types.
 */
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

public class SyntheticNodeSingleObjectTestResultsDataConverter :
    ITypeConverter<object, ISyntheticNodeSingleObjectTestResultsData> {
    #region Properties

    protected IDtoEntityFactory Factory { get; }

    #endregion

    #region Constructor

    public SyntheticNodeSingleObjectTestResultsDataConverter(IDtoEntityFactory factory)
        => Factory = factory;

    #endregion

    public ISyntheticNodeSingleObjectTestResultsData Convert(object src, ISyntheticNodeSingleObjectTestResultsData dst,
        ResolutionContext context) {
        var source = (IDictionary<int, object>)src;

        // With a null dst a new object is made; otherwise the caller's object is updated, and that
        // same reference is returned.
        if (dst == null) dst = Factory.Create<ISyntheticNodeSingleObjectTestResultsData>();

        var dest = (ISyntheticNodeSingleObjectTestResultsDataMutable)dst;

        #region structMembers

        if (source.TryGetValue(254, out var xBase)) {
            var tBase = false;
            if (tBase == false) dest._Base = context.Mapper.Map<IBaseSyntheticNodeTestResultsData>(xBase);
        }

        if (source.TryGetValue(1, out var xActualRuntimeForSNAPIRT)) {
            var tActualRuntimeForSNAPIRT = false;
            // How the timestamp is encoded on the wire is settled by the mapper's conversion to
            // DateTime, not by this method.
            if (tActualRuntimeForSNAPIRT == false) dest.ActualRuntimeForSNAPIRT = context.Mapper.Map<DateTime>(xActualRuntimeForSNAPIRT);
        }

        if (source.TryGetValue(2, out var xClientTimeMSec)) {
            var tClientTimeMSec = false;
            if (tClientTimeMSec == false) dest.ClientTimeMSec = context.Mapper.Map<int>(xClientTimeMSec);
        }

        if (source.TryGetValue(3, out var xContentHashCodeDJB2)) {
            var tContentHashCodeDJB2 = false;
            if (tContentHashCodeDJB2 == false) dest.ContentHashCodeDJB2 = context.Mapper.Map<ulong>(xContentHashCodeDJB2);
        }

        if (source.TryGetValue(4, out var xContentZoneDictionary)) {
            var tContentZoneDictionary = false;
            if (tContentZoneDictionary == false) dest.ContentZoneDictionary = context.Mapper.Map<ISyntheticNodeContentZoneDictionary>(xContentZoneDictionary);
        }

        if (source.TryGetValue(5, out var xHostCollectionDictionary)) {
            var tHostCollectionDictionary = false;
            // The whole nested map is handed to the mapper; if key 5 is missing, any dictionary
            // already on the destination stays.
            if (tHostCollectionDictionary == false) dest.HostCollectionDictionary = context.Mapper.Map<ISyntheticNodeHostCollectionDictionary>(xHostCollectionDictionary);
        }

        if (source.TryGetValue(0, out var xVersionSNO)) {
            var tVersionSNO = false;
            if (tVersionSNO == false) dest.VersionSNO = context.Mapper.Map<byte>(xVersionSNO);
        }

        if (source.TryGetValue(6, out var xWireTimeMSec)) {
            var tWireTimeMSec = false;
            if (tWireTimeMSec == false) dest.WireTimeMSec = context.Mapper.Map<int>(xWireTimeMSec);
        }

        #endregion

        return dst;
    }
}
