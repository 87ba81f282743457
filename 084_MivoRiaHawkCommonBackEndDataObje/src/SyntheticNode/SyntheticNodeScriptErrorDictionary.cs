using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Synthetics Node Script Error Dictionary for a single Synthetic Node test sample for a single URL
    /// </summary>
    [Serializable]
    [DataContract]
    public class SyntheticNodeScriptErrorDictionary : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeScriptErrorDictionary>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize
    {
        #region Constants and Fields

        public const byte CurrentVersionValue = 1;

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
        public const string RandomizeVersionKey = "SyntheticNodeScriptErrorDictionary.Version";

        private static readonly RandomizeParameter RandomizeCountScriptErrors = new RandomizeParameter(RandomizeCountScriptErrorsKey, 1, 7);
        public const string RandomizeCountScriptErrorsKey = "SyntheticNodeScriptErrorDictionary.CountScriptErrors";

        private const int JsonSizeV1 = 2;

        private const int DefaultNumTopErrors = 5;

        /// <summary>
        /// Per-host error counts, grouping errors by Uri.Authority and excluding repeats
        /// Grouping by Uri.Authority groups together links which use different Uri.Scheme (http vs https)
        /// and do not have port numbers
        /// Excluding repeats: 
        /// since error count per script-url is 256 as a maximum, a repeat counts as +1 count instead of
        /// the potential +256 count.
        /// </summary>
        public Dictionary<string, IEnumerable<SyntheticNodeScriptErrorMetric>> ScriptHostErrorListDictionary
        {
            get
            {
                // The per-url view is built fresh on every call, so each access re-clones and
                // re-merges all entries.
                Dictionary<string, SyntheticNodeScriptErrorMetric> scriptUrlErrorDictionary = ScriptUrlErrorDictionary;
                if (scriptUrlErrorDictionary == null || scriptUrlErrorDictionary.Count == 0)
                {
                    // Returns null instead of an empty dictionary; HostJsErrorCountDict passes
                    // that null on.
                    return null;
                }

                // Keyed by Uri so each parsed script url maps to one metric before grouping by
                // host.
                Dictionary<Uri, SyntheticNodeScriptErrorMetric> uriErrorDictionary = new Dictionary<Uri, SyntheticNodeScriptErrorMetric>();
                Uri uri = null;
                foreach (KeyValuePair<string, SyntheticNodeScriptErrorMetric> keyValuePair in scriptUrlErrorDictionary)
                {
                    // Only keys that parse as absolute URIs are kept; relative or malformed script
                    // urls are dropped silently. Two url strings that parse to equal Uri values
                    // collapse into one entry, and the later one wins.
                    if (Uri.TryCreate(keyValuePair.Key, UriKind.Absolute, out uri))
                    {
                        uriErrorDictionary[uri] = keyValuePair.Value;
                    }
                }

                return uriErrorDictionary
                    .GroupBy(keyValuePair => keyValuePair.Key.Authority)
                    .ToDictionary(group => group.Key, group => group.Select(x => x.Value));
            }
        }

        /// <summary>
        /// Per-host error counts, grouping errors by Uri.Authority and counting all errors
        /// Grouping by Uri.Authority groups together links which use different Uri.Scheme (http vs https)
        /// and do not have port numbers
        /// </summary>
        public Dictionary<string, short> HostJsErrorCountDict
        {
            get
            {
                Dictionary<string, IEnumerable<SyntheticNodeScriptErrorMetric>> scriptHostErrorListDictionary = ScriptHostErrorListDictionary;
                if (scriptHostErrorListDictionary == null)
                {
                    return null;
                }

                // Each metric adds itself plus its repeats. For example, two metrics with
                // CountRepeats 3 and 0 give 4 + 1 = 5. The cast to short wraps if the sum exceeds
                // 32767.
                Dictionary<string, short> dictionary = scriptHostErrorListDictionary
                    .ToDictionary(x => x.Key, x => (short)x.Value.Sum(v => v.CountRepeats + 1));

                return dictionary;
            }
        }

        /// <summary>
        /// Dictionary of SyntheticNodeScriptErrorMetric's
        /// Count can not exceed MaxScriptErrors
        /// </summary>
        private Dictionary<string, SyntheticNodeScriptErrorMetric> _dictionaryScriptErrors = new Dictionary<string, SyntheticNodeScriptErrorMetric>();
        /// <summary>
        /// Maximum number of unique script errors kept.
        /// </summary>
        public const int MaxScriptErrors = 16;

        #endregion

        #region Instance Accessors

        /// <summary>
        /// Count total number of Script Errors
        /// This is the true count. 
        /// </summary>
        public byte CountScriptErrors
        {
            get
            {
                int value = 0;
                foreach (var keyValuePair in _dictionaryScriptErrors)
                {
                    // A stored metric stands for one error plus its repeats. For example, three
                    // entries with CountRepeats 0, 2 and 5 give 1 + 3 + 6 = 10.
                    value += 1 + keyValuePair.Value.CountRepeats;
                }
                // Clamped at 255 so the byte result saturates instead of wrapping around.
                return (byte)Math.Min(byte.MaxValue, value);
            }
        }

        /// <summary>
        /// Count total number of Unique Script Errors
        /// This will always be less than or equal to MaxScriptErrors
        /// </summary>
        public byte CountUniqueScriptErrors
        {
            // The cast is safe from loss while the entry count stays at or below MaxScriptErrors,
            // which the setter and Add keep.
            get { return (byte)_dictionaryScriptErrors.Count; }
        }

        /// <summary>
        /// Dictionary of SyntheticNodeScriptErrorMetric's
        /// All counts can not exceed MaxScriptErrors
        /// </summary>
        [DataMember]
        public Dictionary<string, SyntheticNodeScriptErrorMetric> DictionaryScriptErrors
        {
            get { return _dictionaryScriptErrors; }
            set
            {
                // The incoming dictionary is kept by reference, not copied, and is then trimmed in
                // place to MaxScriptErrors entries.
                _dictionaryScriptErrors = value;
                ObjectUtility.ReduceDictionaryContents(MaxScriptErrors, _dictionaryScriptErrors);
            }
        }

        /// <summary>
        /// Version
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        /// <summary>
        /// Per-script error counts, grouping errors by script url.
        /// Script url for inline scripts is reported by Capture Server as the page.
        /// </summary>
        public Dictionary<string, SyntheticNodeScriptErrorMetric> ScriptUrlErrorDictionary
        {
            get
            {
                if (_dictionaryScriptErrors == null)
                {
                    return null;
                }
                Dictionary<string, SyntheticNodeScriptErrorMetric> scriptUrlErrorDictionary = new Dictionary<string, SyntheticNodeScriptErrorMetric>();
                foreach (KeyValuePair<string, SyntheticNodeScriptErrorMetric> keyValuePair in _dictionaryScriptErrors)
                {
                    string url = keyValuePair.Value.Url;
                    // Entries with no script url are left out, so the per-url and per-host views
                    // can count fewer errors than CountScriptErrors.
                    if (string.IsNullOrEmpty(url))
                    {
                        continue;
                    }

                    SyntheticNodeScriptErrorMetric errorMetric = null;
                    if (scriptUrlErrorDictionary.TryGetValue(url, out errorMetric))
                    {
                        // Merges another entry with the same script url into the first clone: that
                        // entry's repeats plus one for itself. The result is cast to byte, so a
                        // large total wraps instead of saturating.
                        errorMetric.CountRepeats += (byte)(keyValuePair.Value.CountRepeats + 1);
                    }
                    else
                    {
                        // The first entry per url is cloned so the later merge does not change the
                        // stored metric.
                        scriptUrlErrorDictionary[url] = (SyntheticNodeScriptErrorMetric)keyValuePair.Value.Clone();
                    }
                }
                return scriptUrlErrorDictionary;
            }
        }


        #endregion



        #region Public Methods

        /// <summary>
        /// Get Version specific parameters
        /// </summary>
        /// <param name="version"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IDictionary<String, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #endregion

        #region BaseObject Overrides

        /// <summary>
        /// Retrieve string representation
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            // CountScriptErrors is zero only when the dictionary is empty, so an empty object
            // gives an empty string.
            if (0 < CountScriptErrors)
            {
                foreach (KeyValuePair<string, SyntheticNodeScriptErrorMetric> keyValuePair in _dictionaryScriptErrors)
                {
                    if (0 < str.Length) str.Append("\r\n");
                    str.Append(keyValuePair.Value.ToString());
                }

            }
            return str.ToString();
        }

        #endregion

        #region BaseVersionedData overrides

        /// <summary>
        /// Validate data object version
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();

            // Checks the version of each stored metric as well as this object's own version.
            _dictionaryScriptErrors.ValidateDictionaryValueOnlyVersion();
        }

        #endregion

        #region BaseVersionedData overrides

        /// <summary>
        /// Writes to the passed output
        /// </summary>
        /// <param name="writer">output</param>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            /// Count and Keys are interleaved string and integers
            /// This we can't bulk write string
            BinaryFileUtility.WriteDictionary1(writer, _dictionaryScriptErrors);
        }

        #endregion

        #region BaseVersionedData overrides

        /// <summary>
        /// Reads from the passed input
        /// </summary>
        /// <param name="reader">input</param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            /// Count and Keys are interleaved string and integers
            /// This we can't bulk write string
            BinaryFileUtility.ReadDictionary1(reader, _dictionaryScriptErrors);
        }
        #endregion

        #region IJsonWriter Members

        /// <summary>
        /// Writes to the passed output
        /// output is an array consisting of in order:
        /// - 1) Version
        /// - 2) ScriptErrorDictionary with JsonSize of CountScriptErrors
        /// </summary>
        /// <param name="writer">output</param>
        public void Write(out JsonObject writer)
        {
            // With no errors the JSON output is an empty JsonObject with no version, and Read
            // treats a missing array as empty.
            int count = CountScriptErrors;
            if (0 < count)
            {
                // Layout is [Version, [metric, ...]], which is JsonSizeV1 = 2 items. The inner
                // list capacity uses the total count with repeats, which only over-sizes it.
                List<JsonObject> outerList = new List<JsonObject>(JsonSizeV1);
                outerList.Add(new JsonObject(Version));
                List<JsonObject> list = new List<JsonObject>(count);
                JsonObject jsonObject = null;
                foreach (KeyValuePair<string, SyntheticNodeScriptErrorMetric> keyValuePair in _dictionaryScriptErrors)
                {
                    keyValuePair.Value.Write(out jsonObject);
                    list.Add(jsonObject);
                }

                outerList.Add(new JsonObject(list));

                writer = new JsonObject(outerList);
            }
            else
            {
                writer = new JsonObject();
            }
        }
        #endregion

        #region IJsonReader Members

        /// <summary>
        /// Reads from the passed input
        /// </summary>
        /// <param name="reader">input</param>
        public void Read(JsonObject reader)
        {
            // Cleared first so a JSON object without an array leaves this object empty, not
            // holding stale entries.
            _dictionaryScriptErrors.Clear();
            IList<JsonObject> list = reader.ArrayObject;
            if (list == null) return;
            int i = 0;
            // Checked after the null test, so a non-array input returns early instead of failing
            // validation.
            reader.ValidateArray(JsonSizeV1);


            Version = (byte)list[i++].IntegerObject;

            IList<JsonObject> jsonObjects = list[i++].ArrayObject;
            int length = jsonObjects.Count;
            SyntheticNodeScriptErrorMetric errorMetric = null;
            for (int j = 0; j < length; ++j)
            {
                errorMetric = new SyntheticNodeScriptErrorMetric();
                errorMetric.Read(jsonObjects[j]);
                // Entries past MaxScriptErrors are dropped. A later metric with the same key
                // replaces the earlier one, so their repeats are not summed.
                if (MaxScriptErrors > _dictionaryScriptErrors.Count) _dictionaryScriptErrors[errorMetric.Key.ToString()] = errorMetric; // Not adding error counts duplicates
            }
        }
        #endregion

        public override string GetMonitorContent(MonitorFormat format)
        {
            return MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dictionaryScriptErrors);
        }

        #region ICloneable Members

        /// <summary>
        /// Clone of object
        /// </summary>
        /// <returns>cloned object</returns>
        public object Clone()
        {
            SyntheticNodeScriptErrorDictionary clone = new SyntheticNodeScriptErrorDictionary();
            foreach (KeyValuePair<string, SyntheticNodeScriptErrorMetric> keyValuePair in _dictionaryScriptErrors)
            {
                clone._dictionaryScriptErrors.Add(keyValuePair.Key, (SyntheticNodeScriptErrorMetric)keyValuePair.Value.Clone());
            }
            return clone;
        }

        #endregion

        #region IEquatable<SyntheticNodeScriptErrorDictionary> Members

        /// <summary>
        /// Compare two objects for equality
        /// </summary>
        /// <param name="other"></param>
        /// <returns>true if equal</returns>
        public bool Equals(SyntheticNodeScriptErrorDictionary other)
        {
            // Compares the total counts with repeats first as a cheap early exit; the keyed
            // comparison then checks each entry. A null other is not guarded.
            bool areEqual = CountScriptErrors.Equals(other.CountScriptErrors);
            if (areEqual
                && 0 < CountScriptErrors)
            {
                foreach (KeyValuePair<string, SyntheticNodeScriptErrorMetric> keyValuePair in _dictionaryScriptErrors)
                {
                    SyntheticNodeScriptErrorMetric value = null;
                    // Each loop pass overwrites areEqual, so the break is needed to stop a later
                    // match from hiding an earlier mismatch.
                    areEqual = other._dictionaryScriptErrors.TryGetValue(keyValuePair.Key, out value);
                    areEqual &= (null != value && keyValuePair.Value.Equals(value));
                    if (!areEqual)
                    {
                        break;
                    }
                }
            }
            return areEqual;
        }

        #endregion

        #region IRandomize Members

        /// <summary>
        /// Randomize the BaseRecord object
        /// </summary>
        /// <param name="parameters"></param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = parameters.RandomByte(RandomizeVersion);
            // Random test data holds between 1 and 7 errors by default, which stays under
            // MaxScriptErrors.
            RandomizeUtility.RandomizeDictionary<string, SyntheticNodeScriptErrorMetric>(ref _dictionaryScriptErrors, parameters, parameters.RandomInt(RandomizeCountScriptErrors));
        }

        #endregion

        /// <summary>
        /// Ordered by repeats only. Entries with equal repeats keep the dictionary's enumeration
        /// order, so which ones survive Take among ties is not fixed.
        /// </summary>
        public Dictionary<string, SyntheticNodeScriptErrorMetric> GetTopDictionaryScriptErrors(int topN = DefaultNumTopErrors)
        {
            // Sort error values in the inner dictionary and take the top N items
            // Convert to a dictionary to have same output as GetTopDictionaryScripts
            return _dictionaryScriptErrors
                .OrderByDescending(x => x.Value.CountRepeats)
                .Take(topN)
                .ToDictionary(pair => pair.Key, pair => pair.Value); // Convert to dictionary
        }

        /// <summary>
        /// Merges this object's errors into other, overwriting matching keys. Entries already in
        /// other are kept, and MaxScriptErrors is not enforced on other.
        /// </summary>
        public void Copy(SyntheticNodeScriptErrorDictionary other)
        {
            foreach (KeyValuePair<string, SyntheticNodeScriptErrorMetric> keyValuePair in _dictionaryScriptErrors)
            {
                other._dictionaryScriptErrors[keyValuePair.Key] = (SyntheticNodeScriptErrorMetric)keyValuePair.Value.Clone();
            }
        }

        /// <summary>
        /// Get CSV data for export service
        /// </summary>
        /// <returns>CSV data</returns>
        public string GetCsvOutput()
        {
            // Returns null, not a header-only string, when there are no errors.
            if (CountScriptErrors == 0)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append(SyntheticNodeScriptErrorMetric.GetCsvHeader());

            foreach (KeyValuePair<string, SyntheticNodeScriptErrorMetric> keyValuePair in _dictionaryScriptErrors)
            {
                sb.Append(keyValuePair.Value.GetCsvData());
            }

            return sb.ToString();
        }

        public bool Add(SyntheticNodeScriptErrorMetric metric)
        {
            if (metric == null)
            {
                throw new ArgumentNullException(nameof(metric));
            }

            // If successful executed, this function must return
            bool success = true;//, don't care about duplicates, because it will ++

            SyntheticNodeScriptErrorMetric tempMetric;
            if (!_dictionaryScriptErrors.TryGetValue(metric.Key.ToString(), out tempMetric))
            {
                // The metric instance itself is stored, not a copy, so later changes by the caller
                // show through.
                if (MaxScriptErrors > _dictionaryScriptErrors.Count) _dictionaryScriptErrors.Add(metric.Key.ToString(), metric);
                else success = false; //drop it
            }
            else
            {
                // A repeat increments the stored metric and ignores any repeats the incoming
                // metric already carries.
                tempMetric.CountRepeats++;
            }

            return success;
        }

        /// <summary>
        /// Clear class to initial state
        /// </summary>
        public void Clear()
        {
            _dictionaryScriptErrors.Clear();
        }
    }
}
