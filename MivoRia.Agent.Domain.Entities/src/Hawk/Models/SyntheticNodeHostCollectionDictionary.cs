/*
 * Holds an ordered list of per-host timing records under one version byte; despite the Dictionary
 * name it keeps no keys, so a lookup means scanning the list and duplicates are allowed.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class SyntheticNodeHostCollectionDictionary : ISyntheticNodeHostCollectionDictionary, ISyntheticNodeHostCollectionDictionaryMutable
    {

        #region Default Constructor

        public SyntheticNodeHostCollectionDictionary()
        {
        }


        #endregion


        #region ISyntheticNodeHostCollectionDictionary

        public IList<ISyntheticNodeHostCollectionData> DictionaryHostCollections { get; set; }

        public byte Version { get; set; }

        /// <summary>
        /// Casts the stored list instead of copying it, so a list that does not also implement
        /// IReadOnlyList throws InvalidCastException here, and later edits through the mutable view
        /// show through this one.
        /// </summary>
        IReadOnlyList<ISyntheticNodeHostCollectionData> ISyntheticNodeHostCollectionDictionary.DictionaryHostCollections => (IReadOnlyList<ISyntheticNodeHostCollectionData>)DictionaryHostCollections;

        IList<ISyntheticNodeHostCollectionData> ISyntheticNodeHostCollectionDictionaryMutable.DictionaryHostCollections { get => DictionaryHostCollections; set => DictionaryHostCollections = value; }

        byte ISyntheticNodeHostCollectionDictionary.Version => Version;

        byte ISyntheticNodeHostCollectionDictionaryMutable.Version { get => Version; set => Version = value; }

        #endregion

    }
}
