/*
 * Holds the ordered query-string entries of a HAR request and copies, compares, serializes and
 * randomizes them as one unit. A single private list backs the indexer, Data and Count. That list
 * is passed by ref to the JSON list converter on Read and to the randomizer, so either may replace
 * it. HarRequest writes this container under the queryString key only when it holds entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.Har {
    public class HarQueryStringContainer : IEquatable<HarQueryStringContainer>, IJsonReaderWriter, IRandomize {

        #region Public Constants

        public const string RandomizeCountKey = "HarQueryStringContainer.Count";

        #endregion Public Constants

        #region Public Properties

        public int Count => _list.Count;

        /// <summary>
        /// Exposes the live list; edits made through it affect serialization and equality.
        /// </summary>
        public IList<HarQueryString> Data => _list;

        #endregion Public Properties

        #region Private Fields

        private List<HarQueryString> _list = new List<HarQueryString>();

        #endregion Private Fields

        #region Internal Constants

        internal const string JsonParentKeyQueryString = "queryString";

        #endregion Internal Constants

        #region Public Constructors

        public HarQueryStringContainer() { }

        /// <summary>
        /// Clones each entry through HarQueryString's copy constructor instead of sharing
        /// references.
        /// </summary>
        public HarQueryStringContainer(HarQueryStringContainer copyFrom) {
            foreach (HarQueryString queryString in copyFrom._list) {
                _list.Add(new HarQueryString(queryString));
            }
        }

        #endregion Public Constructors

        #region Public Indexers

        public HarQueryString this[int index] {
            get => _list[index];
        }

        #endregion Public Indexers

        #region Public Methods

        public void Write(out JsonObject writer) {
            writer = JsonObject.ConvertListToJsonObject(_list);
        }

        public void Read(JsonObject reader) {
            JsonObject.ConvertJsonObjectToList<HarQueryString>(reader, ref _list);
        }

        /// <summary>
        /// Equal only when the counts match and every entry matches the one at the same index, so
        /// the same entries in another order compare unequal.
        /// </summary>
        public bool Equals(HarQueryStringContainer other) {
            bool result = Count.Equals(other.Count);
            int count = Count;
            if (result && 0 < count) {
                for (int i = 0; i < count; i++) {
                    result = _list[i].Equals(other._list[i]);
                    if (!result) {
                        break;
                    }
                }
            }

            return result;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            // The list is cleared before the draw, so a zero count yields an empty container
            // rather than stale entries.
            Clear();
            int count = parameters.RandomInt(HarQueryStringContainer.RandomizeCount);
            if (0 < count) RandomizeUtility.RandomizeList(ref _list, count, true);
        }

        public void Clear() {
            _list.Clear();
        }
        #endregion Public Methods

        #region Private Static Fields

        private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(
            HarQueryStringContainer.RandomizeCountKey, 0L, 4L);

        #endregion Private Static Fields

    }
}
