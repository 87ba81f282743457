using MivoRia.Common.Core;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Net;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

using MivoRia.Hawk.Common.BackEndDataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// Class to contain summary data of a traceroute network hop.
    /// </summary>
    [Serializable]
    [DataContract]
    public class TraceRouteParentChildData : BaseVersionedData, ICloneable, IEquatable<TraceRouteParentChildData>, IJsonReaderWriter, IKey, IMonitorHeaderContentFooter, IRandomize
    {
        #region CONSTANTS

        public const byte CurrentVersionValue = 3;

        #region INFORMATIONAL

        public const string ClassName = @"TraceRouteParentChildData";

        #endregion

        #region RANDOMIZE

        public const string RandomizeVersionKey = ClassName + ".Version";
        /// <summary>
        /// The random version defaults to the current version, so generated data uses the newest
        /// layout unless a parameter overrides it.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long)CurrentVersionValue);

        public const string RandomizeChildKeyKey = ClassName + ".ChildKey";
        /// <summary>
        /// Random child keys are between 1 and 16 characters long.
        /// </summary>
        private static readonly RandomizeParameter RandomizeChildKey = new EnglishStringRandomizeParameter(RandomizeChildKeyKey, 1, 16);

        public const string RandomizeCountPathsKey = ClassName + ".CountPaths";
        private static readonly RandomizeParameter RandomizeCountPaths = new RandomizeParameter(RandomizeCountPathsKey, 1, 100);

        public const string RandomizeHasChildKeyKey = ClassName + ".HasChildKey";
        /// <summary>
        /// The true-percentage is 75, so roughly a quarter of random objects have no child key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasChildKey = new BooleanRandomizeParameter(RandomizeHasChildKeyKey, 75);

        public const string RandomizeHasParentKeyKey = ClassName + ".HasParentKey";
        private static readonly RandomizeParameter RandomizeHasParentKey = new BooleanRandomizeParameter(RandomizeHasParentKeyKey, 75);

        public const string RandomizeHopIndexKey = ClassName + ".HopIndex";
        /// <summary>
        /// Random hop indexes fall between 0 and 20.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHopIndex = new RandomizeParameter(RandomizeHopIndexKey, 0L, 20L);

        public const string RandomizeHopNetworkTypeKey = ClassName + ".HopNetworkType";
        /// <summary>
        /// Random network types are drawn from the raw values 0 to 3.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHopNetworkType = new RandomizeParameter(RandomizeHopNetworkTypeKey, 0L, 3L);

        public const string RandomizeParentKeyKey = ClassName + ".ParentKey";
        private static readonly RandomizeParameter RandomizeParentKey = new EnglishStringRandomizeParameter(RandomizeParentKeyKey, 1, 16);

        #endregion

        #region JSON-SIZE

        /// <summary>
        /// Number of JSON array elements written for each version.
        /// </summary>
        private const int JsonSizeV1 = 5;
        private const int JsonSizeV2 = 6;
        private const int JsonSizeV3 = 7;

        #endregion

        #region KEY

        private const char KeySeparator = ',';

        #endregion
  
        #region MISCELLANEOUS

        private const int DictionaryCapacityDefault = 17;
        private const int KeyRecordStringMaxLength = 85;

        #endregion

        #endregion

        #region MEMBERS

        /// <summary>
        /// Child Trace Route Hop Network Type
        /// </summary>
        private AvailableTraceRouteHopNetworkType _hopNetworkType;

        /// <summary>
        /// Hop Index within the path where the ICMP Responding IP is located
        /// </summary>
        private byte _hopIndex;

        /// <summary>
        /// Child Key of this trace-route hop
        /// </summary>
        private string _childKey;

        /// <summary>
        /// Parent Key of this trace-route hop
        /// </summary>
        private string _parentKey;

        /// <summary>
        /// Total data or averages across all paths where the ICMP Responding IP is located 
        /// as well as other data exceptions.
        /// </summary>
        private TraceRouteParentChildDatum _summary;

        /// <summary>
        /// Dictionary that contains the data for each ICMP Responding IP Address instance at 
        /// the said network hop index across all paths.
        /// </summary>
        private Dictionary<int, TraceRouteParentChildDatum> _dictionaryParentChildDatum;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Child Key of this trace-route hop.
        /// </summary>
        [DataMember]
        public string ChildKey
        {
            get { return _childKey; }
            // The child key is set through ConfigParameter.SetMember with a 255-character limit.
            set { ConfigParameter.SetMember(ref _childKey, value, 255, RandomizeChildKeyKey); }
        }

        public int CountParentChildDatum
        {
            get { return _dictionaryParentChildDatum.Count; }
        }

        [DataMember]
        public byte CountDeadHopsInBetween
        {
            get { return _summary.CountDeadHopsInBetween; }
            set { _summary.CountDeadHopsInBetween = value; }
        }

        [DataMember]
        public int CountPacketsSuccess
        {
            get { return _summary.CountPacketsSuccess; }
            set { _summary.CountPacketsSuccess = value; }
        }

        [DataMember]
        public int CountPacketsFailure
        {
            get { return _summary.CountPacketsFailure; }
            set { _summary.CountPacketsFailure = value; }
        }

        [DataMember]
        public int CountIsDestinationFailure
        {
            get { return _summary.CountIsDestinationFailure; }
            set { _summary.CountIsDestinationFailure = value; }
        }

        [DataMember]
        public int CountIsDestinationSuccess
        {
            get { return _summary.CountIsDestinationSuccess; }
            set { _summary.CountIsDestinationSuccess = value; }
        }

        /// <summary>
        /// Dictionary that contains the data for each ICMP Responding IP Address instance at 
        /// the said network hop index across all paths.
        /// </summary>
        [DataMember]
        public Dictionary<int, TraceRouteParentChildDatum> DictionaryPathData
        {
            get { return _dictionaryParentChildDatum; }
            set { _dictionaryParentChildDatum = value; }
        }

        /// <summary>
        /// Hop Index within the path where the ICMP Responding IP is located.
        /// </summary>
        [DataMember]
        public byte HopIndex
        {
            get { return _hopIndex; }
            set { _hopIndex = value; }
        }

        /// <summary>
        /// Child Trace Route Hop Network Type.
        /// </summary>
        [DataMember]
        public AvailableTraceRouteHopNetworkType HopNetworkType
        {
            get { return _hopNetworkType; }
            set { _hopNetworkType = value; }
        }

        /// <summary>
        /// Returns the number of JSON array elements written for the current version.
        /// </summary>
        /// <value>
        /// The json size.
        /// </value>
        public int JsonSize
        {
            get
            {
                switch (Version)
                {
                    // Versions 0 and 1 write 5 elements: version, parent key, child key, summary
                    // and dictionary. Version 2 adds the hop index, making 6. Version 3 and any
                    // higher version add the network type, making 7.
                    default: return JsonSizeV3;
                    case 2: return JsonSizeV2;
                    case 1:
                    case 0: return JsonSizeV1;
                }
            }
        }

        /// <summary>
        /// Unique key for this entity.
        /// </summary>
        public string KeyString
        {
            // The dead-hop count is part of the key, so the same parent and child with a different
            // number of dead hops in between counts as a separate entity.
            get { return GetKey(_hopIndex, _parentKey, _childKey, _summary.CountDeadHopsInBetween); }
        }

        /// <summary>
        /// Parent Key of this trace-route hop.
        /// </summary>
        [DataMember]
        public string ParentKey
        {
            get { return _parentKey; }
            // The parent key is set through ConfigParameter.SetMember with the same 255-character
            // limit.
            set { ConfigParameter.SetMember(ref _parentKey, value, 255, RandomizeParentKeyKey); }
        }

        /// <summary>
        /// Returns the round trip time in milliseconds for the sum of all successful paths 
        /// where the ICMP Responding IP is located.
        /// </summary>
        [DataMember]
        public int RoundTripTimeMSecTotal
        {
            get { return _summary.RoundTripTimeMSecTotal; }
            set { _summary.RoundTripTimeMSecTotal = value; }
        }

        /// <summary>
        /// Total data or averages across all paths where the ICMP Responding IP is located 
        /// as well as other data exceptions.
        /// </summary>
        public TraceRouteParentChildDatum Summary
        {
            get { return _summary; }
        }

        /// <summary>
        /// Value representing the current version written by the Write APIs 
        /// so that the receiver knows what is in that payload.
        /// </summary>
        /// <value>
        /// The current version.
        /// </value>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        /// <summary>
        /// Unique key for this entity.
        /// </summary>
        public object Key
        {
            get { return KeyString; }
        }

        #endregion

        #region CONSTRUCTOR

        public TraceRouteParentChildData()
        {
            _summary = new TraceRouteParentChildDatum();
            _dictionaryParentChildDatum = new Dictionary<int, TraceRouteParentChildDatum>();
        }

        /// <summary>
        /// Only the dead-hop count of the summary is set here. Every other counter starts at its
        /// default.
        /// </summary>
        public TraceRouteParentChildData(byte hopIndex, string parentKey, string childKey, byte countDeadHopsInBetween = default, AvailableTraceRouteHopNetworkType hopNetworkType = default)
        {
            _summary = new TraceRouteParentChildDatum();
            _dictionaryParentChildDatum = new Dictionary<int, TraceRouteParentChildDatum>();
            _hopIndex = hopIndex;
            _hopNetworkType = hopNetworkType;
            _parentKey = parentKey;
            _childKey = childKey;
            _summary.CountDeadHopsInBetween = countDeadHopsInBetween;
        }

        /// <summary>
        /// This constructor allows us to clone the object.
        /// </summary>
        /// <param name="copyFrom"></param>
        public TraceRouteParentChildData(TraceRouteParentChildData copyFrom)
            : base(copyFrom)
        {
            _hopIndex = copyFrom._hopIndex;
            _hopNetworkType = copyFrom._hopNetworkType;
            _childKey = copyFrom._childKey;
            _parentKey = copyFrom._parentKey;

            // Total data or averages across all paths where the ICMP Responding IP is located 
            // as well as other data exceptions.
            _summary = new TraceRouteParentChildDatum(copyFrom._summary);

            // Dictionary that contains the data for each ICMP Responding IP Address instance at 
            // the said network hop index across all paths.
            //
            int count = copyFrom._dictionaryParentChildDatum.Count;
            // The capacity is at least 17 and otherwise twice the source count plus one. For
            // example, 3 entries give 17 and 10 entries give 21.
            _dictionaryParentChildDatum = new Dictionary<int, TraceRouteParentChildDatum>(Math.Max(DictionaryCapacityDefault, 1 + 2 * count));
            if (0 < count)
            {
                foreach (KeyValuePair<int, TraceRouteParentChildDatum> keyValuePair in copyFrom._dictionaryParentChildDatum)
                {
                    // Each per-path datum is copied through its copy constructor, so the clone and
                    // the source do not share entries.
                    _dictionaryParentChildDatum[keyValuePair.Key] = new TraceRouteParentChildDatum(keyValuePair.Value);
                }
            }
        }

        /// <summary>
        /// DataContract deserialization does not run constructors. The summary must exist before
        /// the DataMember setters that forward into it are called.
        /// </summary>
        [OnDeserializing]
        public void InitializeFromWCF(StreamingContext context)
        {
            _summary = new TraceRouteParentChildDatum();
        }

        #endregion

        #region CONTRACT - RANDOMIZE

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #endregion

        #region HELPERS - GETTERS

        /// <summary>
        /// Query API to get the unique key for a given parent-child hop in a network path.
        /// </summary>
        /// <param name="hopIndex"></param>
        /// <param name="parentKey"></param>
        /// <param name="childKey"></param>
        /// <param name="countDeadHopsInBetween"></param>
        /// <returns></returns>
        public static string GetKey(byte hopIndex, string parentKey, string childKey, byte countDeadHopsInBetween)
        {
            StringBuilder stringBuilder = new StringBuilder(KeyRecordStringMaxLength);
            // Fields are joined in a fixed order with a comma. For example, hop 3, parent "a",
            // child "b" and 0 dead hops give "3,a,b,0".
            stringBuilder.Append(hopIndex).Append(KeySeparator).Append(parentKey).Append(KeySeparator).Append(childKey).Append(KeySeparator).Append(countDeadHopsInBetween);
            return stringBuilder.ToString();
        }

        #endregion

        #region CONTRACT - ICLONEABLE

        public object Clone()
        {
            return new TraceRouteParentChildData(this);
        }

        #endregion

        #region CONTRACT - IJSONREADERWRITER

        /// <summary>
        /// Writes this entire object including fixed length and variable length 
        /// status objects and settings data to the binary writer.
        /// </summary>
        /// <param name="writer"></param>
        public override void Write(BinaryWriter writer)
        {
            // Version No.
            base.Write(writer);
            byte version = Version;
            // Hop index is written only from version 2 and network type only from version 3. This
            // order must match Read(BinaryReader) and both JSON methods, or every later field
            // shifts.
            if (1 < version)
            {
                writer.Write(_hopIndex);

                if (2 < version)
                {
                    writer.Write((byte)_hopNetworkType);
                }
            }

            // Parent Key of this trace-route hop
            BinaryFileUtility.WriteVarString1(writer, _parentKey);

            // Child Key where this data from
            BinaryFileUtility.WriteVarString1(writer, _childKey);
            
            // Total data or averages across all paths where the ICMP Responding IP is located 
            // as well as other data exceptions.
            _summary.Write(writer);

            // Dictionary that contains the data for each ICMP Responding IP Address instance at 
            // the said network hop index across all paths.
            //
            BinaryFileUtility.WriteDictionary4(writer, _dictionaryParentChildDatum);

            // Verify this record was filled correctly
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Writes this entire object including fixed length and variable length 
        /// status objects and settings data to a JSON array object.
        /// </summary>
        /// <param name="writer"></param>
        public void Write(out JsonObject writer)
        {
            List<JsonObject> list = new List<JsonObject>(JsonSize);

            // Version No.
            byte version = Version;
            list.Add(new JsonObject((long)version));

            if (1 < version)
            {
                list.Add(new JsonObject((long)_hopIndex));

                if (2 < version)
                {
                    // The enum goes through uint before long, so the JSON integer is never
                    // sign-extended.
                    list.Add(new JsonObject((long)(uint)_hopNetworkType));
                }
            }

            // Parent Key of this trace-route hop
            list.Add(new JsonObject(_parentKey));

            // Child Key where this data from
            list.Add(new JsonObject(_childKey));

            // Total data or averages across all paths where the ICMP Responding IP is located 
            // as well as other data exceptions.
            list.Add(JsonObject.ConvertObjectToJsonObject(_summary));

            // Dictionary that contains the data for each ICMP Responding IP Address instance at 
            // the said network hop index across all paths.
            //
            list.Add(JsonObject.ConvertDictionaryToJsonObject(_dictionaryParentChildDatum));

            writer = new JsonObject(list);
        }

        /// <summary>
        /// Parses the binary reader into this object with fixed length and variable length 
        /// status objects and settings data.
        /// </summary>
        /// <param name="reader"></param>
        public override void Read(BinaryReader reader)
        {
            // Version No.
            base.Read(reader);
            byte version = Version;

            // Hop Index within the path where the ICMP Responding IP is located
            _hopIndex = default;
            _hopNetworkType = default;
            // Both fields are reset first, so a version 0 or 1 payload leaves them at their
            // defaults instead of keeping values from an earlier read.
            if (1 < version)
            {
                _hopIndex = reader.ReadByte();

                if (2 < version)
                {
                    _hopNetworkType = (AvailableTraceRouteHopNetworkType)reader.ReadByte();
                }
            }

            // Parent Key of this trace-route hop
            BinaryFileUtility.ReadVarString1(reader, ref _parentKey);

            // Child Key where this data from
            BinaryFileUtility.ReadVarString1(reader, ref _childKey);

            // Total data or averages across all paths where the ICMP Responding IP is located 
            // as well as other data exceptions.
            _summary.Read(reader);

            // Dictionary that contains the data for each ICMP Responding IP Address instance at 
            // the said network hop index across all paths.
            //
            BinaryFileUtility.ReadDictionary4(reader, ref _dictionaryParentChildDatum);

            // Verify this record was parsed correctly
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Parses the passed in JSON array into this object with fixed length and variable length 
        /// status objects and settings data.
        /// </summary>
        /// <param name="reader"></param>
        public void Read(JsonObject reader)
        {
            // Every version has at least the five shared elements, so this first check makes it
            // safe to read the version before the exact size is known.
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> list = reader.ArrayObject;
            int index = 0;

            // Version No.
            Version = (byte)list[index++].IntegerObject;

            // The version has just been set, so JsonSize now gives the exact length for that
            // version. For example, a version 3 array must hold 7 elements.
            reader.ValidateArray(JsonSize);
            byte version = Version;

            // Hop Index within the path where the ICMP Responding IP is located
            _hopIndex = default;
            _hopNetworkType = default;
            // These are the same version gates as the binary format. The index must advance in the
            // same order as Write(out JsonObject).
            if (1 < version)
            {
                _hopIndex = (byte)list[index++].IntegerObject;

                if (2 < version)
                {
                    // The value is narrowed to a byte to match the binary form, which stores the
                    // network type in one byte.
                    _hopNetworkType = (AvailableTraceRouteHopNetworkType)(byte)list[index++].IntegerObject;
                }
            }

            // Parent Key of this trace-route hop
            _parentKey = list[index++].StringObject;

            // Child Key where this data from
            _childKey = list[index++].StringObject;

            // Total data or averages across all paths where the ICMP Responding IP is located 
            // as well as other data exceptions.
            _summary.Read(list[index++]);

            // Dictionary that contains the data for each ICMP Responding IP Address instance at 
            // the said network hop index across all paths.
            //
            JsonObject.ConvertJsonObjectToDictionary(list[index++], ref _dictionaryParentChildDatum);
        }
        #endregion

        #region CONTRACT - IMONITOR 

        /// <summary>
        /// Returns the top row header in HTML to describe the column names for the body that 
        /// is returned from the API GetMonitorContent(MonitorFormat).
        /// </summary>
        /// <param name="format">Which format to output; HTML or text.</param>
        /// <returns>Text or HTML with the header based upon the format string passed.</returns>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter hw = new HtmlWriter();
            hw.Table().Tr().Th("Hop<br/>Index");
            hw.Th("Hop<br/>Network-Type");
            hw.Th("Parent<br/>Key");
            hw.Th("Child<br/>Key");
            hw.Append(_summary.GetMonitorHeader(format, false));
            hw.Th("Per-Path<br/>Parent-Child-Data");
            hw.TrEnd();
            return hw.ToString();
        }

        /// <summary>
        /// Returns the body in text or HTML corresponding to the API GetMonitorHeader(MonitorFormat).
        /// </summary>
        /// <param name="format">Which format to output; HTML or text.</param>
        /// <returns>Text or HTML with the body based upon the format string passed.</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter result = new HtmlWriter();
            result.Tr().Td(_hopIndex);
            result.Td(_hopNetworkType);
            result.Td(_parentKey);
            result.Td(_childKey);
            result.Append(_summary.GetMonitorContent(format, false));
            RenderPerPathParentChildData(result);
            result.TrEnd();
            return result.ToString();
        }

        #endregion

        #region CONTRACT - IEQUATABLE<TRACEROUTEPARENTCHILDDATA>
        public bool Equals(TraceRouteParentChildData other)
        {
            // The default comparison is deep and includes every per-path entry.
            return Equals(other, true);
        }

        public bool Equals(TraceRouteParentChildData other, bool includeChildDatumChecks)
        {
            // The counts are compared before the per-key loop. With equal counts, finding every
            // key of this instance in the other proves both hold the same key set.
            bool result = base.Equals(other)
                    && _hopIndex.Equals(other._hopIndex)
                    && _hopNetworkType.Equals(other._hopNetworkType)
                    && string.Equals(_parentKey, other._parentKey)
                    && string.Equals(_childKey, other._childKey)
                    && _summary.Equals(other._summary)
                    && CountParentChildDatum.Equals(other.CountParentChildDatum);

            int count = CountParentChildDatum;
            // Per-entry comparison runs only when asked and only when there are entries. With both
            // dictionaries empty, equality rests on the fields and summary alone.
            if (result && includeChildDatumChecks && 0 < count)
            {
                TraceRouteParentChildDatum childDatumOther = null;
                foreach (KeyValuePair<int, TraceRouteParentChildDatum> keyValuePair in _dictionaryParentChildDatum)
                {
                    result = other._dictionaryParentChildDatum.TryGetValue(keyValuePair.Key, out childDatumOther)
                            && keyValuePair.Value.Equals(childDatumOther, includeChildDatumChecks);
                    if (!result)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        #endregion

        #region CONTRACT - IRANDOMIZE

        /// <summary>
        /// Populate this entity with random but reasonable values. 
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear what needs clearing to get ready
            Clear();

            // Version No.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // Hop fields depend on the version
            byte version = Version;
            if (1 < version)
            {
                _hopIndex = RandomizeUtility.RandomByte(parameters, RandomizeHopIndex);

                if (2 < version)
                {
                    _hopNetworkType = (AvailableTraceRouteHopNetworkType)RandomizeUtility.RandomByte(parameters, RandomizeHopNetworkType);
                }
            }

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasParentKey))
            {
                // This goes through the property setter, so the 255-character limit of ParentKey
                // applies.
                ParentKey = RandomizeUtility.RandomString(parameters, RandomizeParentKey);
            }

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasChildKey))
            {
                ChildKey = RandomizeUtility.RandomString(parameters, RandomizeChildKey);
            }

            _summary.Randomize(parameters);
            // The dictionary is filled with between 1 and 100 entries, as set by
            // RandomizeCountPaths.
            RandomizeUtility.RandomizeDictionary(ref _dictionaryParentChildDatum, RandomizeUtility.RandomInt(parameters, RandomizeCountPaths));
        }

        #endregion

        #region HELPERS

        /// <summary>
        /// Reset this object back to factory condition.
        /// </summary>
        public void Clear()
        {
            _hopIndex = default;
            _hopNetworkType = default;
            _childKey = default;
            _parentKey = default;
            _summary.Clear();
            // A fresh dictionary is assigned rather than clearing the old one, so any caller
            // holding the old one through DictionaryPathData keeps its contents.
            _dictionaryParentChildDatum = new Dictionary<int, TraceRouteParentChildDatum>();
        }

        /// <summary>
        /// - Aggregate the ping child into the summary
        /// - Aggregate it into the per-path entry, creating the entry if it does not exist
        /// </summary>
        /// <param name="indexPath"></param>
        /// <param name="pingChild"></param>
        /// <param name="isDestinationSuccess"></param>
        /// <param name="dscp">DSCP value at which this protocol was sent to measure based upon the test metadata.</param>
        /// <param name="ecn">ECN value at which this protocol was sent to measure based upon the test metadata.</param>
        /// <param name="helperData"></param>
        public void Aggregate(int indexPath, IPingProperties pingChild, bool? isDestinationSuccess, byte? dscp, byte? ecn, ReportAggregationHelperData helperData = null)
        {
            // Total data or averages across all paths where the ICMP Responding IP is located 
            // as well as other data exceptions.
            _summary.Aggregate(pingChild, isDestinationSuccess, dscp, ecn, helperData);

            // Dictionary that contains the data for each ICMP Responding IP Address instance at 
            // the said network hop index across all paths.
            //
            if (_dictionaryParentChildDatum.TryGetValue(indexPath, out TraceRouteParentChildDatum parentChildDatum))
            {
                parentChildDatum.Aggregate(pingChild, isDestinationSuccess, dscp, ecn, helperData);
            }
            else
            {
                // A new entry is built from this first sample and records its own path index.
                _dictionaryParentChildDatum[indexPath] = new TraceRouteParentChildDatum(indexPath, pingChild, isDestinationSuccess, dscp, ecn, helperData);
            }
        }

        /// <summary>
        /// - Bump up the count values
        /// - Add it to the dictionary indexed by path
        /// </summary>
        /// <param name="data"></param>
        public void Aggregate(TraceRouteParentChildData data)
        {
            // - Bump up the statistics
            _summary.Aggregate(data._summary);

            // - Add it to the dictionary indexed by path
            int hashKey;
            TraceRouteParentChildDatum parentChildDatum;
            foreach (KeyValuePair<int, TraceRouteParentChildDatum> keyValuePair in data._dictionaryParentChildDatum)
            {
                hashKey = keyValuePair.Key;
                if (!_dictionaryParentChildDatum.TryGetValue(hashKey, out parentChildDatum))
                {
                    // For a path not seen here before, a copy of the incoming datum is stored, so
                    // it does not share an instance with data.
                    _dictionaryParentChildDatum[hashKey] = new TraceRouteParentChildDatum(keyValuePair.Value);
                }
                else
                {
                    // For a path already present, the incoming values are folded into the existing
                    // entry.
                    parentChildDatum.Aggregate(keyValuePair.Value);
                }
            }
        }

        /// <summary>
        /// - Aggregate the maximum segment size into the summary
        /// - Aggregate it into the existing per-path entry
        /// </summary>
        /// <param name="mss"></param>
        /// <param name="pathMtu"></param>
        /// <param name="indexPath"></param>
        /// <param name="isIpV4"></param>
        public void AggregateMaxSegmentSize(ushort? mss, int? pathMtu, int indexPath, bool? isIpV4)
        {
            // - Bump up the statistics
            _summary.AggregateMaxSegmentSize(mss, pathMtu, isIpV4);

            // - Update the existing entry indexed by path
            if (_dictionaryParentChildDatum.TryGetValue(indexPath, out TraceRouteParentChildDatum parentChildDatum))
            {
                parentChildDatum.AggregateMaxSegmentSize(mss, pathMtu, isIpV4);
            }
        }

        /// <summary>
        /// The API adjusts the dictionary hash that keeps track of the all the path 
        /// indices by remapping old path indices to new ones.
        /// </summary>
        /// <param name="dictionaryOldToNewPathIndex">Lookup dictionary for old index to new</param>
        /// <returns>The number of paths adjusted.</returns>
        public int AdjustDictionaryParentChildDatum(Dictionary<int, int> dictionaryOldToNewPathIndex)
        {
            int countRecords = _dictionaryParentChildDatum.Count;
            // An empty dictionary, or a null or empty map, changes nothing and reports 0.
            if (countRecords == 0 || dictionaryOldToNewPathIndex == null || dictionaryOldToNewPathIndex.Count == 0)
            {
                return 0;
            }
            int countRecordsAdded = 0;
            int oldPathIndex;
            int newPathIndex;

            // Iterate through the children
            foreach (KeyValuePair<int, TraceRouteParentChildDatum> nav in _dictionaryParentChildDatum)
            {
                //
                // - Get the child data hash
                // - Look up new index in the passed in dictionary
                // - Adjust the child
                //
                oldPathIndex = nav.Key;
                // Paths missing from the map keep their current index, and they are not counted in
                // the return value.
                if (dictionaryOldToNewPathIndex.TryGetValue(oldPathIndex, out newPathIndex))
                {
                    countRecordsAdded++;
                    // Only a property of the stored value changes here, not the dictionary's keys,
                    // so doing this inside the foreach is allowed.
                    nav.Value.IndexPath = newPathIndex;
                }
            }
            //
            // If we have to make adjustments to the paths, it make more sense to clean up memory 
            // here by creating a fresh hash and adding adjusted entries
            //
            if (0 < countRecordsAdded)
            {
                // The dictionary is rebuilt keyed by each entry's IndexPath, so the keys match the
                // remapped indices and not the old ones.
                Dictionary<int, TraceRouteParentChildDatum> newDictionaryChildDatum = new Dictionary<int, TraceRouteParentChildDatum>((1 + 2 * countRecords));
                foreach (TraceRouteParentChildDatum child in _dictionaryParentChildDatum.Values)
                {
                    newDictionaryChildDatum[child.IndexPath] = child;
                }
                _dictionaryParentChildDatum = newDictionaryChildDatum;
            }
            // The return value counts remapped entries, not entries in the rebuilt dictionary.
            return countRecordsAdded;
        }
        #endregion

        #region PRIVATES
        /// <summary>
        /// Render the per-path parent-child info if they exist
        /// </summary>
        /// <param name="ret"></param>
        private void RenderPerPathParentChildData(HtmlWriter ret)
        {
            //
            // For sanity... No children? I am done !
            //
            if (_dictionaryParentChildDatum.Count == 0)
            {
                // An empty cell keeps the column count in line with the "Per-Path" header column.
                ret.Td("&nbsp;");
                return;
            }

            ret.Td();

            //
            // Sort them by path index
            //
            SortedDictionary<int, TraceRouteParentChildDatum> sorted = new SortedDictionary<int, TraceRouteParentChildDatum>(_dictionaryParentChildDatum);
            ret.Table();

            //
            // For the first child, show the header
            //
            ret.Tr().Append(sorted.First().Value.GetMonitorHeader(MonitorFormat.Html)).TrEnd();

            //
            // Show content
            //
            foreach (KeyValuePair<int, TraceRouteParentChildDatum> child in sorted)
            {
                ret.Tr().Append(child.Value.GetMonitorContent(MonitorFormat.Html)).TrEnd();
            }
            ret.TableEnd();
            ret.TdEnd();
        }
        #endregion
    }
}
