/*
 * Keeps HAR headers in an ordered list plus a name-to-value dictionary built from that list, so a
 * header can be read by position or looked up by name. The copy constructor, Read,
 * UpdateDictionary and a non-empty Randomize rebuild the dictionary, and Add updates both
 * collections together. Changes made through Data or to a header taken from the indexer bypass the
 * dictionary until UpdateDictionary runs. Where names repeat, the dictionary holds the value of
 * the last one in list order.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using System;
using System.Collections.Generic;
using System.Text;

namespace MivoRia.Common.Core.Har
{
    public class HarHeaderContainer : IEquatable<HarHeaderContainer>, IJsonReaderWriter, IRandomize
    {
        // --------------------------------------------------
        // public members
        //
        // --------------------------------------------------
        public const string RandomizeCountKey = "HarHeaderContainer.Count";

        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        public IList<HarHeader> Data
        {
            get
            {
                return _list;
            }
        }

        public string HeaderInfo
        {
            get
            {
                // The result is null rather than an empty string when there are no headers.
                // Otherwise the lines are joined and Trim drops the final CRLF, e.g. headers A=1
                // and B=2 give 'A: 1\r\nB: 2'.
                string headerInfo = null;
                if (0 < _list.Count)
                {
                    StringBuilder builder = new StringBuilder();
                    AppendHeaderInfo(builder);
                    headerInfo = builder.ToString().Trim();
                }

                return headerInfo;
            }
        }

        private List<HarHeader> _list = new List<HarHeader>();

        private Dictionary<string, string> _dictionary = new Dictionary<string, string>();

        public HarHeaderContainer()
        { }

        // the HarHeader instances are copied as well
        public HarHeaderContainer(HarHeaderContainer copyFrom)
        {
            // Builds new HarHeader objects rather than sharing the source's instances; copyFrom
            // must not be null.
            foreach (var header in copyFrom._list)
            {
                _list.Add(new HarHeader(header));
            }

            UpdateDictionary();
        }

        // return header at index
        public HarHeader this[int index]
        {
            get
            {
                return _list[index];
            }
        }

        // indexer for header using the name
        public string this[string headerKey]
        {
            get
            {
                string value = null;
                // A null or empty key returns null without touching the dictionary. The lookup
                // uses the default case-sensitive comparer, so 'host' does not find 'Host'.
                if (!string.IsNullOrEmpty(headerKey))
                    _dictionary.TryGetValue(headerKey, out value);
                return value;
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
            JsonObject.ConvertJsonObjectToList(reader, ref _list);
            UpdateDictionary();
        }

        // IEquatable
        public bool Equals(HarHeaderContainer other)
        {
            // Uses the same ordered, element-by-element rule as the entry container. The
            // dictionary is not compared because it is derived from the list.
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
            // When the count is 0 or less, Clear has already emptied both collections, so no
            // rebuild is needed.
            if (0 < count)
            {
                RandomizeUtility.RandomizeList(ref _list, count, true);
                UpdateDictionary();
            }
        }

        public void Clear()
        {
            _list.Clear();
            _dictionary.Clear();
        }

        // appends the header info of every header to the provided StringBuilder
        public void AppendHeaderInfo(StringBuilder s)
        {
            foreach (var harHeader in _list)
            {
                s.Append(harHeader.HeaderInfo);
            }
        }

        /// <summary>
        /// Updates the list and the dictionary together, so no UpdateDictionary call is needed
        /// afterwards.
        /// </summary>
        public void Add(string name, string value)
        {
            HarHeader header = new HarHeader(name, value);
            _list.Add(header);
            // let the Value string be replaced if duplicate keys exist
            //
            _dictionary[name] = header.Value;
        }

        /// <summary>
        /// Rebuilds the dictionary from scratch in list order, so for duplicate names the last
        /// header wins: Accept: a then Accept: b leaves 'b'. A header with a null name makes the
        /// dictionary assignment throw.
        /// </summary>
        public void UpdateDictionary()
        {
            _dictionary.Clear();

            int count = _list.Count;
            HarHeader header;
            for (int index = 0; index < count; ++index)
            {
                header = _list[index];
                // let the Value string be replaced if duplicate keys exist
                //
                _dictionary[header.Name] = header.Value;
            }
        }

        // --------------------------------------------------
        // private members
        //
        // --------------------------------------------------

        // RANDOMIZE PARAMETERS ////////

        private static readonly RandomizeParameter RandomizeCount
            = new RandomizeParameter(RandomizeCountKey, 0L, 5L);

        // JSON Keys
        internal const string JsonParentKeyHeaderInfo = "hi";
        internal const string JsonParentKeyHeaderLinePool = "headerLinePool";
        internal const string JsonParentKeyHeaderPool = "headerPool";
        internal const string JsonParentKeyHeaderPoolIndex = "hpid";
        internal const string JsonParentKeyHeaders = "headers";
    }
}
