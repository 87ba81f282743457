/*
 * Builds an ISyntheticNodeHostCollectionDictionary from an integer-keyed map, creating it through
 * the factory when no destination is passed. Key 0 gives the version byte. Key 1 gives a list
 * whose elements the mapper turns into ISyntheticNodeHostCollectionData, the type
 * SyntheticNodeHostCollectionDataConverter produces.
 */
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

public class SyntheticNodeHostCollectionDictionaryConverter :
    ITypeConverter<object, ISyntheticNodeHostCollectionDictionary> {
    #region Properties

    protected IDtoEntityFactory Factory { get; }

    #endregion

    #region Constructor

    public SyntheticNodeHostCollectionDictionaryConverter(IDtoEntityFactory factory)
        => Factory = factory;

    #endregion

    public ISyntheticNodeHostCollectionDictionary Convert(object src, ISyntheticNodeHostCollectionDictionary dst,
        ResolutionContext context) {
        var source = (IDictionary<int, object>)src;

        if (dst == null) dst = Factory.Create<ISyntheticNodeHostCollectionDictionary>();

        var dest = (ISyntheticNodeHostCollectionDictionaryMutable)dst;

        #region structMembers

        if (source.TryGetValue(1, out var xDictionaryHostCollections)) {
            var tDictionaryHostCollections = false;
            // The mapper returns a List, which implements IList, so the cast holds for any
            // non-null result, and a null result stays null.
            if (tDictionaryHostCollections == false) dest.DictionaryHostCollections = (IList<ISyntheticNodeHostCollectionData>)context.Mapper.Map<List<ISyntheticNodeHostCollectionData>>(xDictionaryHostCollections);
        }

        if (source.TryGetValue(0, out var xVersion)) {
            var tVersion = false;
            if (tVersion == false) dest.Version = context.Mapper.Map<byte>(xVersion);
        }

        #endregion

        return dst;
    }
}
