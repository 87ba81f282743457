/*
 * Keeps up to MaxScriptErrors distinct script error metrics in one map, keyed by each metric's Key
 * string, and counts a repeated key as a repeat instead of storing it again. Add and the JSON Read
 * fill the map and enforce the cap. The DictionaryScriptErrors setter replaces the map and hands
 * it to a reduce helper along with the cap. ScriptUrlErrorDictionary merges entries by Url,
 * ScriptHostErrorListDictionary groups those merged entries by URI authority, and
 * HostJsErrorCountDict sums occurrences per host. The same map is written in binary after the base
 * fields and in JSON as a two-element array of version and metric list, and it is also cloned,
 * compared, randomized and rendered as text or CSV.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [DataContract]
    [SuppressMessage("Microsoft.Naming", "CA1711")]
    public class SyntheticNodeScriptErrorDictionary : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeScriptErrorDictionary>, IJsonReaderWriter, IRandomize
    {
        #region fields/properties
        /// <summary>
        /// Reported by CurrentVersion and used as the fixed value when randomizing the version.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        /// <summary>
        /// The JSON form is exactly two elements, the version and the metric array, and Read checks
        /// this size before indexing.
        /// </summary>
        private const int JsonSizeV1 = 2;

        /// <summary>
        /// Add and the JSON Read refuse new keys once this many distinct keys are held; the setter
        /// passes it to ObjectUtility.ReduceDictionaryContents.
        /// </summary>
        public const int MaxScriptErrors = 16;
        /// <summary>
        /// Shared by every member below and starts empty, so Add and Read can insert without
        /// creating it first.
        /// </summary>
        private Dictionary<string, SyntheticNodeScriptErrorMetric> _dictionaryScriptErrors = new Dictionary<string, SyntheticNodeScriptErrorMetric>();
        public Dictionary<string, IEnumerable<SyntheticNodeScriptErrorMetric>> ScriptHostErrorListDictionary
        {
            get
            {
                // Works from the URL-merged copies, so repeat counts are already summed per URL
                // here, and null or empty input yields null rather than an empty map.
                Dictionary<string, SyntheticNodeScriptErrorMetric> dictionaryByUrl = ScriptUrlErrorDictionary;
                if (null == dictionaryByUrl || dictionaryByUrl.Count == 0)
                {
                    return null;
                }
                // Converts dictionaryScript into a dictionary of host with list of script errors under that host by algorithm below
                //     1) Create a dictionary with Uri as the key created from url string  (this eliminate duplicate)
                //     2) groups data by host
                   
                Dictionary<Uri, SyntheticNodeScriptErrorMetric> dictionaryByUri = new Dictionary<Uri, SyntheticNodeScriptErrorMetric>();
                // URLs that are not absolute fail TryCreate and are dropped; strings that parse to
                // equal Uri values keep only the last metric seen.
                Uri scriptUri = null;
                foreach (KeyValuePair<string, SyntheticNodeScriptErrorMetric> keyValuePair in dictionaryByUrl)
                {
                    if(Uri.TryCreate(keyValuePair.Key, UriKind.Absolute, out scriptUri))
                    {
                        dictionaryByUri[scriptUri] = keyValuePair.Value;
                    }
                }
                return dictionaryByUri.GroupBy(x => x.Key.Authority).ToDictionary(group => group.Key, group => group.Select(x => x.Value));
            }
        }
        // Returns a dictionary where key is url and value is script error metric. No duplicates.
        public Dictionary<string, SyntheticNodeScriptErrorMetric> ScriptUrlErrorDictionary
        {
            get
            {
                if (null == _dictionaryScriptErrors)
                {
                    return null;
                }
                // The first metric for a URL is cloned so that the later sums never change the
                // stored metrics; entries with a null or empty Url are skipped.
                Dictionary<string, SyntheticNodeScriptErrorMetric> urlToScriptErrorMap = new Dictionary<string, SyntheticNodeScriptErrorMetric>();
                foreach (KeyValuePair<string, SyntheticNodeScriptErrorMetric> keyValuePair in _dictionaryScriptErrors)
                {
                    string url = keyValuePair.Value.Url;
                    if (!string.IsNullOrEmpty(url))
                    {
                        SyntheticNodeScriptErrorMetric v = null;
                        if (urlToScriptErrorMap.TryGetValue(url, out v))
                        {
                            // Each further entry adds its own occurrences, which are its repeats
                            // plus one: entries for one URL with CountRepeats 0 and 2 give a clone
                            // with 0 + 3 = 3, meaning four occurrences.
                            v.CountRepeats += (byte)(keyValuePair.Value.CountRepeats + 1);
                        }
                        else
                        {
                            urlToScriptErrorMap[url] = (SyntheticNodeScriptErrorMetric)keyValuePair.Value.Clone();
                        }
                    }
                }
                return urlToScriptErrorMap;
            }
        }

        public byte CountScriptErrors
        {
            get
            {
                // Each entry counts once plus its repeats: entries with repeats 0 and 3 give 5,
                // and the total is clamped to 255 before the byte cast.
                int count = 0;
                foreach (KeyValuePair<string, SyntheticNodeScriptErrorMetric> keyValuePair in _dictionaryScriptErrors)
                {
                    count += 1 + keyValuePair.Value.CountRepeats;
                }
                return (byte)Math.Min(byte.MaxValue, count);
            }
        }
        public byte CountUniqueScriptErrors
        {
            // Counts distinct keys only, with repeats ignored.
            get { return (byte)_dictionaryScriptErrors.Count; }
        }

        [DataMember]
        [SuppressMessage("Microsoft.Usage", "CA2227")]
        public Dictionary<string, SyntheticNodeScriptErrorMetric> DictionaryScriptErrors
        {
            get { return _dictionaryScriptErrors; }
            // The assigned map is stored by reference, so later Add calls change the caller's
            // dictionary too.
            set
            {
                _dictionaryScriptErrors = value;
                ObjectUtility.ReduceDictionaryContents(MaxScriptErrors, _dictionaryScriptErrors);
            }
        }
        public Dictionary<string, short> HostJsErrorCountDict
        {
            get
            {
                var otherHostJsErrorCountDict = ScriptHostErrorListDictionary;
                if (otherHostJsErrorCountDict == null) return null;

                // Per host, sums repeats plus one for each metric, so a host whose metrics have
                // repeats 0 and 2 maps to 4.
                return otherHostJsErrorCountDict.ToDictionary(x => x.Key, x => (short)x.Value.Sum(v => v.CountRepeats + 1));
            }
        }
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Randomize draws the number of generated script errors using the bounds 1 and 7.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountScriptErrors = new RandomizeParameter(RandomizeCountScriptErrorsKey, 1, 7);
        private const int DefaultNumTopErrors = 5;

        #endregion

        #region constructors/destructors
        public SyntheticNodeScriptErrorDictionary()
            : base()
        {

        }
        #endregion

        #region methods
        #region public methods
        public const string RandomizeVersionKey = "SyntheticNodeScriptErrorDictionary.Version";
        public const string RandomizeCountScriptErrorsKey = "SyntheticNodeScriptErrorDictionary.CountScriptErrors";
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Empty when there are no errors; otherwise one metric per line, separated by CRLF.
            if (0 < CountScriptErrors)
            {
                foreach (KeyValuePair<string, SyntheticNodeScriptErrorMetric> keyValuePair in _dictionaryScriptErrors)
                {
                    if (0 < sb.Length)
                    {
                        sb.Append("\r\n");
                    }
                    sb.Append(keyValuePair.Value.ToString());
                }
            }
            return sb.ToString();
        }
        
        public override void Write(BinaryWriter writer)
        {
            // Base fields come first and the map after; Read must consume them in the same order.
            base.Write(writer);
            BinaryFileUtility.WriteDictionary1(writer, _dictionaryScriptErrors);
        }
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            BinaryFileUtility.ReadDictionary1(reader, _dictionaryScriptErrors);
        }
        public void Write(out JsonObject writer)
        {
            // The total including repeats is only a capacity hint; with no errors an empty
            // JsonObject is written, which Read treats as no errors.
            int countScriptErrors = CountScriptErrors;
            if (0 < countScriptErrors)
            {
                List<JsonObject> metricWriters = new List<JsonObject>(2);
                metricWriters.Add(new JsonObject((long)Version));
                List<JsonObject> listOfScriptErrors = new List<JsonObject>(countScriptErrors);
                JsonObject syntheticNodeScriptErrorMetricWriter = null;
                foreach (var syntheticNodeScriptErrorMetric in _dictionaryScriptErrors)
                {
                    syntheticNodeScriptErrorMetric.Value.Write(out syntheticNodeScriptErrorMetricWriter);
                    listOfScriptErrors.Add(syntheticNodeScriptErrorMetricWriter);
                }

                metricWriters.Add(new JsonObject(listOfScriptErrors));
                writer = new JsonObject(metricWriters);
            }
            else
            {
                writer = new JsonObject();
            }
        }

        public void Read(JsonObject reader)
        {
            
            // Cleared first, so a reader that holds no array leaves the map empty.
            _dictionaryScriptErrors.Clear();
            IList<JsonObject> metricList = reader.ArrayObject;
            if (metricList == null) return;
            int metricListIndex = 0;
            reader.ValidateArray(JsonSizeV1);
            
            Version =  (byte) metricList[metricListIndex++].IntegerObject;


            IList<JsonObject> listOfScriptErrors = metricList[metricListIndex++].ArrayObject;
            int size = listOfScriptErrors.Count;

            SyntheticNodeScriptErrorMetric syntheticNodeScriptErrorMetric = null;
            for (int i = 0; i < size; i++)
            {
                syntheticNodeScriptErrorMetric = new SyntheticNodeScriptErrorMetric();
                syntheticNodeScriptErrorMetric.Read(listOfScriptErrors[i]);
                // Once 16 entries are held, further metrics are dropped, even ones whose key is
                // already present; below the cap a duplicate key replaces the earlier metric
                // instead of counting a repeat as Add does.
                if (SyntheticNodeScriptErrorDictionary.MaxScriptErrors > _dictionaryScriptErrors.Count)
                {
                    _dictionaryScriptErrors[syntheticNodeScriptErrorMetric.Key.ToString()] = syntheticNodeScriptErrorMetric;
                }
            }
        }
        
        public override string GetMonitorContent(MonitorFormat format)
        {
            return MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dictionaryScriptErrors);
        }

        /// <summary>
        /// Make a copy with a clone of each script error
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {

            SyntheticNodeScriptErrorDictionary rv = new SyntheticNodeScriptErrorDictionary();

            foreach (KeyValuePair<string, SyntheticNodeScriptErrorMetric> keyValuePair in _dictionaryScriptErrors)
            {
                // Each metric is cloned, so changing a copy's counts leaves this instance
                // unchanged.
                rv._dictionaryScriptErrors.Add(keyValuePair.Key, (SyntheticNodeScriptErrorMetric)keyValuePair.Value.Clone());
            }
            return rv;
        }

        public bool Equals(SyntheticNodeScriptErrorDictionary other)
        {
            // Totals including repeats must match first; then every key here must exist in other
            // with an equal metric, so a subset with the same total compares unequal.
            bool rv = CountScriptErrors.Equals(other.CountScriptErrors);
            if (rv && 0 < CountScriptErrors)
            {
                SyntheticNodeScriptErrorMetric otherMetric;

                foreach (KeyValuePair<string, SyntheticNodeScriptErrorMetric> keyValuePair in _dictionaryScriptErrors)
                {
                    rv = other._dictionaryScriptErrors.TryGetValue(keyValuePair.Key, out otherMetric) &&
                            keyValuePair.Value.Equals(otherMetric);
                    if (!rv) break;
                }
            }
            return rv;
        }

        /// <summary>
        /// Randomize the number of script errors and content
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Sets the version first and then regenerates the map with a randomly drawn entry
            // count.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            RandomizeUtility.RandomizeDictionary(ref _dictionaryScriptErrors, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountScriptErrors));
        }

        public override void ValidateVersion()
        {
            base.ValidateVersion();
            // we cannot use all keys in script error metric as that does not include any index
            BinaryFileUtility.ValidateDictionaryValueOnlyVersion(_dictionaryScriptErrors);
        }

        public Dictionary<string, SyntheticNodeScriptErrorMetric> GetTopDictionaryScriptErrors(int topN = DefaultNumTopErrors)
        {
            // Ranks by repeats, highest first; ties keep the map's enumeration order because
            // OrderByDescending is stable, and a topN beyond the count returns every entry.
            return _dictionaryScriptErrors.OrderByDescending(x => x.Value.CountRepeats)
                                          .Take(topN)
                                          .ToDictionary(pair => pair.Key, pair => pair.Value);
        }
        /// <summary>
        /// Copy the content to another dictionary
        /// </summary>
        /// <param name="other"></param>
        public void Copy(SyntheticNodeScriptErrorDictionary other)
        {
            // Merges into other rather than replacing it: same keys are overwritten with clones,
            // other's remaining entries stay, and the size cap is not checked here.
            foreach (KeyValuePair<string, SyntheticNodeScriptErrorMetric> keyValuePair in _dictionaryScriptErrors)
            {
                other._dictionaryScriptErrors[keyValuePair.Key] = (SyntheticNodeScriptErrorMetric)keyValuePair.Value.Clone();
            }
        }
        
        
        [SuppressMessage("Microsoft.Design", "CA1024")]
        public string GetCsvOutput()
        {
            // Null rather than an empty string when there is nothing to report; otherwise one
            // header followed by each metric's CSV data.
            if (CountScriptErrors == 0)
            {
                return null;
            }

            StringBuilder sbCsv = new StringBuilder();
            
            sbCsv.Append(SyntheticNodeScriptErrorMetric.GetCsvHeader());
            foreach (KeyValuePair<string, SyntheticNodeScriptErrorMetric> keyValuePair in _dictionaryScriptErrors)
            {
                sbCsv.Append(keyValuePair.Value.GetCsvData());
            }
            return sbCsv.ToString();
        }
        
        public bool Add(SyntheticNodeScriptErrorMetric metric)
        {
            if (null == metric)
            {
                throw new ArgumentNullException("metric");
            }
            bool rv = true;

            SyntheticNodeScriptErrorMetric other;
            // A key already present only raises the stored metric's CountRepeats and returns true,
            // and the passed metric is discarded: adding the same key three times leaves one entry
            // with CountRepeats 2 and CountScriptErrors 3.
            if (!_dictionaryScriptErrors.TryGetValue(metric.Key.ToString(), out other))
            {
                if (MaxScriptErrors > _dictionaryScriptErrors.Count)
                {
                    _dictionaryScriptErrors.Add(metric.Key.ToString(), metric);
                }
                else
                {
                    // False tells the caller the metric was dropped because the cap was reached;
                    // the map is unchanged.
                    rv = false;
                }
            }
            else
            {
                other.CountRepeats++;
            }
            return rv;
        }

        public void Clear()
        {
            // Only the map is emptied, and Version keeps its value.
            _dictionaryScriptErrors.Clear();
        }

        #endregion public methods
        #endregion methods
    }

}
