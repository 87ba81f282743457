/*
 * Keeps per-host failure records in a dictionary keyed by each host's string form, and fills it
 * from waterfall metrics or from other instances. The public Update keeps only non-cancelled
 * errors, following redirects until one qualifies, then works out the host and hands the error
 * code to that host's item, creating the item the first time the host is seen. Merge, Clone and
 * the copy constructor clone the incoming items instead of storing them, so instances do not share
 * new items. The data can be written and read in binary, JSON array and JSON dictionary form, and
 * each Read must see what the matching Write produced.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    /// <summary>
    /// This class is a dictionary-like structure designed to store <see cref="HostFailureDataItem">HostFailureDataItems</see>.  This
    /// class can store hosts with failure as much as up to byte.MaxValue value.  The implementation, of course, cannotcontain
    /// byte.MaxValue, but it can contain that many other elements.
    /// </summary>
    [System.Serializable]
    [MivoRia.Common.Core.IO.CPDataContract(41)]
    [System.Runtime.Serialization.DataContract]
    public class HostFailureData :
        MivoRia.Common.Core.IO.BaseVersionedData,
        MivoRia.Common.Interfaces.Core.IBinaryReaderWriter,
        System.ICloneable,
        System.IEquatable<HostFailureData>,
        MivoRia.Common.Core.IO.IJsonReaderWriter,
        MivoRia.Common.Core.IO.IJsonReaderWriterDictionary,
        MivoRia.Common.Core.Randomize.IRandomize
    {
        /// <summary>
        /// Version number associated with this version.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// Class name of this class.
        /// </summary>
        public const string ClassName = "HostFailureData";

        /// <summary>
        /// Randomize key for version.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// Read by Randomize to choose the Version it assigns.
        /// </summary>
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeVersion =
            new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeVersionKey,
                CurrentVersionValue);

        /// <summary>
        /// Randomize key for the count of items.
        /// </summary>
        public const string RandomizeCountHostsKey = ClassName + ".CountHosts";

        /// <summary>
        /// Built with 1 and 10 and read by Randomize to pick how many hosts to generate.
        /// </summary>
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeCountHosts =
            new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeCountHostsKey,
                1, 10);

        /// <summary>
        /// Number of elements in the JSON array form: the version and then the dictionary.
        /// </summary>
        private const int JsonSize = 2;
        private const string JsonKeyHosts = "H";

        /// <summary>
        /// Member key used by the CPMember attribute on DictionaryHosts.
        /// </summary>
        private const byte ByteKeyHosts = 1;

        /// <summary>
        /// Keys are the host's string form, as produced by UrlCompact.ToString() or
        /// HostFailureDataItem.Key.ToString(), and values are that host's failure record.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, HostFailureDataItem> _dictionaryHosts;

        /// <summary>
        /// Returns the number of host failure error summaries.
        /// </summary>
        public byte CountHosts
        {
            get
            {
                // The dictionary count is cast to byte, matching the byte.MaxValue limit declared
                // on DictionaryHosts.
                return (byte)_dictionaryHosts.Count;
            }
        }
        /// <summary>
        /// Dictionary of <see cref="HostFailureDataItem">HostFailureDataItems</see>.
        /// </summary>
        [MivoRia.Common.Core.IO.CPMember(ByteKeyHosts, JsonKey = JsonKeyHosts,
            SerializeDictionaryValues = nameof(HostFailureDataItem.KeyString), Max = byte.MaxValue)]
        [System.Runtime.Serialization.DataMember]
        public System.Collections.Generic.Dictionary<string, HostFailureDataItem> DictionaryHosts
        {
            get
            {
                return _dictionaryHosts;
            }
            set
            {
                // A null value is ignored, so the field keeps the dictionary it already has and
                // the other methods can use it without null checks.
                if (value != null)
                {
                    _dictionaryHosts = value;
                }
            }
        }

        /// <inheritdoc/>
        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        /// <summary>
        /// Standard Constructor.
        /// </summary>
        public HostFailureData()
        {
            _dictionaryHosts = new System.Collections.Generic.Dictionary<string, HostFailureDataItem>();
        }

        /// <summary>
        /// Clone copy Constructor
        /// </summary>
        /// <param name="copyFrom">Data to copy from</param>
        public HostFailureData(HostFailureData copyFrom)
        {
            // The capacity is sized from the source count plus one.
            _dictionaryHosts = new System.Collections.Generic.Dictionary<string, HostFailureDataItem>(1 + copyFrom.CountHosts);
            HostFailureDataItem value;

            foreach (System.Collections.Generic.KeyValuePair<string, HostFailureDataItem> kvp in copyFrom._dictionaryHosts)
            {
                value = kvp.Value;
                // Each entry is stored under the item's own Key.ToString() instead of the source
                // key, and the item is cloned so later changes to either instance do not reach the
                // other.
                _dictionaryHosts.Add(value.Key.ToString(), (HostFailureDataItem)value.Clone());
            }
        }

        /// <inheritdoc/>
        public object Clone()
        {
            return new HostFailureData(this);
        }

        /// <inheritdoc/>
        public bool Equals(HostFailureData other)
        {
            // Counts are compared first. Once they match, every key of this instance must be
            // present in the other with an equal item, so dictionary order does not matter and two
            // empty instances are equal.
            bool bResult = CountHosts.Equals(other.CountHosts);
            if (bResult)
            {
                HostFailureDataItem otherValue;

                foreach (System.Collections.Generic.KeyValuePair<string, HostFailureDataItem> kvp in _dictionaryHosts)
                {
                    bResult = other._dictionaryHosts.TryGetValue(kvp.Key, out otherValue) && kvp.Value.Equals(otherValue);
                    if (!bResult)
                    {
                        break;
                    }
                }
            }
            return bResult;
        }

        /// <inheritdoc/>
        public override void Write(System.IO.BinaryWriter writer)
        {
            // The dictionary is followed by an end-of-record marker. Read consumes them in the
            // same order.
            MivoRia.Common.Core.IO.BinaryFileUtility.WriteDictionary1(writer, _dictionaryHosts);
            MivoRia.Common.Core.IO.BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <inheritdoc/>
        public override void Read(System.IO.BinaryReader reader)
        {
            // The field is passed by ref, so the reader fills or replaces this instance's
            // dictionary before the end-of-record marker is checked.
            MivoRia.Common.Core.IO.BinaryFileUtility.ReadDictionary1(reader, ref _dictionaryHosts);
            MivoRia.Common.Core.IO.BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <inheritdoc/>
        public void Write(out MivoRia.Common.Core.IO.JsonObject writer)
        {
            System.Collections.Generic.List<MivoRia.Common.Core.IO.JsonObject> elements = new System.Collections.Generic.List<MivoRia.Common.Core.IO.JsonObject>(JsonSize);

            // Element 0 holds the version as an integer and element 1 holds the dictionary, which
            // is the order Read expects.
            elements.Add(new MivoRia.Common.Core.IO.JsonObject(System.Convert.ToInt64(Version)));
            elements.Add(MivoRia.Common.Core.IO.JsonObject.ConvertDictionaryToJsonObject(_dictionaryHosts));

            writer = new MivoRia.Common.Core.IO.JsonObject(elements);
        }

        /// <inheritdoc/>
        public void Read(MivoRia.Common.Core.IO.JsonObject reader)
        {
            // The array shape is checked against JsonSize before the elements are indexed by
            // position.
            reader.ValidateArray(JsonSize);
            System.Collections.Generic.IList<MivoRia.Common.Core.IO.JsonObject> elements = reader.ArrayObject;

            int index = 0;
            // The post-increment walks the elements in the order Write added them.
            Version = (byte)elements[index++].IntegerObject;
            MivoRia.Common.Core.IO.JsonObject.ConvertJsonObjectToDictionary(elements[index++], ref _dictionaryHosts);
        }

        /// <inheritdoc/>
        public override void Write(System.Collections.Generic.IDictionary<string, MivoRia.Common.Core.IO.JsonObject> writer)
        {
            // Base fields are written first and the hosts follow under key "H". Read mirrors this
            // order.
            base.Write(writer);
            MivoRia.Common.Core.IO.JsonSerializationBuilder jsonObject = new MivoRia.Common.Core.IO.JsonSerializationBuilder(writer);
            jsonObject.AddEntry(JsonKeyHosts, _dictionaryHosts);
        }

        /// <inheritdoc/>
        public override void Read(System.Collections.Generic.IDictionary<string, MivoRia.Common.Core.IO.JsonObject> reader)
        {
            base.Read(reader);
            MivoRia.Common.Core.IO.JsonDeserializer jsonObject = new MivoRia.Common.Core.IO.JsonDeserializer(reader);
            // The dictionary is produced through an out parameter, so the field takes whatever
            // dictionary the deserializer gives back for key "H".
            jsonObject.GetDictionaryWithObjects(JsonKeyHosts, out _dictionaryHosts);
        }

        /// <inheritdoc/>
        public override string GetMonitorContent(MivoRia.Common.Interfaces.Core.MonitorFormat format)
        {
            // The monitor text is built by a shared helper that adds a header and footer around
            // the host entries.
            return MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorHeaderContentFooter<string, HostFailureDataItem>(format, _dictionaryHosts);
        }

        /// <inheritdoc/>
        public void Randomize(System.Collections.Generic.IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
        {
            Version = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // Existing entries are cleared so the result holds only the generated hosts.
            _dictionaryHosts.Clear();

            byte count = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeCountHosts);
            for (int loop = 0; loop < count; ++loop)
            {
                // Each generated host gets its own randomized domain, and the item built from that
                // domain is then randomized as well.
                UrlCompact domain = new UrlCompact();
                domain.Randomize(parameters);

                HostFailureDataItem hostData = new HostFailureDataItem(domain);
                hostData.Randomize(parameters);

                // Entries are assigned through the indexer, so when two generated items share a
                // key the later one replaces the earlier one. The final count can therefore be
                // lower than the number drawn.
                _dictionaryHosts[hostData.Key.ToString()] = hostData;
            }
        }

        /// <inheritdoc/>
        public override void ValidateVersion()
        {
            base.ValidateVersion();
            // After the base check, the versions of the stored items are validated as well.
            MivoRia.Common.Core.IO.BinaryFileUtility.ValidateDictionaryValueOnlyVersion(_dictionaryHosts);
        }

        /// <summary>
        /// Returns the <see cref="HostFailureDataItem">host</see> that has the most recorded failures.
        /// </summary>
        /// <param name="worstHostFailureDataItem">The <see cref="HostFailureDataItem">host</see> with the most recorded failures.</param>
        /// <returns>true, if a host with failures is found.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1021")]
        public bool GetHostWithMostFailures(out HostFailureDataItem worstHostFailureDataItem)
        {
            int worstCount = 0;
            int curCount = 0;
            worstHostFailureDataItem = null;

            // With an empty dictionary the loop is skipped, the out value stays null and the
            // method returns false.
            if (0 < _dictionaryHosts.Count)
            {
                HostFailureDataItem temp;

                foreach (System.Collections.Generic.KeyValuePair<string, HostFailureDataItem> kvp in _dictionaryHosts)
                {
                    temp = kvp.Value;
                    curCount = temp.GetTotalErrorCount();
                    // The comparison is strict and starts from zero, so hosts whose total error
                    // count is 0 are never picked. On a tie the first one enumerated wins: for
                    // totals 3, 5, 5 the first item with 5 is returned.
                    if (curCount > worstCount)
                    {
                        worstHostFailureDataItem = temp;
                        worstCount = curCount;
                    }
                }
            }
            return (worstHostFailureDataItem != null);
        }

        /// <summary>
        /// Removes all <see cref="HostFailureDataItem">HostFailureDataItems</see> recorded.
        /// </summary>
        public void Clear()
        {
            _dictionaryHosts.Clear();
        }

        /// <summary>
        /// Merges all failures of the specified <paramref name="hostFailures">record</paramref> to this instance.
        /// </summary>
        /// <param name="hostFailures">The record containing failures.</param>
        public void Merge(HostFailureData hostFailures)
        {
            HostFailureDataItem key;

            // Keys are taken from the source dictionary as they are, and they are matched against
            // this instance's keys.
            foreach (System.Collections.Generic.KeyValuePair<string, HostFailureDataItem> kvp in hostFailures._dictionaryHosts)
            {
                if (!_dictionaryHosts.TryGetValue(kvp.Key, out key))
                {
                    // A host that is not yet present is added as a clone, so this instance does
                    // not hold the source's item.
                    _dictionaryHosts.Add(kvp.Key, (HostFailureDataItem)kvp.Value.Clone());
                }
                else
                {
                    // A host that is already present has the source failures folded into its
                    // existing item.
                    key.Merge(kvp.Value);
                }
            }
        }

        /// <summary>
        /// Update the records with the specified <see cref="MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeWaterfallMetric">metric</see>.
        /// </summary>
        /// <param name="metric">Metric containing the information.</param>
        public void Update(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeWaterfallMetric metric)
        {
            // A metric that is not a non-cancelled error is not recorded. Its redirect metric, if
            // any, is checked recursively instead, so the first qualifying metric along the
            // redirect chain is the one recorded.
            if (!MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeWaterfallMetric.IsErrorNonCancelled(metric))
            {
                metric = metric.MetricRedirect;
                if (metric != null)
                {
                    Update(metric);
                }
                return;
            }

            // The metric's Domain is used when set. Otherwise the domain is parsed from the scheme
            // and authority of the metric's URL.
            UrlCompact domain = metric.Domain;
            if (domain == null)
            {
                domain = new UrlCompact();
                if (!domain.Parse(metric.UrlCompactObject.SchemeAuthority))
                {
                    // If parsing fails, the domain is set back to null and the metric is not
                    // recorded.
                    domain = null;
                }
            }

            if (domain != null)
            {
                // ignoreCheck is true because the error check has already passed above.
                Update(domain, metric, true);
            }
        }

        /// <summary>
        /// Records one error code against the host's string key, creating the host's item the first
        /// time the key is seen.
        /// </summary>
        private void Update(UrlCompact domain, MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeWaterfallMetric metric, bool ignoreCheck = false)
        {
            // When ignoreCheck is false, metrics that are not non-cancelled errors are left out
            // here as well.
            if (!ignoreCheck && !MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeWaterfallMetric.IsErrorNonCancelled(metric))
            {
                return;
            }

            HostFailureDataItem add;
            string key = domain.ToString();
            ushort error = metric.ErrorCode;

            if (!_dictionaryHosts.TryGetValue(key, out add))
            {
                add = new HostFailureDataItem(domain);
                _dictionaryHosts.Add(key, add);
            }

            // The error code goes into the host's item, whether that item was just created or
            // already present.
            add.Add(error);
        }
    }
}
