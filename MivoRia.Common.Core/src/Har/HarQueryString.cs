using System;
using System.Collections.Generic;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.Har
{
    #region HarQueryString Class

    /// <summary>
    /// URL query string name/value pair.
    /// </summary>
    /// see <see href="http://groups.google.com/group/http-archive-specification/web/har-1-2-spec#HTTP_log_format_"/>
    public class HarQueryString : HarNameValueData, IEquatable<HarQueryString>
    {
        #region Public Constructors

        public HarQueryString()
        {
        }

        /// <summary>
        /// Copies name and value through the base class.
        /// </summary>
        public HarQueryString(HarQueryString copyFrom)
            : base(copyFrom)
        {
        }

        public HarQueryString(string name, string value)
            : base(name, value)
        {
        }

        #endregion Public Constructors

        #region IEquatable Methods

        /// <summary>
        /// Tests whether the speicifed instance is equal to this one.
        /// </summary>
        /// <param name="other">Other instance to be tested.</param>
        /// <returns>Whether the specified instance is equal to this one.</returns>
        public bool Equals(HarQueryString other)
        {
            return base.Equals(other);
        }

        #endregion IEquatable Methods
    }

    #endregion HarQueryString Class

    #region HarQueryStringContainer Class

    /// <summary>
    /// Container of <see cref="HarQueryString"/> entries.   
    /// This class wraps built-in .NET containers so they can be Serialized.
    /// </summary>
    public class HarQueryStringContainer : IEquatable<HarQueryStringContainer>, IJsonReaderWriter, IRandomize
    {
        #region Public Fields

        public const string RandomizeCountKey = "HarQueryStringContainer.Count";

        #endregion Public Fields

        #region Internal Fields

        internal const string JsonParentKeyQueryString = "queryString";

        #endregion Internal Fields

        #region Private Fields

        /// <summary>
        /// Random test data holds 0 to 4 pairs unless the caller's parameters override this key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 0, 4);

        private List<HarQueryString> _list = new List<HarQueryString>();

        #endregion Private Fields
        #region Public Constructors

        public HarQueryStringContainer()
        {
        }

        /// <summary>
        /// Deep copy of every pair. Throws if copyFrom is null.
        /// </summary>
        public HarQueryStringContainer(HarQueryStringContainer copyFrom)
        {
            foreach (var item in copyFrom._list)
            {
                _list.Add(new HarQueryString(item));
            }
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Property <c>Count</c> gets the number of <c>HarQueryString</c> elements contained in this instance.
        /// </summary>
        /// <returns>An integer representing the number of <c>HarQueryString</c> elements in the list.</returns>
        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        /// <summary>
        /// Returns the live list, so changes made through it change this container.
        /// </summary>
        public IList<HarQueryString> Data
        {
            get
            {
                return _list;
            }
        }

        #endregion Public Properties

        #region Public Indexers

        /// <summary>
        /// Indexer that gets the <c>HarQueryStringContainer</c> element at the specified index.
        /// </summary>
        /// <param name="index">Index into this instance.</param>
        /// <returns>A <c>HarQueryString</c> representing the element at the specified index.</returns>
        public HarQueryString this[int index]
        {
            get
            {
                return _list[index];
            }
        }

        #endregion Public Indexers

        #region IJsonWriter Methods

        /// <summary>
        /// Converts the specified <see cref="HarQueryStringContainer"/> instance to JSON format.
        /// </summary>
        /// <param name="writer">JSON object to be filled.</param>
        public void Write(out JsonObject writer)
        {
            writer = JsonObject.ConvertListToJsonObject(_list);
        }

        #endregion IJsonWriter Methods

        #region IJsonReader Methods

        /// <summary>
        /// Reads the specified JSON object into this instance.
        /// </summary>
        /// <param name="reader">JSON object to be read.</param>
        public void Read(JsonObject reader)
        {
            // The list is passed by ref because the conversion may replace it.
            JsonObject.ConvertJsonObjectToList(reader, ref _list);
        }

        #endregion IJsonReader Methods

        #region IEquatable Methods

        /// <summary>
        /// Tests whether the speicifed instance is equal to this one.
        /// </summary>
        /// <param name="other">Other instance to be tested.</param>
        /// <returns>Whether the specified instance is equal to this one.</returns>
        public bool Equals(HarQueryStringContainer other)
        {
            // Counts must match before comparing element by element. An empty pair of containers
            // is equal.
            bool equals = Count.Equals(other.Count);

            int count = Count;
            if (equals && (0 < count))
            {
                for (int katt = 0; katt < count; ++katt)
                {
                    equals = _list[katt].Equals(other._list[katt]);
                    if (!equals)
                    {
                        break;
                    }
                }
            }

            return equals;
        }

        #endregion IEquatable Methods

        #region IRandomize Methods

        /// <summary>
        /// Randomizes all this instance's members.
        /// </summary>
        /// <param name="parameters">Randomization parameters.</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clearing first keeps stale entries out when the drawn count is zero.
            Clear();

            int count = RandomizeUtility.RandomInt(parameters, RandomizeCount);
            if (0 < count)
            {
                RandomizeUtility.RandomizeList(ref _list, count, true);
            }
        }

        #endregion IRandomize Methods

        #region Clear Methods

        public void Clear()
        {
            _list.Clear();
        }

        #endregion Clear Methods
    }

    #endregion HarQueryStringContainer Class
}
