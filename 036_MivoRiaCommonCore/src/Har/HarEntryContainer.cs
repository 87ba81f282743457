/*
 * Holds an ordered list of HAR entries, exposed directly through Data and the indexer, and
 * serializes it as a JSON array through the JsonObject list helpers. Equality is checked element
 * by element in list order. Randomize rebuilds the list with a random count of randomized entries.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using System;
using System.Collections.Generic;

namespace MivoRia.Common.Core.Har
{
    public class HarEntryContainer : IEquatable<HarEntryContainer>, IJsonReaderWriter, IRandomize
    {
        // --------------------------------------------------
        // public members
        //
        // --------------------------------------------------
        public const string RandomizeCountKey = "HarEntryDataContainer.Count";

        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        /// <summary>
        /// Returns the live list, so adding or removing entries through it changes this container.
        /// </summary>
        public IList<HarEntry> Data
        {
            get
            {
                return _list;
            }
        }

        public HarEntry this[int index]
        {
            get
            {
                return _list[index];
            }
        }

        // IJsonWriter
        public void Write(out JsonObject writer)
        {
            writer = JsonObject.ConvertListToJsonObject(_list);
        }

        // IJsonReader
        public void Read(JsonObject reader)
        {
            // Passes the list field by reference to the helper. Unlike Randomize, it does not call
            // Clear first.
            JsonObject.ConvertJsonObjectToList(reader, ref _list);
        }

        // IEquatable
        public bool Equals(HarEntryContainer other)
        {
            // Counts are compared first; with equal counts, each pair at the same index must
            // match. The same entries in another order are therefore unequal, and two empty
            // containers are equal. other must not be null.
            bool isEquals = Count.Equals(other.Count);
            int count;
            if (isEquals && (0 < (count = Count)))
            {
                for (int index = 0; index < count; ++index)
                {
                    isEquals = _list[index].Equals(other._list[index]);
                    if (!isEquals)
                    {
                        break;
                    }
                }
            }

            return isEquals;
        }

        // IRandomize
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            int count = RandomizeUtility.RandomInt(parameters, RandomizeCount);
            // A count of 0 or less skips RandomizeList and leaves the list empty, as Clear left
            // it.
            if (0 < count)
                RandomizeUtility.RandomizeList(ref _list, count, true);
        }

        public void Clear()
        {
            _list.Clear();
        }

        // --------------------------------------------------
        // private members
        //
        // --------------------------------------------------

        // FIELDS ////////

        private List<HarEntry> _list = new List<HarEntry>();

        // RANDOMIZE PARAMETERS ////////

        private static readonly RandomizeParameter RandomizeCount
            = new RandomizeParameter(RandomizeCountKey, 1L, 50L);

        // JSON Keys
        internal const string JsonParentKeyEntries = "entries";
    }
}
