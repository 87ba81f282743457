/*
 * Holds an ordered list of HAR post-data parameters and lets its owner copy, compare, serialize,
 * randomize and URL-encode them as one unit. A single private list backs the indexer, Data, Count,
 * the JSON methods and Randomize, so changes made through Data show up everywhere. Read and Write
 * hand the list to the JsonObject list converters, and Randomize clears the list before refilling
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.Har {
    public class HarPostDataParameterContainer : IEquatable<HarPostDataParameterContainer>, IJsonReaderWriter, IRandomize {

        #region Public Constants

        public const string RandomizeCountKey = "HarPostParameterContainer.Count";

        #endregion Public Constants

        #region Public Properties

        public int Count => _list.Count;

        /// <summary>
        /// Returns the live list, not a copy, so adding or removing here changes what Write, Equals
        /// and DataUrlEncoded see.
        /// </summary>
        public IList<HarPostDataParameter> Data => _list;

        /// <summary>
        /// Joins each parameter's URL-encoded name and value with '&amp;' in list order, so entries
        /// a=1 and b=2 give a=1&amp;b=2; an empty list gives null rather than an empty string.
        /// </summary>
        public string DataUrlEncoded {
            get {
                int count = _list.Count;
                string url = null;
                if (0 < count) {
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < count; i++) {
                        if (0 < i) sb.Append("&");
                        sb.Append(_list[i].NameValueUrlEncoded);
                    }
                    url = sb.ToString();
                }
                return url;
            }
        }

        #endregion Public Properties

        #region Private Fields

        private List<HarPostDataParameter> _list = new List<HarPostDataParameter>();

        #endregion Private Fields

        #region Internal Constants

        internal const string JsonParentKeyParams = "params";

        #endregion Internal Constants

        #region Public Constructors

        public HarPostDataParameterContainer() { }
        /// <summary>
        /// Deep copy: each parameter is cloned through its copy constructor, so later edits to
        /// either container leave the other's entries alone.
        /// </summary>
        public HarPostDataParameterContainer(HarPostDataParameterContainer copyFrom) {
            foreach (HarPostDataParameter param in copyFrom._list) {
                _list.Add(new HarPostDataParameter(param));
            }
        }

        #endregion Public Constructors

        #region Public Indexers

        public HarPostDataParameter this[int index] => _list[index];

        #endregion Public Indexers

        #region Public Methods

        public void Write(out JsonObject writer) {
            writer = JsonObject.ConvertListToJsonObject(_list);
        }

        public void Read(JsonObject reader) {
            // The list is passed by ref, so the converter may fill the field or replace it.
            JsonObject.ConvertJsonObjectToList<HarPostDataParameter>(reader, ref _list);
        }

        /// <summary>
        /// Order matters: the counts must match, then entries are compared pairwise by index and
        /// the loop stops at the first mismatch; two empty containers compare equal.
        /// </summary>
        public bool Equals(HarPostDataParameterContainer other) {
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
            // Clearing first means a drawn count of zero or less leaves the container empty.
            Clear();
            int count = parameters.RandomInt(HarPostDataParameterContainer.RandomizeCount);
            if (0 < count) RandomizeUtility.RandomizeList(ref _list, count, true);
        }

        public void Clear() {
            _list.Clear();
        }

        #endregion Public Methods

        #region Private Static Fields

        /// <summary>
        /// Randomize draws its entry count from this parameter, which is built with the values 0
        /// and 4.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(
            HarPostDataParameterContainer.RandomizeCountKey,
            0L, 4L);

        #endregion Private Static Fields

    }
}
