using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{

#pragma warning disable CA1066 // Implement IEquatable when overriding Object.Equals

    /// <summary>Collects information specific to the full 5-Tuple combination not just the child because
    /// there are situations where two or more 5-Tuple combinations appear to node along a path.
    /// 5-Tuple is SrcAddress, DstAddress, Protocol, SrcPort, DstPort</summary>
    [Serializable]
    [DataContract]
    public class TraceRouteParentChildData : BaseVersionedData, ICloneable, IEquatable<TraceRouteParentChildData>, IJsonReaderWriter, IKey, IMonitorHeaderContentFooter, IRandomize
    {
        private static readonly RandomizeParameter RandomizeVersion= new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeChildKey= new EnglishStringRandomizeParameter(RandomizeChildKeyKey, 1, 16);
        private static readonly RandomizeParameter RandomizeCountPaths= new RandomizeParameter(RandomizeCountPathsKey, 1, 100);
        private static readonly RandomizeParameter RandomizeHasChildKey= new BooleanRandomizeParameter(RandomizeHasChildKeyKey, 75);
        private static readonly RandomizeParameter RandomizeHasParentKey= new BooleanRandomizeParameter(RandomizeHasParentKeyKey, 75);
        private static readonly RandomizeParameter RandomizeHopIndex= new RandomizeParameter(RandomizeHopIndexKey, 0, 20);
        /// <summary>
        /// The range starts at the byte value of Unknown, so randomized network types begin at
        /// Unknown.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHopNetworkType= new RandomizeParameter(RandomizeHopNetworkTypeKey,(byte) AvailableTraceRouteHopNetworkType.Unknown, 3);
        private static readonly RandomizeParameter RandomizeParentKey= new EnglishStringRandomizeParameter(RandomizeParentKeyKey, 1, 16);

        /// <summary>Version = 3, added HopNetworkType</summary>
        public const byte CurrentVersionValue= 3;
        /// <summary>Name recording this record in error messages</summary>
        public const string ClassName= "TraceRouteParentChildData";
        /// <summary>Version for client key for randomization</summary>
        public const string RandomizeVersionKey= "TraceRouteParentChildData.Version";
        /// <summary>Child IP address key for randomization</summary>
        public const string RandomizeChildKeyKey= "TraceRouteParentChildData.ChildKey";
        /// <summary>Count of Paths to return from randomization</summary>
        public const string RandomizeCountPathsKey= "TraceRouteParentChildData.CountPaths";
        /// <summary>Key to whether this instance has a child IP address/key</summary>
        public const string RandomizeHasChildKeyKey= "TraceRouteParentChildData.HasChildKey";
        /// <summary>Key to whether this instance has a parent IP address/key</summary>
        public const string RandomizeHasParentKeyKey= "TraceRouteParentChildData.HasParentKey";
        /// <summary>Key to randomize record hop index</summary>
        public const string RandomizeHopIndexKey= "TraceRouteParentChildData.HopIndex";
        /// <summary>Key to randomize record hop network type</summary>
        public const string RandomizeHopNetworkTypeKey= "TraceRouteParentChildData.HopNetworkType";
        /// <summary>Parent IP address key for randomization</summary>
        public const string RandomizeParentKeyKey = "TraceRouteParentChildData.ParentKey";

        private const int JsonSizeV1= 5;
        private const int JsonSizeV2= 6;
        private const int JsonSizeV3= 7;

        private const char KeySeparator= ',';
        /// <summary>
        /// The default capacity for per-path dictionaries created by the copy constructor.
        /// </summary>
        private const int DictionaryCapacityDefault= 17;
        private const int KeyRecordStringMaxLength= 85;

        // V3
        private AvailableTraceRouteHopNetworkType _hopNetworkType;
        // V2
        private byte _hopIndex;

        private string _childKey;
        private string _parentKey;
        private TraceRouteParentChildDatum _summary;
        private Dictionary<int, TraceRouteParentChildDatum> _dictionaryParentChildDatum;
        #region public properties

        /// <summary>ToString format: The child IP address/key, or 'server' is empty; used to uniquely identify the row in a report</summary>
        [DataMember]
        public string ChildKey
        {
            get
            {
                return _childKey;
            }
            set
            {
                // The value is stored through ConfigParameter.SetMember with a length limit of
                // 255.
                ConfigParameter.SetMember(ref _childKey, value, 255, RandomizeChildKeyKey, ConfigParameter.SetMemberOptions.None);
            }
        }

        /// <summary>Get the count of objects in DictionaryParentChildDatum</summary>
        public int CountParentChildDatum
        {
            get
            {
                return _dictionaryParentChildDatum.Count;
            }
        }

        /// <summary>ToString format: Summarized number of TRACE Probe Results whose next network node (the Child) was unreachable</summary>
        [DataMember]
        public byte CountDeadHopsInBetween
        {
            get
            {
                return (_summary.CountDeadHopsInBetween);
            }
            set
            {
                _summary.CountDeadHopsInBetween= value;
            }
        }

        /// <summary>ToString format: Summarized number of successes sending to the Child</summary>
        [DataMember]
        public int CountPacketsSuccess
        {
            get
            {
                return (_summary.CountPacketsSuccess);
            }
            set
            {
                _summary.CountPacketsSuccess= value;
            }
        }

        /// <summary>ToString format: Summarized number of failures sending to the Child</summary>
        [DataMember]
        public int CountPacketsFailure
        {
            get
            {
                return (_summary.CountPacketsFailure);
            }
            set
            {
                _summary.CountPacketsFailure= value;
            }
        }

        /// <summary>ToString format: Summarized number of failures sending success</summary>
        [DataMember]
        public int CountIsDestinationFailure
        {
            get
            {
                return (_summary.CountIsDestinationFailure);
            }
            set
            {
                _summary.CountIsDestinationFailure= value;
            }
        }

        /// <summary>ToString format: Summarized number of successes sending success</summary>
        [DataMember]
        public int CountIsDestinationSuccess
        {
            get
            {
                return (_summary.CountIsDestinationSuccess);
            }
            set
            {
                _summary.CountIsDestinationSuccess= value;
            }
        }

        /// <summary>Per-Path Parent-Child data, mapping PathIndex to TraceRouteParentChildDatum</summary>
        [DataMember]
        public Dictionary<int, TraceRouteParentChildDatum> DictionaryPathData
        {
            get
            {
                return _dictionaryParentChildDatum;
            }
            set
            {
                // This is stored as given, with no copy and no null check. A null value here makes
                // CountParentChildDatum, Equals and the monitor rendering throw.
                _dictionaryParentChildDatum= value; // may be null easier than using SetMember
            }
        }

        /// <summary>ToString format: HopIndex; Index of the current node from the source to destination</summary>
        [DataMember]
        public byte HopIndex
        {
            get
            {
                return (_hopIndex);
            }
            set
            {
                _hopIndex= value;
            }
        }

        /// <summary>ToString format: HopNetworkType; IP network type of this hop, if known</summary>
        [DataMember]
        public AvailableTraceRouteHopNetworkType HopNetworkType
        {
            get
            {
                return (_hopNetworkType);
            }
            set
            {
                _hopNetworkType= value;
            }
        }

        /// <summary>Get the size of the Write/Read(reader) JSON array</summary>
        public int JsonSize
        {
            get
            {
                // Version 1 has 5 elements (version, parent, child, summary, dictionary). V2 adds
                // HopIndex for 6, and V3 adds HopNetworkType for 7.
                return (Version > 2) ? (JsonSizeV3) : ((Version > 1) ? (JsonSizeV2) : (JsonSizeV1));
            }
        }

        /// <summary>KeyString that provides a single string which serializes all the member variables of class that
        /// may serve as a unique index into ParentChildData datum</summary>
        /// <remarks>Many ParentChildData datum items may map into a single child, but not multiple parents</remarks>
        public string KeyString
        {
            get
            {
                // The key includes CountDeadHopsInBetween, so the same parent and child at the
                // same hop with a different dead-hop count give a different key.
                return (GetKey(_hopIndex, _parentKey, _childKey, _summary.CountDeadHopsInBetween));
            }
        }

        /// <summary>ToString format: Last Node Parent, the upstream networking Node in the TRACE packet route leading to ChildAddress</summary>
        [DataMember]
        public string ParentKey
        {
            get
            {
                return _parentKey;
            }
            set
            {
                ConfigParameter.SetMember(ref _parentKey, value, 255, RandomizeParentKeyKey, ConfigParameter.SetMemberOptions.None);
            }
        }

        /// <summary>ToString format: Summarized Time between the outgoing and incoming TRACE packet to this Server instance (in Milliseconds);
        /// only includes time for Success results</summary>
        [DataMember]
        public int RoundTripTimeMSecTotal
        {
            get
            {
                return (_summary.RoundTripTimeMSecTotal);
            }
            set
            {
                _summary.RoundTripTimeMSecTotal= value;
            }
        }

        /// <summary>Summary information for the ParentChildData, aggregated across all paths</summary>
        public TraceRouteParentChildDatum Summary
        {
            get
            {
                return (_summary);
            }
        }
        #endregion

        #region public override properties
        /// <summary>Get the current version of this object</summary>
        public override byte CurrentVersion
        {
            get
            {
                return (CurrentVersionValue);
            }
        }
        #endregion

        #region object Properties
        /// <summary>Return a string to represent this TraceRouteParentChildData</summary>
        /// <returns>A string to represent this TraceRouteParentChildData</returns>
        public object Key
        {
            get
            {
                return KeyString;
            }
        }
        #endregion
        #region public methods
        /// <summary>Create an empty TraceRouteParentChildData</summary>
        public TraceRouteParentChildData()
            : base()
        {
            _summary= new TraceRouteParentChildDatum();
            // Every constructor creates the summary and the dictionary, so the summary properties
            // and CountParentChildDatum can be used right away.
            _dictionaryParentChildDatum= new Dictionary<int, TraceRouteParentChildDatum>();
        }
        /// <summary>Create an empty TraceRouteParentChildData</summary>
        /// <param name="hopIndex">The hop index of the node counting outwards from the source packet. The starting packet to the network is 0.</param>
        /// <param name="parentKey">Node Parent, the upstream networking Node in the TRACE packet route leading to ChildKey</param>
        /// <param name="childKey">The networking Node that is downstream of the ParentKey, that is being checked as reachable in this link.
        /// It may not respond to pings or TRACEs if configured not to.</param>
        /// <param name="countDeadHopsInBetween">Only set for IP addresses we know are Parent hops: Summarized number of TRACE Probe Results whose next network node (the Child) was unreachable</param>
        /// <param name="hopNetworkType">The IP network type of the current hop, if known</param>
        public TraceRouteParentChildData(byte hopIndex, string parentKey, string childKey, byte countDeadHopsInBetween= 0,
                                         AvailableTraceRouteHopNetworkType hopNetworkType= AvailableTraceRouteHopNetworkType.Unknown)
            : base()
        {
            _summary= new TraceRouteParentChildDatum();
            _dictionaryParentChildDatum= new Dictionary<int, TraceRouteParentChildDatum>();
            _hopIndex= hopIndex;
            _hopNetworkType= hopNetworkType;
            _parentKey= parentKey;
            _childKey= childKey;
            // The dead-hop count is kept in the summary, and it is part of KeyString.
            _summary.CountDeadHopsInBetween= countDeadHopsInBetween;
        }
        /// <summary>Create an empty TraceRouteParentChildData from a template to copy</summary>
        /// <param name="copyFrom">The TraceRouteParentChildData to copy from</param>
        public TraceRouteParentChildData(TraceRouteParentChildData copyFrom)
            : base(copyFrom)
        {
            _hopIndex= copyFrom._hopIndex;
            _hopNetworkType= copyFrom._hopNetworkType;
            _childKey= copyFrom._childKey;
            _parentKey= copyFrom._parentKey;
            // The summary is copied, not shared, so changing the clone's counts leaves the source
            // unchanged.
            _summary= new TraceRouteParentChildDatum(copyFrom._summary);
            // deep copy
            int count= copyFrom._dictionaryParentChildDatum.Count;
            // The capacity is at least 17, and otherwise 1 + 2 × count. For example, copying 20
            // paths gives a capacity of 41.
            _dictionaryParentChildDatum= new Dictionary<int, TraceRouteParentChildDatum>(Math.Max(DictionaryCapacityDefault, 1 + 2 * count));
            if (0 < count)
            {
                foreach (KeyValuePair<int, TraceRouteParentChildDatum> kvp in copyFrom._dictionaryParentChildDatum)
                {
                    // Each per-path datum is copied, so the clone and the source can be aggregated
                    // independently.
                    _dictionaryParentChildDatum[kvp.Key]= new TraceRouteParentChildDatum(kvp.Value);
                }
            }
        }
        #endregion


        #region IO public methods
        /// <summary>Initialize from WCF, since there are no [Serialized] fields we need to have a final WCF step to set these fields as they would in a constructor</summary>
        /// <remarks>Requires [System.Runtime.Serialization.OnDeserializing]</remarks>
        /// <param name="context">Not used</param>
        [OnDeserializing()]
        public void InitializeFromWCF(StreamingContext context)
        {
            // OnDeserializing runs before any member is set, and constructors are not called.
            // Without this line, the summary-backed DataMember setters such as CountPacketsSuccess
            // would dereference a null _summary.
            _summary= new TraceRouteParentChildDatum();
        }

        /// <summary>Get dictionary of parameters needed to write data to requested version</summary>
        /// <param name="version">The requested version of the data</param>
        /// <param name="parameters">The random parameters in effect</param>
        /// <returns>Get dictionary of parameters needed to write data to requested version</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
        }

        /// <summary>KeyString that provides a single string which serializes all the member variables of class that
        /// may serve as a unique index into ParentChildData datum</summary>
        /// <remarks>Many ParentChildData datum items may map into a single child, but not multiple parents</remarks>
        /// <param name="hopIndex">The hop index of the node counting outwards from the source packet. The starting packet to the network is 0.</param>
        /// <param name="parentKey">Node Parent, the upstream networking Node in the TRACE packet route leading to ChildKey</param>
        /// <param name="childKey">The networking Node that is downstream of the ParentKey, that is being checked as reachable in this link.
        /// It may not respond to pings or TRACEs if configured not to.</param>
        /// <param name="countDeadHopsInBetween">Only set for IP addresses we know are Parent hops: Summarized number of TRACE Probe Results whose next network node (the Child) was unreachable
        /// </param>
        /// <returns>Key string</returns>
        public static string GetKey(byte hopIndex, string parentKey, string childKey, byte countDeadHopsInBetween)
        {
            // For hop 3, parent "a", child "b" and 0 dead hops, this builds "3,a,b,0". The
            // capacity is only an initial size; longer keys still work.
            StringBuilder builder= new StringBuilder(KeyRecordStringMaxLength);
            builder
                .Append(hopIndex)
                .Append(KeySeparator)
                .Append(parentKey)
                .Append(KeySeparator)
                .Append(childKey)
                .Append(KeySeparator)
                .Append(countDeadHopsInBetween);
            return (builder.ToString());
        }
        #endregion

        #region ICloneable implementation
        /// <summary>Return a deep copy clone of this TraceRouteParentChildData</summary>
        /// <returns>The deep copy clone of this TraceRouteParentChildData</returns>
        public object Clone()
        {
            return (new TraceRouteParentChildData(this));
        }

        #endregion
        #region BaseVersionedData - Write implementation + helpers
        /// <summary>Write this object to its stream writer</summary>
        /// <param name="writer">The writer stream reader, see binaryWriter</param>
        public override void Write(BinaryWriter writer)
        {
            // The base writes the version first, and the fields below depend on it. The order here
            // must match Read exactly: V2 HopIndex, V3 network type, then parent, child, summary,
            // per-path dictionary and end-of-record marker.
            base.Write(writer);
            byte version= Version;
            // V2
            if (1 < version)
            {
                // HopIndex is written only for version 2 and up, and the network type only for
                // version 3 and up, so older readers still see the V1 layout.
                writer.Write(_hopIndex);
                // V3
                if (2 < version)
                {
                    writer.Write((byte) _hopNetworkType);
                }
            }

            // V1
            BinaryFileUtility.WriteVarString1(writer, _parentKey);
            BinaryFileUtility.WriteVarString1(writer, _childKey);
            _summary.Write(writer);
            BinaryFileUtility.WriteDictionary4(writer, _dictionaryParentChildDatum);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }
        #endregion

        #region BaseVersionedData - Write JSON
        /// <summary>Write this into a JSON array writer</summary>
        /// <param name="writer">The JSON array writer to write into</param>
        public void Write(out JsonObject writer)
        {
            List<JsonObject> list= new List<JsonObject>(JsonSize);

            byte version= Version;
            // The version must be the first array element, because Read(JsonObject) takes it from
            // index 0 before it knows the array length.
            list.Add(new JsonObject(version));
            // V2
            if (1 < version)
            {
                list.Add(new JsonObject(_hopIndex));
                // V3
                if (2 < version)
                {
                    list.Add(new JsonObject((uint) _hopNetworkType));
                }
            }

            list.Add(new JsonObject(_parentKey));
            list.Add(new JsonObject(_childKey));
            list.Add(JsonObject.ConvertObjectToJsonObject(_summary));
            list.Add(JsonObject.ConvertDictionaryToJsonObject(_dictionaryParentChildDatum));
            writer= new JsonObject(list);
        }
        #endregion
        #region BaseVersionedData - Read implementation

        /// <summary>Reinitialize object, by reading what was written, from the reader</summary>
        /// <param name="reader">The reader stream reader, see binaryReader</param>
        public override void Read(BinaryReader reader)
        {
            // The base read sets Version, and the branches below use it to decide which optional
            // fields are present in the stream.
            base.Read(reader);
            byte version= Version;
            // Fields from later versions are reset first, so reading a V1 record leaves HopIndex 0
            // and HopNetworkType Unknown rather than values kept from an earlier read.
            _hopIndex= 0;
            _hopNetworkType= AvailableTraceRouteHopNetworkType.Unknown;
            // V2
            if (1 < version)
            {
                _hopIndex= reader.ReadByte();
                // V3
                if (2 < version)
                {
                    _hopNetworkType= (AvailableTraceRouteHopNetworkType) reader.ReadByte();
                }
            }
            // V1
            BinaryFileUtility.ReadVarString1(reader, ref _parentKey);
            BinaryFileUtility.ReadVarString1(reader, ref _childKey);
            _summary.Read(reader);
            BinaryFileUtility.ReadDictionary4(reader, ref _dictionaryParentChildDatum);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }
        #endregion

        #region BaseVersionedData - Read JSON implementation

        /// <summary>Fill this from a JSON array reader</summary>
        /// <param name="reader">The JSON array reader to read from, in which the Version Number is the first element of the array</param>
        public void Read(JsonObject reader)
        {
            // The version sits in the first element, so only the V1 minimum length can be checked
            // before it is read; the full length for that version is checked right after.
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> array= reader.ArrayObject;
            int index= 0;
            // Setting Version first changes JsonSize, so the second ValidateArray checks against
            // the length that matches the stored version: 5 elements for V1, 6 for V2, 7 for V3.
            Version= (byte) array[index++].IntegerObject;
            reader.ValidateArray(JsonSize);
            byte version= Version;
            // As in the binary Read, fields added in V2 and V3 get their defaults when an older
            // version is read.
            _hopIndex= 0;
            _hopNetworkType= AvailableTraceRouteHopNetworkType.Unknown;
            // V2
            if (1 < version)
            {
                _hopIndex= (byte) array[index++].IntegerObject;
                // V3
                if (2 < version)
                {
                    // The value goes through byte before the enum cast, matching the binary form,
                    // which stores the network type as one byte.
                    _hopNetworkType= (AvailableTraceRouteHopNetworkType) (byte) array[index++].IntegerObject;
                }
            }
            _parentKey= array[index++].StringObject;
            _childKey= array[index++].StringObject;
            _summary.Read(array[index++]);
            JsonObject.ConvertJsonObjectToDictionary(array[index++], ref _dictionaryParentChildDatum);
        }
        #endregion

        #region IMonitorHeaderContentFooter Members

        /// <summary>Return a string representing the Monitor Header for this interval of Hawk Summary data</summary>
        /// <param name="format">The Monitor Format</param>
        /// <returns>A string representing the Monitor Header for this this interval of Hawk Summary data</returns>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter ret= new HtmlWriter();
            ret.Table().Tr()
            .Th("Hop<br/>Index")
            .Th("Hop<br/>Network-Type")
            .Th("Parent<br/>Key").Th("Child<br/>Key")
            .Append(_summary.GetMonitorHeader(format, false))
            .Th("Per-Path<br/>Parent-Child-Data")
            .TrEnd();
            return (ret.ToString());
        }
        #endregion

        #region IMonitorHeaderContentFooter Members

        /// <summary>Return a string representing the Monitor Content for this interval of Hawk Summary data</summary>
        /// <param name="format">The Monitor Format</param>
        /// <returns>A string representing the Monitor Content for this interval of Hawk Summary data</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter ret= new HtmlWriter();
            ret.Tr()
            .Td(_hopIndex)
            .Td(_hopNetworkType)
            .Td(_parentKey).Td(_childKey)
            .Append(_summary.GetMonitorContent(format, false));
            // This adds the last cell, which must line up with the "Per-Path Parent-Child-Data"
            // header column.
            RenderPerPathParentChildData(ret);
            ret.TrEnd();
            return (ret.ToString());
        }
        #endregion IMonitorHeaderContentFooter Members

        #region IEquatable<TraceRouteParentChildData>
        /// <summary>Test for object equality, checks everything including Child-Datum</summary>
        /// <param name="other">The other object, of the same type, to compare to</param>
        /// <returns>True if objects are equal, otherwise false</returns>
        public bool Equals(TraceRouteParentChildData other)
        {
            return Equals(other, true);
        }

        /// <summary>Test for object equality, including the other object's data members</summary>
        /// <param name="other">The other object, of the same type, to compare to</param>
        /// <param name="includeChildDatumChecks">If true, will test includ all Child-Datum object checks else not</param>
        /// <returns>True if objects are equal, otherwise false</returns>
        public bool Equals(TraceRouteParentChildData other, bool includeChildDatumChecks)
        {
            bool ret= base.Equals(other)
                && _hopIndex.Equals(other._hopIndex)
                && _hopNetworkType.Equals(other._hopNetworkType)
                && string.Equals(_parentKey, other._parentKey)
                && string.Equals(_childKey, other._childKey)
                && _summary.Equals(other._summary)
                && CountParentChildDatum.Equals(other.CountParentChildDatum);
            var countParentChildDatum= CountParentChildDatum;
            // When includeChildDatumChecks is false, only the path count is compared, not the
            // per-path contents.
            if (ret && includeChildDatumChecks && 0 < countParentChildDatum)
            {
                TraceRouteParentChildDatum otherValue;
                foreach (KeyValuePair<int, TraceRouteParentChildDatum> kvp in _dictionaryParentChildDatum)
                {
                    ret= other._dictionaryParentChildDatum.TryGetValue(kvp.Key, out otherValue)
                        && kvp.Value.Equals(otherValue, includeChildDatumChecks);
                    if (!ret)
                    {
                        break;
                    }
                }
            }
            return (ret);
        }
        #endregion IEquatable

        #region IRandomize Members

        /// <summary>Randomize this object for testing purposes only</summary>
        /// <param name="parameters">The randomize object parameters to use</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear resets every field first, so fields for versions above the randomized one keep
            // their defaults.
            Clear();
            Version= RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version= Version;
            // V2
            if (1 < version)
            {
                _hopIndex= RandomizeUtility.RandomByte(parameters, RandomizeHopIndex);
                // V3
                if (2 < version)
                {
                    _hopNetworkType= (AvailableTraceRouteHopNetworkType) RandomizeUtility.RandomByte(parameters, RandomizeHopNetworkType);
                }
            }
            // With the default 75 percent setting, about one record in four keeps a null
            // ParentKey, and the same holds for ChildKey. This exercises null keys through write
            // and read.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasParentKey)) ParentKey= RandomizeUtility.RandomString(parameters, RandomizeParentKey);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasChildKey)) ChildKey= RandomizeUtility.RandomString(parameters, RandomizeChildKey);
            _summary.Randomize(parameters);
            // Fills the per-path dictionary with between 1 and 100 entries by default, as set in
            // RandomizeCountPaths.
            RandomizeUtility.RandomizeDictionary(ref _dictionaryParentChildDatum, (int) RandomizeUtility.RandomInt(parameters, RandomizeCountPaths));
        }

        /// <summary>Clear private members to default values</summary>
        public void Clear()
        {
            _hopIndex= 0;
            _hopNetworkType= AvailableTraceRouteHopNetworkType.Unknown;
            _childKey= null;
            _parentKey= null;
            _summary.Clear();
            // A new dictionary is assigned rather than clearing the old one, so any dictionary
            // obtained earlier from DictionaryPathData keeps its contents.
            _dictionaryParentChildDatum= new Dictionary<int, TraceRouteParentChildDatum>();
        }
        #endregion

        #region public methods

        /// <summary>Aggregate the source packet with an additional network Child Node</summary>
        /// <param name="indexPath">The index of the path within the base location</param>
        /// <param name="pingChild">The object of the ping child</param>
        /// <param name="isDestinationSuccess">The packet reached the destination successfully, or false if failed</param>
        /// <param name="dscp">The differentiated services code point, pass in null if not provided</param>
        /// <param name="ecn">The explicit congestion notification, pass in null if not provided</param>
        /// <param name="helperData">Report aggregation workspace, optional for callers, may be null</param>
        public void Aggregate(int indexPath, IPingProperties pingChild, bool? isDestinationSuccess, byte? dscp, byte? ecn, ReportAggregationHelperData helperData= null)
        {
            // update this "entire-instance" summary
            _summary.Aggregate(pingChild, isDestinationSuccess, dscp, ecn, helperData);
            // update the specific Path
            TraceRouteParentChildDatum file;
            // A path seen for the first time gets a new datum built from this single probe. Later
            // probes for that path add to it.
            if (_dictionaryParentChildDatum.TryGetValue(indexPath, out file))
                file.Aggregate(pingChild, isDestinationSuccess, dscp, ecn, helperData);
            else
                _dictionaryParentChildDatum[indexPath]= new TraceRouteParentChildDatum(indexPath, pingChild, isDestinationSuccess, dscp, ecn, helperData);
        }

        /// <summary>Aggregate an additional path</summary>
        /// <param name="data">The Path to add</param>
        public void Aggregate(TraceRouteParentChildData data)
        {
            // update this "entire-instance" summary
            _summary.Aggregate(data._summary);
            // update the specific path
            int indexPath;
            TraceRouteParentChildDatum file;
            foreach (KeyValuePair<int, TraceRouteParentChildDatum> kvp in data._dictionaryParentChildDatum)
            {
                indexPath= kvp.Key;
                // Paths missing here take a copy of the incoming datum. Paths already present are
                // summed into the existing datum.
                if (!_dictionaryParentChildDatum.TryGetValue(indexPath, out file))
                    _dictionaryParentChildDatum[indexPath]= new TraceRouteParentChildDatum(kvp.Value);
                else
                    file.Aggregate(kvp.Value);
            }
        }

        /// <summary>Aggregate the TCP MSS along a packet path</summary>
        /// <param name="mss">The new TCP MaxSegmentSize</param>
        /// <param name="pathMtu">The new TCP Path Maximum Transmission Unit</param>
        /// <param name="indexPath">The index of the path within the base location</param>
        /// <param name="isIpV4">Whether the probe result was IPv4 (true), IPv6 (false), or unknown (null)</param>
        public void AggregateMaxSegmentSize(ushort? mss, int? pathMtu, int indexPath, bool? isIpV4)
        {
            // update this "entire-instance" summary
            _summary.AggregateMaxSegmentSize(mss, pathMtu, isIpV4);
            // update the specifi Path
            TraceRouteParentChildDatum file;
            // Only paths that already exist are updated. An unknown indexPath changes only the
            // summary.
            if (_dictionaryParentChildDatum.TryGetValue(indexPath, out file))
                file.AggregateMaxSegmentSize(mss, pathMtu, isIpV4);
        }

        /// <summary>Given an old to new path index lookup table, update our DictionaryParentChildDatum with the path indices</summary>
        /// <param name="dictionaryOldToNewPathIndex">The map of old to new path indices</param>
        /// <returns>The count of path indices that were adjusted</returns>
        public int AdjustDictionaryParentChildDatum(Dictionary<int, int> dictionaryOldToNewPathIndex)
        {
            // count is captured before remapping and used to size the rebuilt dictionary at 1 + 2
            // × count.
            int count= _dictionaryParentChildDatum.Count;
            // An empty dictionary or an empty or null map means nothing to remap, so 0 is returned
            // with the dictionary left as it is.
            if (count == 0 || (dictionaryOldToNewPathIndex?.Count ?? 0) == 0)
            {
                return (0);
            }
            int ret= 0;
            int indexCurrent;
            int indexAdjusted;
            foreach (KeyValuePair<int, TraceRouteParentChildDatum> kvp in _dictionaryParentChildDatum)
            {
                indexCurrent= kvp.Key;
                if (dictionaryOldToNewPathIndex.TryGetValue(indexCurrent, out indexAdjusted))
                {
                    ret++;
                    // Only the datum's IndexPath changes inside the loop. The dictionary keys are
                    // left alone, because changing the dictionary while enumerating it would
                    // throw.
                    kvp.Value.IndexPath= indexAdjusted;
                }
            }
            // The dictionary is rebuilt keyed by the new IndexPath values. If two paths map to the
            // same new index, the later one enumerated replaces the earlier.
            if (0 < ret)
            {
                Dictionary<int, TraceRouteParentChildDatum> dictionaryPathData= new Dictionary<int, TraceRouteParentChildDatum>(1 + 2 * count);
                foreach (TraceRouteParentChildDatum value in _dictionaryParentChildDatum.Values)
                {
                    dictionaryPathData[value.IndexPath]= value;
                }
                _dictionaryParentChildDatum= dictionaryPathData;
            }
            return (ret);
        }
        #endregion

        #region private methods
        private void RenderPerPathParentChildData(HtmlWriter ret)
        {
            // An empty cell is still written, so the row keeps the same column count as the
            // header.
            if (_dictionaryParentChildDatum.Count == 0)
            {
                ret.Td("&nbsp;");
                return;
            }
            ret.Td();
            // The entries are sorted by path index so that the nested table lists paths in order.
            SortedDictionary<int, TraceRouteParentChildDatum> perPathData= new SortedDictionary<int, TraceRouteParentChildDatum>(_dictionaryParentChildDatum);
            ret.Table();
            // The nested header comes from the first datum, which exists because the empty case
            // returned above. The default MonitorFormat is used instead of the caller's format.
            ret.Tr().Append(perPathData.First().Value.GetMonitorHeader(default(MonitorFormat))).TrEnd();
            foreach (KeyValuePair<int, TraceRouteParentChildDatum> row in perPathData)
            {
                ret.Tr().Append(row.Value.GetMonitorContent(default(MonitorFormat))).TrEnd();
            }
            ret.TableEnd().TdEnd();
        }
        #endregion
    }
}
