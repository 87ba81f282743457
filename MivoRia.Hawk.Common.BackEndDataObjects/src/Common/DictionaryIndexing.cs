/*
 * Keeps two lookup structures for waterfall data. NameToIndexData gives each distinct name a
 * 1-based ushort index as names are added. It persists only the name-to-index map in its versioned
 * binary record, and rebuilds the reverse index-to-name map lazily whenever GetNameByIndex finds
 * it stale. ExternalHostData collects the distinct hosts reached by metrics, keyed by scheme and
 * authority or by authority alone, and can follow each metric's redirect chain, counting only
 * hosts it had not seen before.
 */
#region Using directives


using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using ProtoBuf;

#endregion Using directives


namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    [Serializable]
    public class NameToIndexData : BaseVersionedData, ICloneable, IEquatable<NameToIndexData>, IRandomize
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "NameToIndexData";
        private static readonly RandomizeParameter RandomizeVersion = new(RandomizeVersionKey, CurrentVersionValue);
        public const string RandomizeVersionKey = "NameToIndexData.Version";
        /// <summary>
        /// Randomize draws the number of names through this parameter, built with the bounds 0 and
        /// 10.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountNames = new(RandomizeCountNamesKey, 0, 10);
        public const string RandomizeCountNamesKey = "NameToIndexData.CountNames";
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.Mixed, 8, 32);
        public const string RandomizeNameKey = "NameToIndexData.Name";
        /// <summary>
        /// Once this many names exist, AddName refuses new ones, so it assigns indices from 1 to
        /// 65535 and never 0.
        /// </summary>
        private const ushort MaxNames = (ushort) ushort.MaxValue;

        /// <summary>
        /// Primary map and the only one serialized, compared or copied; it stays null rather than
        /// empty while there are no names.
        /// </summary>
        private Dictionary<string, ushort> _dictionaryNameToIndex;
        /// <summary>
        /// False whenever _dictionaryIndexToName may be out of date; construction, Clear and
        /// AddName leave it false so the next GetNameByIndex rebuilds the reverse map.
        /// </summary>
        private bool _hasPopulatedIndexToName;
        private Dictionary<ushort, string> _dictionaryIndexToName;

        public ushort CountNames {
            get => (ushort) ((_dictionaryNameToIndex != null) ? _dictionaryNameToIndex.Count : 0);
        }

        public override byte CurrentVersion {
            get => CurrentVersionValue;
        }

        public NameToIndexData()
        { }

        public NameToIndexData(NameToIndexData copyFrom) : base(copyFrom) {
            // Copies only the name-to-index pairs; the reverse map and its flag start unset, so
            // the copy builds its own on first lookup.
            if (0 < copyFrom.CountNames) {
                _dictionaryNameToIndex = new Dictionary<string, ushort>(1 + (2 * copyFrom._dictionaryNameToIndex.Count));
                foreach (KeyValuePair<string, ushort> lPair in copyFrom._dictionaryNameToIndex)
                    _dictionaryNameToIndex[lPair.Key] = lPair.Value;
            }
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
        }

        public virtual object Clone()
        {
            return (new NameToIndexData(this));
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            ushort lCountNames = CountNames;

            // Layout: the count as a ushort, then each name as a variable-length string followed
            // by its ushort index, then the end-of-record marker; Read consumes the same sequence.
            writer.Write(lCountNames);
            if (0 < lCountNames)
                foreach (var lPair in _dictionaryNameToIndex) {
                    BinaryFileUtility.WriteVarString1(writer, lPair.Key);
                    writer.Write(lPair.Value);
                }
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            ushort lCountNames;
            string lName = null;

            base.Read(reader);
            lCountNames = reader.ReadUInt16();
            // Clear drops the old maps and marks the reverse map stale before the new pairs load;
            // if the stream repeats a name, the later index replaces the earlier one.
            Clear();
            if (0 < lCountNames) {
                _dictionaryNameToIndex = new Dictionary<string, ushort>(1 + (2 * lCountNames));
                for (ushort lIndex = 0; lIndex < lCountNames; lIndex++) {
                    ushort lNameIndex;

                    BinaryFileUtility.ReadVarString1(reader, ref lName);
                    lNameIndex = reader.ReadUInt16();
                    _dictionaryNameToIndex[lName] = lNameIndex;
                }
            }
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public virtual void Clear()
        {
            _dictionaryIndexToName = null;
            _dictionaryNameToIndex = null;
            _hasPopulatedIndexToName = false;
        }

        public bool Equals(NameToIndexData other)
        {
            if (other == null)
                return (false);

            ushort lThisCountNames = this.CountNames;
            var lReturnValue = base.Equals(other) && lThisCountNames.Equals(other.CountNames);

            // With equal counts and unique dictionary keys, finding every own pair with the same
            // index in other proves the maps match; the reverse maps are not compared.
            if (lReturnValue && (0 < lThisCountNames)) {
                foreach (KeyValuePair<string, ushort> lPair in _dictionaryNameToIndex) {
                    ushort lOtherValue;

                    lReturnValue = other._dictionaryNameToIndex.TryGetValue(lPair.Key, out lOtherValue) && lOtherValue.Equals(lPair.Value);
                    if (!lReturnValue)
                        break;
                }
            }

            return (lReturnValue);
        }

        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            this.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            var lCountNames = RandomizeUtility.RandomUShort(parameters, RandomizeCountNames);

            if (0 < lCountNames) {
                // Indices follow draw order starting at 1, and a repeated random name overwrites
                // its entry, so drawing A, B, A gives A=3 and B=2 with CountNames 2.
                _dictionaryNameToIndex = new Dictionary<string, ushort>(1 + (2 * lCountNames));
                for (ushort lIndex = 0; lIndex < lCountNames; lIndex++) {
                    var lName = RandomizeUtility.RandomString(parameters, RandomizeName);

                    _dictionaryNameToIndex[lName] = (ushort) (lIndex + 1);
                }
            }
        }

        public string GetNameByIndex(ushort index)
        {
            string lReturnValue = null;

            // The reverse map is built on first use and again after AddName adds a name.
            if (!_hasPopulatedIndexToName)
                PopulateIndexToNameDictionary();
            if (_dictionaryIndexToName != null)
                _dictionaryIndexToName.TryGetValue(index, out lReturnValue);
            return (lReturnValue);
        }

        public ushort? AddName(string name)
        {
            ushort? lReturnValue = null;

            // Null or empty names return null. A known name returns its existing index; a new one
            // gets Count + 1, so adding a, b and then a again yields 1, 2, 1. At 65535 names a new
            // name returns null and nothing is added.
            if (!string.IsNullOrEmpty(name))
                if (_dictionaryNameToIndex != null) {
                    ushort lNameIndex;

                    if (_dictionaryNameToIndex.TryGetValue(name, out lNameIndex))
                        lReturnValue = lNameIndex;
                    else if (_dictionaryNameToIndex.Count < MaxNames) {
                        lReturnValue = (ushort) (_dictionaryNameToIndex.Count + 1);
                        _dictionaryNameToIndex[name] = lReturnValue.Value;
                        _hasPopulatedIndexToName = false;
                    }
                } else {
                    lReturnValue = 1;
                    _dictionaryNameToIndex = new Dictionary<string, ushort>(31);
                    _dictionaryNameToIndex[name] = lReturnValue.Value;
                    _hasPopulatedIndexToName = false;
                }
            return (lReturnValue);
        }

        public void PopulateIndexToNameDictionary()
        {
            ushort lCountNames = CountNames;

            // Sets the flag even when there are no names; the reverse map then stays null and
            // lookups return null until a name is added.
            _hasPopulatedIndexToName = true;
            if (0 < lCountNames) {
                _dictionaryIndexToName = new Dictionary<ushort, string>(1 + (2 * lCountNames));
                foreach (KeyValuePair<string, ushort> lPair in _dictionaryNameToIndex)
                    _dictionaryIndexToName[lPair.Value] = lPair.Key;
            } else
                _dictionaryIndexToName = null;
        }
    }

    public class ExternalHostData
    {
        #region Class Member Variables

        /// <summary>
        /// Used as a set: each value is true and only the presence of a key matters.
        /// </summary>
        private Dictionary<string, bool> _dictionaryHosts = new();
        private bool _ignoreRedirections;
        private bool _ignoreScheme;

        #endregion Class Member Variables

        #region Public Properties

        public int CountHosts => _dictionaryHosts.Count;

        public bool IgnoreRedirections {
            get => _ignoreRedirections;
            set => _ignoreRedirections = value;
        }

        public bool IgnoreScheme {
            get => _ignoreScheme;
            set => _ignoreScheme = value;
        }

        #endregion Public Properties

        #region Constructor Interfaces

        public ExternalHostData()
        { }

        public ExternalHostData(bool ignoreScheme, bool ignoreRedirections)
        {
            _ignoreScheme = ignoreScheme;
            _ignoreRedirections = ignoreRedirections;
        }

        /// <summary>
        /// Adds while both flags are still false, so the scheme is part of each key and the whole
        /// redirect chain is followed.
        /// </summary>
        public ExternalHostData(SyntheticNodeWaterfallMetric metric)
        {
            Add(metric);
        }

        #endregion Constructor Interfaces

        #region Public Members

        public bool Add(string host)
        {
            var lExists = false;
            // Returns true only when the host was not already present; a null host makes the
            // dictionary throw.
            var lReturnValue = !_dictionaryHosts.TryGetValue(host, out lExists);

            if (lReturnValue)
                _dictionaryHosts.Add(host, true);
            return (lReturnValue);
        }

        public int Add(SyntheticNodeWaterfallMetric metric)
        {
            int lCountAdded = 0;

            SyntheticNodeWaterfallMetric lRedirect = metric.MetricRedirect;
            // Prefers the metric's Domain and falls back to its own URL; a null authority is
            // stored as the empty string so the key is never null.
            UrlCompact lDomain = (metric.Domain != null) ? metric.Domain : metric.UrlCompactObject;
            string lValue = !_ignoreScheme ? lDomain.SchemeAuthority : lDomain.Authority;

            if (null == lValue)
                lValue = "";
            if (Add(lValue))
                lCountAdded++;
            // Recurses through MetricRedirect and adds the count from each hop, so if a metric's
            // host is new and its redirect's host was already recorded, the result is 1.
            if (!_ignoreRedirections && (null != lRedirect))
                lCountAdded += Add(lRedirect);
            return (lCountAdded);
        }

        public void Clear()
        {
            _dictionaryHosts.Clear();
        }
        #endregion Public Members
    }
}
