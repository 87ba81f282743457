/*
 * Tracks failures per host by keeping one HostFailureDataItem per host key, where each item
 * accumulates error codes. Update feeds it from synthetic waterfall metrics, Merge folds in
 * another instance, and GetHostWithMostFailures picks the worst host by total error count. The
 * same dictionary is written as binary, as a positional JSON array, or as a keyed JSON dictionary,
 * and can be filled with random data for tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Data;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.FileSystem;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    /// <summary>
    /// HostFailureData
    /// </summary>
    [CPDataContract(41)]
    [DataContract]
    [Serializable]
    public class HostFailureData : BaseVersionedData, ICloneable, IJsonReaderWriter, IJsonReaderWriterDictionary, IRandomize, IEquatable<HostFailureData>
    {
        #region Public constants.

        public const byte CurrentVersionValue = 1;

        // Used for JSON...
        public const string ClassName = nameof(HostFailureData);

        /// <summary>
        /// Lookup keys for overriding the randomized version and host count through the parameters
        /// passed to Randomize.
        /// </summary>
        public const string RandomizeVersionKey = @"HostFailureData.Version";
        public const string RandomizeCountHostsKey = @"HostFailureData.CountHosts";

        #endregion Public constants.

        #region Public methods.

        public HostFailureData()
        {
            _dictionaryHosts = new Dictionary<string, HostFailureDataItem>();
        }

        /// <summary>
        /// Deep copy: each item is cloned and re-keyed by its own Key.ToString() rather than by the
        /// source dictionary key.
        /// </summary>
        public HostFailureData(HostFailureData copyFrom)
        {
            _dictionaryHosts = new Dictionary<string, HostFailureDataItem>(copyFrom.CountHosts + 1);

            HostFailureDataItem item;
            foreach (KeyValuePair<string, HostFailureDataItem> pair in copyFrom._dictionaryHosts)
            {
                item = pair.Value;
                _dictionaryHosts.Add(item.Key.ToString(), (HostFailureDataItem)item.Clone());
            }
        }

        public object Clone()
        {
            return new HostFailureData(this);
        }

        /// <summary>
        /// Counts are compared first, so checking that every key here exists in the other instance
        /// with an equal item is enough to prove the two key sets match. The loop stops at the
        /// first mismatch.
        /// </summary>
        public bool Equals(HostFailureData other)
        {
            bool same = CountHosts.Equals(other.CountHosts);

            if (same == true)
            {
                foreach (KeyValuePair<string, HostFailureDataItem> pair in _dictionaryHosts)
                {
                    same = other._dictionaryHosts.TryGetValue(pair.Key, out HostFailureDataItem item) && pair.Value.Equals(item);

                    if (same == false)
                    {
                        break;
                    }
                }
            }

            return same;
        }

        #endregion Public methods.

        #region Public fields and properties.

        /// <summary>
        /// The byte cast keeps only the low eight bits, so the value matches the real count only up
        /// to 255, the Max declared on the serialized dictionary.
        /// </summary>
        public byte CountHosts => (byte)_dictionaryHosts.Count;

        [DataMember]
        [CPMember(1, JsonKey = JsonKeyHosts, SerializeDictionaryValues = "KeyString", Max = 255)]
        public Dictionary<string, HostFailureDataItem> DictionaryHosts
        {
            get
            {
                return _dictionaryHosts;
            }

            set
            {
                // A null assignment is ignored, so the field cannot become null through this
                // setter.
                if (value != null)
                    _dictionaryHosts = value;
            }
        }

        public override byte CurrentVersion => CurrentVersionValue;

        #endregion Public fields and properties.

        #region Public methods.

        public override void Write(System.IO.BinaryWriter writer)
        {
            // Binary layout is the dictionary followed by an end-of-record marker, and Read
            // consumes them in the same order.
            writer.WriteDictionary1(_dictionaryHosts);
            writer.WriteEndOfRecord();
        }

        public override void Read(System.IO.BinaryReader reader)
        {
            reader.ReadDictionary1(_dictionaryHosts);
            reader.ReadEndOfRecord();
        }

        #endregion Public methods.

        #region Public json methods.

        // Json:
        private const int JsonSize = 2;

        private const string JsonKeyHosts = "H";

        // Byte (Binary):
        private const byte ByteKeyHosts = 0x01;

        /// <summary>
        /// Positional JSON form: element 0 holds the version as a number and element 1 holds the
        /// hosts dictionary. The two-element size matches JsonSize.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            List<JsonObject> outer = new List<JsonObject>(JsonSize);
            outer.Add(new JsonObject((long)Version));
            outer.Add(JsonObject.ConvertDictionaryToJsonObject(_dictionaryHosts));
            writer = new JsonObject(outer);
        }

        public void Read(JsonObject reader)
        {
            // Elements are read by index in the same order Write added them.
            reader.ValidateArray(JsonSize);
            IList<JsonObject> outer = reader.ArrayObject;
            int index = 0;
            Version = (byte)outer[index++].IntegerObject;
            JsonObject.ConvertJsonObjectToDictionary(outer[index++], ref _dictionaryHosts);
        }

        /// <summary>
        /// Keyed JSON form: the base entries are written first, then the hosts go under "H".
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);
            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
            builder.AddEntry(JsonKeyHosts, _dictionaryHosts);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);
            JsonDeserializer deserializer = new JsonDeserializer(reader);
            deserializer.GetDictionaryWithObjects(JsonKeyHosts, out _dictionaryHosts);
        }

        #endregion Public json methods.

        #region Public monitor methods.

        /// <summary>
        /// Gets the monitor content.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns></returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            return MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dictionaryHosts);
        }

        #endregion Public monitor methods.

        #region Public methods.

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version parameter is built with CurrentVersionValue.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion); // Should always be current version.
            _dictionaryHosts.Clear();

            byte countHosts = RandomizeUtility.RandomByte(parameters, RandomizeCountHosts);

            UrlCompact host;
            HostFailureDataItem hostFailureDataItem;

            // Hosts are stored through the indexer, so a repeated random host overwrites the
            // earlier entry. The final count can therefore be lower than the drawn countHosts,
            // which is bounded by 1 and 10.
            for (int i = 0; i < countHosts; i++)
            {
                host = new UrlCompact();
                host.Randomize(parameters);
                hostFailureDataItem = new HostFailureDataItem(host);
                hostFailureDataItem.Randomize(parameters);
                _dictionaryHosts[hostFailureDataItem.Key.ToString()] = hostFailureDataItem;
            }
        }

        /// <summary>
        /// Validations the version.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();
            _dictionaryHosts.ValidateDictionaryValueOnlyVersion();
        }

        /// <summary>
        /// Makes a single pass over the hosts. The strict comparison keeps the first host met among
        /// ties, and a host whose total is 0 is never chosen. For totals 3, 5, 5 the first 5 wins.
        /// The method returns false when the dictionary is empty or every total is 0.
        /// </summary>
        public bool GetHostWithMostFailures(out HostFailureDataItem worstHostFailureDataItem)
        {
            int worstCount = 0;
            int runningCount = 0;
            worstHostFailureDataItem = null;

            if (0 < _dictionaryHosts.Count)
            {
                // This approach is faster than using reflection based on https://stackoverflow.com/questions/3702784/c-sharp-ordering-a-dictionary-by-value
                // Where one creates ordered list of key value pairs, and continually overwrites them, the last one being the most correct, sort of.
                // Based on some profiling, that approach takes twice as long due to the creation of the ordered list.

                HostFailureDataItem item;

                foreach (KeyValuePair<string, HostFailureDataItem> hostKeyValuePair in _dictionaryHosts)
                {
                    item = hostKeyValuePair.Value;
                    runningCount = item.GetTotalErrorCount();

                    if (runningCount > worstCount)
                    {
                        worstHostFailureDataItem = item;
                        worstCount = runningCount;
                    }
                }
            }

            return worstHostFailureDataItem != null;
        }

        #endregion Public methods.

        #region Public methods for host dictionary.

        public void Clear()
        {
            _dictionaryHosts.Clear();
        }

        public void Merge(HostFailureData hostFailures)
        {
            HostFailureDataItem hostFailureData;

            foreach (KeyValuePair<string, HostFailureDataItem> keyValuePair in hostFailures._dictionaryHosts)
            {
                // A host missing here gets a clone so the two instances do not share an item; an
                // existing host merges the incoming counts into its item.
                if (_dictionaryHosts.TryGetValue(keyValuePair.Key, out hostFailureData) == false)
                    _dictionaryHosts.Add(keyValuePair.Key, (HostFailureDataItem)keyValuePair.Value.Clone());
                else
                    hostFailureData.Merge(keyValuePair.Value);
            }
        }

        /// <summary>
        /// Only non-cancelled error metrics are counted. A metric without a Domain has its host
        /// parsed from the scheme and authority of its URL, and it is skipped if parsing fails. A
        /// non-error metric passes on to its redirect, and recursion stops at the first error. For
        /// example, in the chain A (ok) then B (error) then C (error), only B is recorded.
        /// </summary>
        public void Update(SyntheticNodeWaterfallMetric metric)
        {
            if (SyntheticNodeWaterfallMetric.IsErrorNonCancelled(metric) == true)
            {
                UrlCompact host = metric.Domain;

                if (host == null)
                {
                    host = new UrlCompact();
                    if (host.Parse(metric.UrlCompactObject.SchemeAuthority) == false)
                        host = null;
                }

                if (host != null)
                    Update(host, metric, true);
            }
            else
            {
                // Recurse through redirects.
                metric = metric.MetricRedirect;

                if (metric != null)
                    Update(metric);
            }
        }

        /// <summary>
        /// Updates the specified metric.
        /// </summary>
        /// <param name="domain">The domain.</param>
        /// <param name="ignoreCheck">if set to <c>true</c> [ignore check].</param>
        private void Update(UrlCompact domain, SyntheticNodeWaterfallMetric metric, bool ignoreCheck = false)
        {
            // Callers that have not checked the metric themselves get the non-cancelled error test
            // here.
            if ((ignoreCheck == false) && (SyntheticNodeWaterfallMetric.IsErrorNonCancelled(metric) == false))
                return;

            HostFailureDataItem hostFailureDataItem;
            string key = domain.ToString();
            ushort errorCode = metric.ErrorCode;

            // The first error for a host creates its item under the domain's string form. Every
            // call then adds the metric's error code to that item.
            if (_dictionaryHosts.TryGetValue(key, out hostFailureDataItem) == false)
            {
                hostFailureDataItem = new HostFailureDataItem(domain);
                _dictionaryHosts.Add(key, hostFailureDataItem);
            }

            hostFailureDataItem.Add(errorCode);
        }

        #endregion Public methods for host dictionary.

        #region Private fields and properties.

        private Dictionary<string, HostFailureDataItem> _dictionaryHosts;

        /// <summary>
        /// The randomize defaults are the current version and a host count bounded by 1 and 10.
        /// These apply unless the matching keys appear in the parameters.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeCountHosts = new RandomizeParameter(RandomizeCountHostsKey, 1, 10);

        #endregion Private fields and properties.
    }
}
