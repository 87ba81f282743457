using System;
using System.Collections.Generic;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.Har
{
    /// <summary>
    /// Wrapper around hardy list of pages.
    /// </summary>
    public class HarPageContainer : IEquatable<HarPageContainer>, IJsonReaderWriter, IRandomize
    {
        #region Private data members

        private List<HarPage> _list = new List<HarPage>();

        #endregion Private data members

        #region Const / readonly data members

        /// <summary>
        /// Randomize parameter key for the number of pages.
        /// </summary>
        public const string RandomizeCountKey = "HarPageContainer.Count";

        /// <summary>
        /// Json key of the parent pages element.
        /// </summary>
        internal const string JsonParentKeyPages = "pages";

        #endregion Const / readonly data members

        #region Public methods

        /// <summary>
        /// Number of hardy pages.
        /// </summary>
        public Int32 Count
        {
            get { return _list.Count; }
        }

        /// <summary>
        /// Hardy page list.
        /// </summary>
        public IList<HarPage> Data
        {
            // Returns the live list, so changes made through Data affect this container directly.
            get { return _list; }
        }

        /// <summary>
        /// Returns hardy page one by one by index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public HarPage this[Int32 index]
        {
            get { return _list[index]; }
        }

        #endregion Public methods

        #region Implementation of interface MivoRia.Common.Core.IO.IJsonReaderWriter

        /// <summary>
        /// See interface <c>MivoRia.Common.Core.IO.IJsonWriter</c>.
        /// </summary>
        /// <param name="writer"></param>
        public void Write(out JsonObject writer)
        {
            writer = JsonObject.ConvertListToJsonObject(_list);
        }

        /// <summary>
        /// See interface <c>MivoRia.Common.Core.IO.IJsonReader</c>.
        /// </summary>
        /// <param name="reader"></param>
        public void Read(JsonObject reader)
        {
            // The list is passed by reference, so the reader may replace the instance behind Data.
            JsonObject.ConvertJsonObjectToList(reader, ref _list);
        }

        #endregion

        #region Implementation of interface IEquatable<HarPageContainer>

        /// <summary>
        /// See interface <see cref="IEquatable{T}"/>.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public Boolean Equals(HarPageContainer other)
        {
            // Requires a non-null other; the count check comes first, so the indexed loop below
            // never runs past either list.
            Boolean areEqual = Count.Equals(other.Count);
            Int32 count = Count;
            if (areEqual && (0 < count))
            {
                for (Int32 i = 0; i < count; i++)
                {
                    // Pages are compared by position, so the same pages in a different order are
                    // not equal.
                    areEqual = _list[i].Equals(other._list[i]);
                    if (false == areEqual)
                    {
                       break;
                    }
                }
            }
            return areEqual;
        }

        #endregion Implementation of interface IEquatable

        #region Implementation of interface IRandomize

        /// <summary>
        /// Weighted draw table: seven of the ten entries are 1, so a randomized container most
        /// often holds one page, and at most four.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, new long[] { 1L, 1L, 1L, 1L, 1L, 1L, 1L, 2L, 3L, 4L });

        public void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            // Clearing first means a count of zero leaves the container empty instead of keeping
            // old pages.
            Clear();
            Int32 count = RandomizeUtility.RandomInt(parameters, RandomizeCount);
            if (0 < count)
            {
                RandomizeUtility.RandomizeList(ref _list, count, true);
            }
        }

        public void Clear()
        {
            _list.Clear();
        }

        #endregion Implementation of interface IRandomize

        /// <summary>
        /// Creates a dictionary of the pages keyed by page id.
        /// </summary>
        /// <returns></returns>
        public IDictionary<String, HarPage> CreatePageDictionary()
        {
            Int32 count = _list.Count;
            // Capacity of 1 + 2 * count leaves room for every page without a resize. For example,
            // 3 pages give an initial capacity of 7.
            Dictionary<String, HarPage> result = new Dictionary<String, HarPage>(1 + 2 * count);
            for (Int32 i = 0; i < count; i++)
            {
                HarPage page = _list[i];
                // A null page id is stored under the empty string key. Later pages overwrite
                // earlier ones with the same id, so the last duplicate wins.
                result[ page.Id ?? String.Empty ] = page;
            }
            return result;
        }
    }
}
