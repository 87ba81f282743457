#region Using directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{

    /// <summary>
    /// Specifies Glimpse Insights for a Glimpse page.
    /// It holds both Insight Indicators (name int value pairs) as well as Insight Tracepoints (name string value pairs)
    /// These are submitted by the browser API, sent to Browser Sensors, and should be submitted to pipeline V2.
    /// It can be converted to and from JsonObject, used to generate and across the browser API Json objects.
    /// </summary>
    [Serializable]
    [DataContract]
    public class GlimpseInsightData : BaseVersionedData, ICloneable, IEquatable<GlimpseInsightData>, IJsonReaderWriter, IRandomize
    {
    
        #region Constant

        /// <summary>
        /// Hold the current version value, which is 1.
        /// </summary>
        public const byte CurrentVersionValue = 1;
    
        /// <summary>
        /// Specifies the Json Object name for the {"key":intvalues} dictionary.
        /// </summary>
        public const string ParameterIndicators = "ind";
    
        /// <summary>
        /// Specifies the Json Object name for the {"key":stringvalue} dictionary.
        /// </summary>
        public const string ParameterTracepoints = "tra";

        /// <summary>
        /// Specifies the GlimpseInsightData randomize class name.
        /// </summary>
        public const string ClassName = "GlimpseInsightData";
    
        /// <summary>
        /// The randomize parameter name for version.
        /// </summary>
        public const string RandomizeVersionKey = "GlimpseInsightData.Version";

        /// <summary>
        /// The randomized Insight Indicator/Tracepoint Id.
        /// </summary>
        public const string RandomizeInsightIdKey = "GlimpseInsightData.InsightId";

        /// <summary>
        /// The randomized IndicatorCount.
        /// </summary>
        public const string RandomizeIndicatorCountKey = "GlimpseInsightData.IndicatorCount";

        /// <summary>
        /// The randomized Indicator Value.
        /// </summary>
        public const string RandomizeIndicatorValueKey = "GlimpseInsightData.IndicatorValue";

        /// <summary>
        /// The randomized TracepointCount.
        /// </summary>
        public const string RandomizeTracepointCountKey = "GlimpseInsightData.TracepointCount";

        /// <summary>
        /// The randomized Tracepoint Value.
        /// </summary>
        public const string RandomizeTracepointValueKey = "GlimpseInsightData.TracepointValue";

        /// <summary>
        /// The initial size of the Json object dictionary.
        /// </summary>
        private const int JsonDictionaryInitialSize = 5;

        /// <summary>
        /// The maximum length of a tracepoint value.
        /// </summary>
        internal const byte MaxTracepointValueLength = 255;

        /// <summary>
        /// The macro keyword for an insight tracepoint.
        /// </summary>
        private const string MacroTracepoint = "insighttracepoint";

        /// <summary>
        /// The macro keyword for an insight indicator.
        /// </summary>
        private const string MacroIndicator = "insightindicator";
        
        /// <summary>
        /// The randomize version parameter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new(RandomizeVersionKey, 1L);
        
        /// <summary>
        /// The randomize Insight Indicator/Tracepoint Id parameter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeInsightId = new(RandomizeInsightIdKey, 1L, 20L);
        
        /// <summary>
        /// The randomize IndicatorCount parameter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIndicatorCount = new(RandomizeIndicatorCountKey, 0L, 0L, 0L, 1L, 2L);
        
        /// <summary>
        /// The randomize Indicator Value parameter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIndicatorValue = new(RandomizeIndicatorValueKey, 1000L, 9999L);
        
        /// <summary>
        /// The randomize TracepointCount parameter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTracepointCount = new(RandomizeTracepointCountKey, 0L, 0L, 0L, 1L, 2L);
        
        /// <summary>
        /// The randomize Tracepoint Value parameter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTracepointValue = new EnglishStringRandomizeParameter(RandomizeTracepointValueKey, RandomizeStringCase.LowerCase, 8, 16);

        #endregion


        #region Variables

        /// <summary>
        /// Holds the Insight Indicator name/value dictionary.
        /// We do not internally use count in this construct to improve performance, since dictionary knows it.
        /// It also prohibits a count without the dictionary, and other problems that may arise.
        /// </summary>
        private Dictionary<int, float> _dictionaryIndicators;
        
        /// <summary>
        /// Holds the Insight Tracepoint name/value dictionary.
        /// We do not internally use count in this construct to improve performance, since dictionary knows it.
        /// It also prohibits a count without the dictionary, and other problems that may arise.
        /// </summary>
        private Dictionary<int, string> _dictionaryTracepoints;

        /// <summary>
        /// Used in equals, to compare only names from json parsing.
        /// Can be used if we need to aggregate but getting insight names from the site.
        /// </summary>
        private bool _readFromJson; // The reason this is not transient is for streaming to async queue through network, using RealUserEntryRequest class.

        /// <summary>
        /// Keeps Insight tokens/names only, used for Glimpse Sims.
        /// </summary>
        private Dictionary<string, float> _dictionaryIndicatorsByToken;
        
        /// <summary>
        /// Keeps Insight tokens/names only, used for Glimpse Sims.
        /// </summary>
        private Dictionary<string, string> _dictionaryTracepointsByToken;

        #endregion


        #region Properties


        #region General Sizes

        /// <summary>
        /// The number of Insight Indicators, retrieved from the dictionary (faster than local variable).
        /// </summary>
        public byte CountIndicators
        {
            get
            {
                // The cast to byte wraps silently above 255 entries, but the Add methods cap the
                // dictionary at their limit, 30 by default, so the count normally fits. Null reads
                // as zero entries.
                return _dictionaryIndicators != null ? (byte) _dictionaryIndicators.Count : (byte) 0;
            }
        }
        
        /// <summary>
        /// The number of Insight Indicators by their string token, retrieved from the dictionary.
        /// </summary>
        public byte CountIndicatorsByToken
        {
            get
            {
                // The token dictionary is capped at 30 entries by AddIndicatorByToken, so the byte
                // cast does not wrap for entries added that way. Null reads as zero.
                return _dictionaryIndicatorsByToken != null ? (byte) _dictionaryIndicatorsByToken.Count : (byte) 0;
            }
        }
        
        /// <summary>
        /// The number of Insight Tracepoints, retrieved from the dictionary (faster than local variable).
        /// </summary>
        public byte CountTracepoints
        {
            get
            {
                // The byte cast wraps above 255 entries. Binary Write sends this count as a single
                // byte, so more entries than that would corrupt the record. Null reads as zero.
                return _dictionaryTracepoints != null ? (byte) _dictionaryTracepoints.Count : (byte) 0;
            }
        }

        /// <summary>
        /// The number of Insight Tracepoints by their string token, retrieved from the dictionary.
        /// </summary>
        public byte CountTracepointsByToken
        {
            get
            {
                // The token dictionary is capped at 30 entries by AddTracepointByToken. Null reads
                // as zero.
                return _dictionaryTracepointsByToken != null ? (byte) _dictionaryTracepointsByToken.Count : (byte) 0;
            }
        }

        #endregion


        #region Specific Access

        /// <summary>
        /// Gets or sets the Insight Indicators.
        /// </summary>
        [DataMember]
        public Dictionary<int, float> DictionaryIndicators
        {
            get
            {
                // This returns the live dictionary and not a copy, so callers that change it
                // change this instance, including CountIndicators.
                return _dictionaryIndicators;
            }
            set
            {
                // Assigning null is allowed. Every reader checks for null or goes through
                // CountIndicators, which treats null as empty.
                _dictionaryIndicators = value;
            }
        }
        
        /// <summary>
        /// Gets the Insight Indicators by their string token.
        /// </summary>
        public Dictionary<string, float> DictionaryIndicatorsByToken
        {
            get
            {
                // This may be null until a token is added by JSON reading or Randomize. The binary
                // Read never fills it.
                return _dictionaryIndicatorsByToken;
            }
        }
        
        /// <summary>
        /// Gets or sets the Insight Tracepoints.
        /// </summary>
        [DataMember]
        public Dictionary<int, string> DictionaryTracepoints
        {
            get
            {
                return _dictionaryTracepoints;
            }
            set
            {
                // Assigning null is allowed, and it reads as "no tracepoints" everywhere.
                _dictionaryTracepoints = value;
            }
        }

        /// <summary>
        /// Gets the Insight Tracepoints by their string token.
        /// </summary>
        public Dictionary<string, string> DictionaryTracepointsByToken
        {
            get
            {
                // This may be null. Only JSON reading and Randomize fill it, so binary-read
                // instances leave it null.
                return _dictionaryTracepointsByToken;
            }
        }

        #endregion


        #region Indirect Access

        /// <summary>
        /// Gets whether there is either indicators or tracepoints.
        /// </summary>
        public bool HasData
        {
            get
            {
                return HasIndicators || HasTracepoints;
            }
        }

        /// <summary>
        /// Gets whether there are indicators.
        /// </summary>
        public bool HasIndicators
        {
            get
            {
                // This looks only at the id-keyed dictionary, so data read from JSON has no
                // indicators here until ApplyInsight has run.
                return 0 < CountIndicators;
            }
        }

        /// <summary>
        /// Gets whether there are tracepoints.
        /// </summary>
        public bool HasTracepoints
        {
            get
            {
                // Like HasIndicators, this ignores the token-keyed dictionary.
                return 0 < CountTracepoints;
            }
        }
        
        #endregion


        #region Overrides

        /// <summary>
        /// Gets the current Insight Data version.
        /// </summary>
        public override byte CurrentVersion
        {
            get
            {
                return GlimpseInsightData.CurrentVersionValue;
            }
        }

        #endregion

        #endregion


        #region Constructors

        /// <summary>
        /// Constructs an empty instance.
        /// </summary>
        public GlimpseInsightData()
        {
        }

        /// <summary>
        /// Copy constructor, deep copy.
        /// </summary>
        public GlimpseInsightData(GlimpseInsightData copyFrom)
            :
            base(copyFrom)
        {
            // The token dictionaries and _readFromJson are copied along with the id-keyed ones.
            _readFromJson = copyFrom._readFromJson;
            byte count = copyFrom.CountIndicators;
            if (0 < count)
            {
                // The capacity is about twice the count plus one, for example 7 for 3 entries,
                // which leaves room for later adds without a resize.
                _dictionaryIndicators = new Dictionary<int, float>(1 + 2 * count);
                // The source is known to be non-null because its count is non-zero. An empty
                // source leaves this field null.
                foreach (var pair in copyFrom._dictionaryIndicators)
                {
                    _dictionaryIndicators.Add(pair.Key, pair.Value);
                }
            }
            count = copyFrom.CountTracepoints;
            if (0 < count)
            {
                _dictionaryTracepoints = new Dictionary<int, string>(1 + 2 * count);
                foreach (var pair in copyFrom._dictionaryTracepoints)
                {
                    _dictionaryTracepoints.Add(pair.Key, pair.Value);
                }
            }
            if (null != copyFrom._dictionaryIndicatorsByToken)
            {
                _dictionaryIndicatorsByToken = new Dictionary<string, float>(copyFrom._dictionaryIndicatorsByToken);
            }
            if (null != copyFrom._dictionaryTracepointsByToken)
            {
                _dictionaryTracepointsByToken = new Dictionary<string, string>(copyFrom._dictionaryTracepointsByToken);
            }
        }

        #endregion


        #region Static

        /// <summary>
        /// Gets the version parameters that has no affect for all other versions, 
        /// and only for the given version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
                                                                                   IDictionary<string, RandomizeParameter> parameters)
        {
            // This applies the parameters only when the version matches CurrentVersionValue, using
            // RandomizeVersionKey.
            return RandomizeUtility.GetVersionParameters(version, parameters,
                                                         GlimpseInsightData.CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Gets whether this keyword is handled by Insights.
        /// </summary>
        public static bool CanHandleMacro(string keyword)
        {
            // The comparison ignores case, which matches HandleMacros lowering the keyword before
            // its switch. A null keyword throws here.
            return keyword.Equals(MacroTracepoint, StringComparison.InvariantCultureIgnoreCase) ||
                keyword.Equals(MacroIndicator, StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion


        #region Clone

        /// <summary>
        /// Gets a deep copy clone of this.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return new GlimpseInsightData(this);
        }

        #endregion


        #region Read/Write Binary

        /// <summary>
        /// Writes the existing state into the export writer.
        /// Starts with Version, and adds End of Record at the end.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The version is read but not used yet. The record layout is the same for every
            // version, so a new version must branch here and in Read in step.
            byte version = this.Version;
            // Write indicators:
            byte count = this.CountIndicators; // Cached, used twice below
            // Layout: count byte, then count pairs of (int32 id, float32 value). Read depends on
            // this exact order.
            writer.Write(count);
            if (0 < count)
            {
                // Write indicator records
                foreach (var pair in _dictionaryIndicators)
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value);
                }
            }
            // Write tracepoints:
            count = this.CountTracepoints;
            // Layout: count byte, then count pairs of (int32 id, varstring1 text). The token
            // dictionaries are never written, so they do not survive a binary round trip.
            writer.Write(count);
            if (0 < count)
            {
                // Write tracepoint records
                foreach (var pair in _dictionaryTracepoints)
                {
                    writer.Write(pair.Key);
                    // Values go through AddTracepoint, which caps them at 255 characters, so they
                    // fit a one-byte length prefix.
                    BinaryFileUtility.WriteVarString1(writer, pair.Value);
                }
            }
            // Write End Of Record
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Reads the existing state from the import reader.
        /// Expects no version.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            // Binary data is keyed by id, so Equals must compare the id dictionaries instead of
            // the token dictionaries.
            this._readFromJson = false;

            base.Read(reader);
            byte version = this.Version;

            // Read indicators:
            byte count = reader.ReadByte();
            if (0 < count)
            {
                _dictionaryIndicators = new Dictionary<int, float>(1 + 2 * count);
                for (byte index = 0; index < count; index++)
                {
                    // This uses the indexer and not Add, so a repeated id in the stream overwrites
                    // the earlier value instead of throwing. The key is read before the value,
                    // matching the order Write uses.
                    _dictionaryIndicators[reader.ReadInt32()] = reader.ReadSingle();
                }
            }
            else
            {
                // A zero count maps back to null, the same state the constructor and Clear leave.
                _dictionaryIndicators = null;
            }

            // Read tracepoints
            count = reader.ReadByte();
            if (0 < count)
            {
                _dictionaryTracepoints = new Dictionary<int, string>(1 + 2 * count);
                // The same variable is reused across iterations. ReadVarString1 sets it through
                // ref before each store.
                string value = null;
                for (byte i = 0; i < count; i++)
                {
                    var key = reader.ReadInt32();
                    BinaryFileUtility.ReadVarString1(reader, ref value);

                    _dictionaryTracepoints[key] = value;
                }
            }
            else
            {
                _dictionaryTracepoints = null;
            }

            // Read End Of Record
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion


        #region Read/Write JSON

        /// <summary>
        /// Writes the user data to a JsonObject to the additional object parameter with the two reserved names
        /// for the Insight Indicators and Tracepoints (not their tokens as we do for upload API).
        /// Note: This uses the tokens/names of the insights. 
        /// </summary>
        public void Write(out JsonObject writer)
        {
            // The initial size 5 covers the two reserved keys written below with room to spare.
            var objectDictionary = new Dictionary<string, JsonObject>(JsonDictionaryInitialSize);
            Write(objectDictionary);
            writer = new JsonObject(objectDictionary);
        }

        /// <summary>
        /// Writes be tepeed outpout (out) to the parent Json object serializer (Replace).
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // Add indicators
            byte count = CountIndicatorsByToken;
            // An empty or null token dictionary writes no "ind" key at all, so readers must treat
            // a missing key as "no indicators".
            if (0 < count) // Better speed.
            {
                var objectDictionary = new Dictionary<string, JsonObject>(1 + 2 * count);
                foreach (var pair in _dictionaryIndicatorsByToken)
                {
                    // Dictionary expects unique primitive name/value values.
                    objectDictionary[pair.Key] = new JsonObject(pair.Value);
                }
                // This uses Add, so it throws if the caller's dictionary already holds "ind".
                // Writing twice into the same target fails.
                writer.Add(ParameterIndicators, new JsonObject(objectDictionary));
            }

            // Add tracepoints
            count = CountTracepointsByToken;
            if (0 < count)
            {
                var objectDictionary = new Dictionary<string, JsonObject>(1 + 2 * count);
                foreach (var pair in _dictionaryTracepointsByToken)
                {
                    // Dictionary expects unique primitive name/value values.
                    objectDictionary[pair.Key] = new JsonObject(pair.Value);
                }
                // This uses Add, so it throws if the target already holds "tra".
                writer.Add(ParameterTracepoints, new JsonObject(objectDictionary));
            }            
        }

        /// <summary>
        /// Reads the user data from a JsonObject.
        /// Note: This overwrites the internal series, and filters out parameters that are not relative to us.
        /// Note: This uses the tokens/names of the insights. 
        /// </summary>
        public void Read(JsonObject reader)
        {
            // This validates that the JSON value is an object before its dictionary is read.
            reader.ValidateDictionary();
            var dictionary = reader.DictionaryObject;
            Read(dictionary, true);
        }

        /// <summary>
        /// Reads be tepeed in input (in) from the parent Json object serializer (Mirror).
        /// </summary>
        public void Read(IDictionary<string, JsonObject> reader, bool doClear)
        {
            // The flag is set even when neither key is present, so Equals then compares by token.
            this._readFromJson = true;
            // Without clearing, the new tokens merge into the existing ones, with duplicates
            // overwritten and still subject to the 30-entry cap.
            if (doClear) Clear();

            JsonObject jsonObject;
            // A non-object value under "ind" is ignored instead of rejected.
            if (reader.TryGetValue(ParameterIndicators, out jsonObject) && jsonObject.IsDictionary)
            {
                // Read name and value
                ReadInsightIndicators(jsonObject.DictionaryObject);
            }
            if (reader.TryGetValue(ParameterTracepoints, out jsonObject) && jsonObject.IsDictionary)
            {
                // Read name and tracepoint
                ReadInsightTracepoints(jsonObject.DictionaryObject);
            }
        }

        /// <summary>
        /// Reads only the dictionary indicators from the json reader.
        /// Externally useful for data extracts.
        /// </summary>
        public void ReadInsightIndicators(IDictionary<string, JsonObject> reader)
        {
            int n = reader.Count;
            if (0 < n)
            {
                _readFromJson = true;
                JsonObject jsonValue;
                foreach (var pair in reader)
                {
                    // Integers are accepted and widened to float. Strings, booleans and nested
                    // values are skipped without error.
                    jsonValue = pair.Value;
                    // We use float, because we don't know the values were user intended
                    if ((jsonValue.IsInteger || jsonValue.IsFloat) &&
                        !AddIndicatorByToken(pair.Key, (float) jsonValue.FloatObject)) break;
                }
            }
        }

        /// <summary>
        /// Reads only the dictionary tracepoints from the json reader.
        /// Externally useful for data extracts.
        /// </summary>
        public void ReadInsightTracepoints(IDictionary<string, JsonObject> reader)
        {
            int n = reader.Count;
            if (0 < n)
            {
                _readFromJson = true;
                JsonObject jsonValue;
                string tracepointText;
                foreach (var pair in reader)
                {
                    jsonValue = pair.Value;
                    // Note: We clean up the message in AddTracepointByToken
                    if (jsonValue.IsString)
                    {
                        tracepointText = jsonValue.StringObject;
                        // Null or empty strings are skipped before trimming. A whitespace-only
                        // string still gets stored, as an empty string after the trim.
                        if (!String.IsNullOrEmpty(tracepointText) && !AddTracepointByToken(pair.Key, tracepointText)) break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the internal state.
        /// Does not set _readFromJson, that's in Read.
        /// </summary>
        public void Clear()
        {
            // Setting all four dictionaries to null makes every count zero, and later adds
            // allocate them lazily.
            _dictionaryIndicators = null;
            _dictionaryIndicatorsByToken = null;
            _dictionaryTracepoints = null;
            _dictionaryTracepointsByToken = null;
        }

        #endregion


        #region Monitor

        /// <summary>
        /// Implements the legacy monitor function, with html supported format.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var s = new HtmlWriter();
            // Only id-keyed data is shown. Entries still known only by token do not appear.
            if (0 < CountIndicators)
            {
                s.Tr().Td("Insight-Indicators").Td().Table().TableKeyValueHeader();
                foreach (var pair in _dictionaryIndicators)
                {
                    // Ids are formatted with the invariant culture, so the output does not depend
                    // on the server locale.
                    s.TableKeyValueRecord(pair.Key.ToString(CultureInfo.InvariantCulture), pair.Value);
                }
                s.TableEnd().TdEnd().TrEnd();
            }
            if (0 < CountTracepoints)
            {
                s.Tr().Td("Insight-Tracepoints").Td().Table().TableKeyValueHeader();
                foreach (var pair in _dictionaryTracepoints)
                {
                    s.TableKeyValueRecord(pair.Key.ToString(CultureInfo.InvariantCulture), pair.Value);
                }
                s.TableEnd().TdEnd().TrEnd();
            }
            return s.ToString();
        }

        #endregion


        #region Equality

        /// <summary>
        /// Compares this instance with another instance for value equality.
        /// </summary>
        public bool Equals(GlimpseInsightData other)
        {
            // If either side came from JSON, the comparison switches to the token dictionaries and
            // skips the base comparison (version and similar).
            bool readFromJson = this._readFromJson || other._readFromJson;

            // Counts are checked first. This lets each later loop test only that every entry of
            // other exists in this with the same value, which together with equal counts means the
            // dictionaries are equal.
            bool equal = (readFromJson || base.Equals(other))
                && (readFromJson || (CountIndicators.Equals(other.CountIndicators) && CountTracepoints.Equals(other.CountTracepoints)))
                && (!readFromJson || (CountIndicatorsByToken.Equals(other.CountIndicatorsByToken) && CountTracepointsByToken.Equals(other.CountTracepointsByToken)));

            if (equal)
            {
                byte count;
                if (!readFromJson)
                {
                    // Compare indicators and values
                    count = CountIndicators;
                    // When the count is zero, this side's dictionary may be null. The count check
                    // above guarantees other's is empty too, so the loop is skipped.
                    if (equal && 0 < count)
                    {
                        float value;
                        foreach (var pair in other._dictionaryIndicators)
                        {
                            // The float comparison uses Equals, so NaN equals NaN and there is no
                            // tolerance, for example 1.0f and 1.0000001f differ.
                            equal = _dictionaryIndicators.TryGetValue(pair.Key, out value) && pair.Value.Equals(value);
                            if (!equal) break;
                        }
                    }
                    // Compare tracepoints and values
                    count = CountTracepoints;
                    if (equal && 0 < count)
                    {
                        string value;
                        foreach (var pair in other._dictionaryTracepoints)
                        {
                            equal = _dictionaryTracepoints.TryGetValue(pair.Key, out value) && string.Equals(pair.Value, value);
                            if (!equal) break;
                        }
                    }
                }
                else
                {
                    // Read from Json, so we have only names, use them:
                    // Compare indicators and values
                    count = CountIndicatorsByToken;
                    if (equal && 0 < count)
                    {
                        float value;
                        foreach (var pair in other._dictionaryIndicatorsByToken)
                        {
                            // The token comparison uses the same exact float equality as the id
                            // path.
                            equal = _dictionaryIndicatorsByToken.TryGetValue(pair.Key, out value) && pair.Value.Equals(value);
                            if (!equal) break;
                        }
                    }
                    // Compare tracepoints and values
                    count = CountTracepointsByToken;
                    if (equal && 0 < count)
                    {
                        string value;
                        foreach (var pair in other._dictionaryTracepointsByToken)
                        {
                            equal = _dictionaryTracepointsByToken.TryGetValue(pair.Key, out value) && string.Equals(pair.Value, value);
                            if (!equal) break;
                        }
                    }
                }
            }
            return equal;
        }
        #endregion


        #region Randomize

        /// <summary>
        /// Randomizes the data to produce a random output following the RandomizeParameter inputs for each of the fields.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear resets the token dictionaries too, so earlier state cannot leak into the
            // random result.
            Clear();
            this.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version = this.Version;

            // Randomize Insight Indicators
            byte count = (byte)RandomizeUtility.RandomByte(parameters, RandomizeIndicatorCount);
            if (0 < count)
            {
                _dictionaryIndicators = new Dictionary<int, float>(1 + 2 * count);
                _dictionaryIndicatorsByToken = new Dictionary<string, float>(1 + 2 * count);
                for (byte index = 0; index < count; index++)
                {
                    // The ids are drawn from 1 to 20, so duplicates are likely. A duplicate
                    // overwrites the earlier entry, and the final count can be lower than the
                    // drawn count.
                    AddIndicator(RandomizeUtility.RandomInt(parameters, RandomizeInsightId), RandomizeUtility.RandomFloat(parameters, RandomizeIndicatorValue));
                }
                // The token dictionary is built from the final id dictionary, for example id 7
                // becomes token "7", so both views stay in step despite duplicates.
                foreach (var ind in _dictionaryIndicators)
                {
                    _dictionaryIndicatorsByToken[ind.Key.ToString(CultureInfo.InvariantCulture)] = ind.Value;
                }
            }

            count = (byte)RandomizeUtility.RandomByte(parameters, RandomizeTracepointCount);
            if (0 < count)
            {
                _dictionaryTracepoints = new Dictionary<int, string>(1 + 2 * count);
                _dictionaryTracepointsByToken = new Dictionary<string, string>(1 + 2 * count);
                for (byte index = 0; index < count; index++)
                {
                    // AddTracepoint trims the 8 to 16 character lowercase strings and never cuts
                    // them at these lengths.
                    AddTracepoint(RandomizeUtility.RandomInt(parameters, RandomizeInsightId), RandomizeUtility.RandomString(parameters, RandomizeTracepointValue));
                }
                foreach (var entry in _dictionaryTracepoints)
                {
                    _dictionaryTracepointsByToken[entry.Key.ToString(CultureInfo.InvariantCulture)] = entry.Value;
                }
            }
        }

        #endregion


        #region Public

        /// <summary>
        /// Gets the value of the indicator, or null;
        /// </summary>
        public float? GetIndicatorValue(int insightIndicatorId)
        {
            float? value = null;
            // Id 0 is treated as "no indicator" and returns null. Negative ids are still looked
            // up, unlike GetTracepointValue.
            if (0 != insightIndicatorId && _dictionaryIndicators != null)
            {
                float number;
                if (_dictionaryIndicators.TryGetValue(insightIndicatorId, out number)) value = number;
            }
            return value;
        }

        /// <summary>
        /// Gets the value of the tracepoint, or null.
        /// </summary>
        public string GetTracepointValue(int insightTracepointId)
        {
            string value = null;
            // Here only positive ids are looked up, so zero and negative ids always give null.
            if (0 < insightTracepointId && _dictionaryTracepoints != null)
            {
                _dictionaryTracepoints.TryGetValue(insightTracepointId, out value);
            }
            return value;
        }

        /// <summary>
        /// Aggregates the measurement for the given aggregation record.
        /// Returns whether indicator data existed to aggregate.
        /// </summary>
        public bool AggregateMeasurement(IMeasurement measurement, ReportAggregationHelperData helperData)
        {
            bool result = false;
            float value;
            int insightId = helperData.InsightIndicatorId;
            // An id of 0 in the helper means no indicator is selected, so nothing is aggregated
            // and the result is false.
            if (insightId != 0 && (_dictionaryIndicators != null && _dictionaryIndicators.TryGetValue(insightId, out value)))
            {
                // Tracepoints don't need to be aggregated (yet?).
                GlimpseDetailsRecord.AggregateMeasurement(measurement, value, helperData);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Handles macros from form submission, currently handles
        /// $insighttracepoint:Id and $insightindicator:Id with key value from insight data.
        /// </summary>
        public bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;
            // A missing or non-integer first parameter means the macro is not handled, even for a
            // known keyword.
            if (parameters.Length == 0 || !int.TryParse(parameters[0], out int id)) return false;
            // Is known macro:
            keyword = keyword.ToLower();
            switch (keyword)
            {
                case MacroTracepoint:
                    {
                        // The field is copied into a local so the null check and the lookup use
                        // the same reference.
                        Dictionary<int, string> dictionaryTracepoints = _dictionaryTracepoints;
                        // A known macro with an unknown id returns true with an empty string, so
                        // the placeholder is replaced instead of left in place.
                        if (dictionaryTracepoints == null || !dictionaryTracepoints.TryGetValue(id, out result)) result = String.Empty;
                    }
                    return true;

                case MacroIndicator:
                    {
                        float indicatorValue = 0;
                        Dictionary<int, float> dictionaryIndicators = _dictionaryIndicators;
                        // The value is formatted with the current culture, unlike the monitor
                        // output, so the decimal separator depends on the thread culture.
                        if (dictionaryIndicators != null && dictionaryIndicators.TryGetValue(id, out indicatorValue)) result = indicatorValue.ToString(); else result = String.Empty;
                    }
                    return true;
            }
            return false;
        }

        #endregion


        #region Internal

        /// <summary>
        /// Applies the site resolved ids package and maxIndicator - maxTracepoint settings.
        /// The package can be null, but the glimpseSite should not.
        /// </summary>
        public void ApplyInsight(FeederGlimpseSite glimpseSite, FeederGlimpseSitePackage package)
        {
            // Without a package there are no limits or mappings, so the token data stays unmapped.
            if (package == null) return;
            int id;
            if (_dictionaryIndicatorsByToken != null)
            {
                byte maxIndicators = package.MaxIndicators;
                foreach (var pair in _dictionaryIndicatorsByToken)
                {
                    // Tokens the site does not know are skipped silently. Mapping into the id
                    // dictionary merges with any ids already present.
                    if (glimpseSite.TryGetInsightIndicatorId(pair.Key, out id))
                        if (!AddIndicator(id, pair.Value, maxIndicators)) break;
                }
            }
            if (_dictionaryTracepointsByToken != null)
            {
                // Tracepoints are capped by the package limit, separately from indicators.
                byte maxTracepoints = package.MaxTracepoints;
                foreach (var pair in _dictionaryTracepointsByToken)
                {
                    if (glimpseSite.TryGetInsightTracepointId(pair.Key, out id))
                        if (!AddTracepoint(id, pair.Value, maxTracepoints)) break;
                }
            }
        }

        /// <summary>
        /// Adds the id with value, returns whether we can continue to add (reached MaximumIndicators).
        /// </summary>
        public bool AddIndicator(int id, float value, byte MaxIndicators = 30)
        {
            if (_dictionaryIndicators == null)
                _dictionaryIndicators = new Dictionary<int, float>();
            // The cap is checked before insertion, so overwriting an existing id is also refused
            // once the count reaches the limit. With a limit of 0 nothing is ever added.
            var result = _dictionaryIndicators.Count < MaxIndicators;
            if (result)
                _dictionaryIndicators[id] = value;
            return result;
        }

        /// <summary>
        /// Adds the id with value, returns whether we can continue to add (reached MaximumIndicators).
        /// </summary>
        public bool AddIndicatorByToken(string id, float value)
        {
            if (_dictionaryIndicatorsByToken == null)
                _dictionaryIndicatorsByToken = new Dictionary<string, float>();
            // The fixed cap of 30 matches the default of AddIndicator. Once it is full, even
            // existing tokens cannot be updated.
            var result = _dictionaryIndicatorsByToken.Count < 30;
            if (result)
                _dictionaryIndicatorsByToken[id] = value;
            return result;
        }

        /// <summary>
        /// Adds the id with value, returns whether we can continue to add (reached MaximumTracepoints).
        /// </summary>
        public bool AddTracepoint(int id, string value, byte maxTracepoints = 30)
        {
            if (_dictionaryTracepoints == null)
                _dictionaryTracepoints = new Dictionary<int, string>();
            var result = _dictionaryTracepoints.Count < maxTracepoints;
            if (result)
            {
                // A null value throws here. Callers filter out null before calling.
                value = value.Trim(); // Trim empty space from start, end.
                // The value is trimmed a second time after the cut, so the stored text can be
                // shorter than 255 characters but never longer. This keeps it within the one-byte
                // length of WriteVarString1.
                if (value.Length > MaxTracepointValueLength) value = value.Substring(0, MaxTracepointValueLength).Trim(); // Limit size.
                _dictionaryTracepoints[id] = value;
            }
            return result;
        }

        /// <summary>
        /// Adds the id with value, returns whether we can continue to add (reached MaximumTracepoints).
        /// </summary>
        public bool AddTracepointByToken(string id, string value)
        {
            if (_dictionaryTracepointsByToken == null)
                _dictionaryTracepointsByToken = new Dictionary<string, string>();
            // There is a fixed cap of 30 tokens, regardless of any package MaxTracepoints applied
            // later.
            var result = _dictionaryTracepointsByToken.Count < 30;
            if (result)
            {
                value = value.Trim(); // Trim empty space from start, end.
                // The same trim, cut and trim again as AddTracepoint, so tokens mapped later
                // already fit.
                if (value.Length > MaxTracepointValueLength) value = value.Substring(0, MaxTracepointValueLength).Trim(); // Limit size.
                _dictionaryTracepointsByToken[id] = value;
            }
            return result;
        }

        /// <summary>
        /// Gets the tracepoint string from CollectInsightDataNode.
        /// </summary>
        internal string GetAllTracepointValues(bool useEmptyStringIfNoTracepoints = true)
        {
            // Only id-keyed tracepoints are included. Tokens that ApplyInsight has not mapped are
            // left out.
            return SyntheticNodeCustomTestDataElementContainer.GetAllTracepointString(_dictionaryTracepoints, useEmptyStringIfNoTracepoints);
        }
        
        #endregion
    }
}
