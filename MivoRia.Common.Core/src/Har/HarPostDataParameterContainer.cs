/*
 * Holds an ordered list of HarPostDataParameter entries and exposes it for reading, editing, JSON
 * conversion, comparison and random filling. The copy constructor builds new parameter objects, so
 * the copy and its source can be changed independently. DataUrlEncoded joins each parameter's
 * encoded form in list order. Read and Randomize pass the list by reference to helper utilities,
 * which is why the field is not readonly. Equals compares element by element, so order matters.
 */
using System;
using System.Collections.Generic;
using System.Text;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.Har
{
    public class HarPostDataParameterContainer : IEquatable<HarPostDataParameterContainer>, IJsonReaderWriter, IRandomize
    {
        #region Public Fields

        /// <summary>
        /// Randomize passes the caller's parameter dictionary and the RandomizeCount default below
        /// to RandomizeUtility.RandomInt; this key identifies that count setting.
        /// </summary>
        public const string RandomizeCountKey = "HarPostParameterContainer.Count";

        #endregion Public Fields

        #region Internal Fields

        internal const string JsonParentKeyParams = "params";

        #endregion Internal Fields

        #region Private Fields

        /// <summary>
        /// Default count setting for Randomize, built with the bounds 0 and 4.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 0, 4);

        /// <summary>
        /// Not readonly because Read and Randomize hand it to helpers by ref, and they may swap in
        /// a different list instance; Data and the indexer then expose whatever list is current.
        /// </summary>
        private List<HarPostDataParameter> _list = new List<HarPostDataParameter>();

        #endregion Private Fields

        #region Public Constructors

        public HarPostDataParameterContainer()
        {
        }

        /// <summary>
        /// Appends a new HarPostDataParameter for each source entry rather than sharing the
        /// source's objects.
        /// </summary>
        public HarPostDataParameterContainer(HarPostDataParameterContainer copyFrom)
        {
            foreach (var item in copyFrom._list)
            {
                _list.Add(new HarPostDataParameter(item));
            }
        }

        #endregion Public Constructors

        #region Public Properties

        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        /// <summary>
        /// Returns the live list, so adding or removing through it changes Count, the indexer and
        /// DataUrlEncoded directly.
        /// </summary>
        public IList<HarPostDataParameter> Data
        {
            get
            {
                return _list;
            }
        }

        public string DataUrlEncoded
        {
            get
            {
                int count = _list.Count;
                // An empty container yields null, not an empty string, so callers must check for
                // null.
                string content = null;

                if (0 < count)
                {
                    var sb = new StringBuilder();

                    for (int katt = 0; katt < count; ++katt)
                    {
                        // The separator goes before every entry except the first. With encoded
                        // pairs "a=1" and "b=2", the loop builds "a=1&b=2".
                        if (0 < katt)
                        {
                            sb.Append("&");
                        }
                        sb.Append(_list[katt].NameValueUrlEncoded);
                    }
                    content = sb.ToString();
                }
                return content;
            }
        }

        #endregion Public Properties

        #region Public Indexers

        public HarPostDataParameter this[int index]
        {
            get
            {
                return _list[index];
            }
        }

        #endregion Public Indexers

        #region Public Methods

        /// <summary>
        /// Tests whether the speicifed instance is equal to this one.
        /// </summary>
        /// <param name="other">Other instance to be tested.</param>
        /// <returns>Whether the specified instance is equal to this one.</returns>
        public bool Equals(HarPostDataParameterContainer other)
        {
            // The counts must match first; the loop then stops at the first position whose
            // parameters differ. Equal sets in a different order compare unequal.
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

        /// <summary>
        /// Randomizes all this instance's members.
        /// </summary>
        /// <param name="parameters">Randomization parameters.</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clearing first means a drawn count of zero leaves the container empty rather than
            // keeping old entries.
            Clear();

            int count = RandomizeUtility.RandomInt(parameters, RandomizeCount);
            if (0 < count)
            {
                RandomizeUtility.RandomizeList(ref _list, count, true);
            }
        }

        #endregion Public Methods

        #region Clear Methods

        public void Clear()
        {
            _list.Clear();
        }

        #endregion Clear Methods


        #region IJsonWriter Methods

        /// <summary>
        /// Converts the specified <see cref="HarPostDataParameterContainer"/> instance to JSON format.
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
            JsonObject.ConvertJsonObjectToList(reader, ref _list);
        }

        #endregion IJsonReader Methods
    }
}
