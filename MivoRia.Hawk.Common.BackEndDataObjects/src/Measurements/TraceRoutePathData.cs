using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

/////////////////////////////////////////////////////////////////////////////////
namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
            {
            /////////////////////////////////////////////////////////////////////////////
            // V5 Measurements Design
            /////////////////////////////////////////////////////////////////////////////
            // Version-5 of DataObject, new fields added to version 4 version
            // - DictionaryDscpValues
            // - DictionaryEcnValues
            /// <summary>
            /// Serialized Data Object that stores information about a Traceroute-Path 
            /// </summary>
            [DataContract, Serializable]
            public class TraceRoutePathData : BaseVersionedData, ICloneable, IEquatable<TraceRoutePathData>, IJsonReaderWriter, IKey, IMonitorHeaderContentFooter, IRandomize
                    {
                    /////////////////////////////////////////////////////////////////////////
                    // constants
                    /////////////////////////////////////////////////////////////////////////
                    /// <summary>The current binary version</summary>
                    public const byte CurrentVersionValue = 5;

                    /// <summary>Name of the Class (used for Serialization and Randomization keys)</summary>
                    public const string ClassName = "TraceRoutePathData";

                    /// <summary>Randomize version key name</summary>
                    public const string RandomizeVersionKey = ClassName + ".Version";
                    /// <summary>Randomize count Cities key name</summary>
                    public const string RandomizeCountCitiesKey = ClassName + ".CountCities";
                    /// <summary>Randomize count Countries key name</summary>
                    public const string RandomizeCountCountriesKey = ClassName + ".CountCountries";
                    /// <summary>Randomize count DSCP values key name</summary>
                    public const string RandomizeCountDscpValuesKey = ClassName + ".CountDscpValues";
                    /// <summary>Randomize count ECN values key name</summary>
                    public const string RandomizeCountEcnValuesKey = ClassName + ".CountEcnValues";
                    /// <summary>Randomize count error codes key name</summary>
                    public const string RandomizeCountErrorCodesKey = ClassName + ".CountErrorCodes";
                    /// <summary>Randomize count hops key name</summary>
                    public const string RandomizeCountHopsKey = ClassName + ".CountHops";
                    /// <summary>Randomize count packets-failure key name</summary>
                    public const string RandomizeCountPacketsFailureKey = ClassName + ".CountPacketsFailure";
                    /// <summary>Randomize count packets-success key name</summary>
                    public const string RandomizeCountPacketsSuccessKey = ClassName + ".CountPacketsSuccess";
                    /// <summary>Randomize count test-runs key name</summary>
                    public const string RandomizeCountTestRunsKey = ClassName + ".CountTestRuns";
                    /// <summary>Randomize DSCP value key name</summary>
                    public const string RandomizeDscpValueKey = ClassName + ".DscpValue";
                    /// <summary>Randomize DSCP value-count key name</summary>
                    public const string RandomizeDscpValueCountKey = ClassName + ".DscpValueCount";
                    /// <summary>Randomize ECN value key name</summary>
                    public const string RandomizeEcnValueKey = ClassName + ".EcnValue";
                    /// <summary>Randomize ECN value-count key name</summary>
                    public const string RandomizeEcnValueCountKey = ClassName + ".EcnValueCount";
                    /// <summary>Randomize flags key name</summary>
                    public const string RandomizeFlagsKey = ClassName + ".Flags";
                    /// <summary>Randomize index path key name</summary>
                    public const string RandomizeIndexPathKey = ClassName + ".IndexPath";
                    /// <summary>Randomize min mss key name</summary>
                    public const string RandomizeMinMssKey = ClassName + ".MinMiss";
                    /// <summary>Randomize min path-mtu key name</summary>
                    public const string RandomizeMinPathMtuKey = ClassName + ".MinPathMtu";
                    /// <summary>Randomize round-trip-time-msec-total key name</summary>
                    public const string RandomizeRoundTripTimeMSecTotalKey = ClassName + ".RoundTripTimeMSecTotal";
                    /// <summary>Randomize Unique-Path key name</summary>
                    public const string RandomizeUniquePathKey = ClassName + ".UniquePathKey";

                    /// <summary>The current JSON size</summary>
                    private const int JsonSizeV5 = 14;
                    /// <summary>The old JSON size for version 4</summary>
                    private const int JsonSizeV4 = 12;
                    /// <summary>The old JSON size for version 2 and 3</summary>
                    private const int JsonSizeV2 = 11;
                    /// <summary>The old JSON size for version 1</summary>
                    private const int JsonSizeV1 = 10;

                    /////////////////////////////////////////////////////////////////////////
                    // private static fields
                    /////////////////////////////////////////////////////////////////////////
                    /// <summary>Randomize version parameter</summary>
                    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
                    /// <summary>Randomize count cities parameter</summary>
                    private static readonly RandomizeParameter RandomizeCountCities = new RandomizeParameter(RandomizeCountCitiesKey, 0, 15);
                    /// <summary>Randomize count countries parameter</summary>
                    private static readonly RandomizeParameter RandomizeCountCountries = new RandomizeParameter(RandomizeCountCountriesKey, 0, 3);
                    /// <summary>Randomize count DSCP values parameter</summary>
                    private static readonly RandomizeParameter RandomizeCountDscpValues = new RandomizeParameter(RandomizeCountDscpValuesKey, new long[] { 0, 0, 0, 1, 2, 3 });
                    /// <summary>Randomize count ECN values parameter</summary>
                    private static readonly RandomizeParameter RandomizeCountEcnValues = new RandomizeParameter(RandomizeCountEcnValuesKey, new long[] { 0, 0, 0, 1, 2, 3 });
                    /// <summary>Randomize count error codes parameter</summary>
                    private static readonly RandomizeParameter RandomizeCountErrorCodes = new RandomizeParameter(RandomizeCountErrorCodesKey, new long[] { 0, 0, 0, 1, 2, 3 });
                    /// <summary>Randomize count hops parameter</summary>
                    private static readonly RandomizeParameter RandomizeCountHops = new RandomizeParameter(RandomizeCountHopsKey, 1, 30);
                    /// <summary>Randomize count packets-failure parameter</summary>
                    private static readonly RandomizeParameter RandomizeCountPacketsFailure = new RandomizeParameter(RandomizeCountPacketsFailureKey, 10, 30);
                    /// <summary>Randomize count packets-success parameter</summary>
                    private static readonly RandomizeParameter RandomizeCountPacketsSuccess = new RandomizeParameter(RandomizeCountPacketsSuccessKey, 10, 30);
                    /// <summary>Randomize count test-runs parameter</summary>
                    private static readonly RandomizeParameter RandomizeCountTestRuns = new RandomizeParameter(RandomizeCountTestRunsKey, 100, 1000);
                    /// <summary>Randomize DSCP value parameter</summary>
                    private static readonly RandomizeParameter RandomizeDscpValue = new RandomizeParameter(RandomizeDscpValueKey, 0, 16);
                    /// <summary>Randomize DSCP value-count parameter</summary>
                    private static readonly RandomizeParameter RandomizeDscpValueCount = new RandomizeParameter(RandomizeDscpValueCountKey, 1, 100);
                    /// <summary>Randomize ECN value parameter</summary>
                    private static readonly RandomizeParameter RandomizeEcnValue = new RandomizeParameter(RandomizeEcnValueKey, 0, 16);
                    /// <summary>Randomize ECN value-count parameter</summary>
                    private static readonly RandomizeParameter RandomizeEcnValueCount = new RandomizeParameter(RandomizeEcnValueCountKey, 1, 100);
                    /// <summary>Randomize flags parameter</summary>
                    private static readonly RandomizeParameter RandomizeFlags = new RandomizeParameter(RandomizeFlagsKey, 0, 32767);
                    /// <summary>Randomize index path parameter</summary>
                    private static readonly RandomizeParameter RandomizeIndexPath = new RandomizeParameter(RandomizeIndexPathKey, 0, 1000);
                    /// <summary>Randomize min MSS parameter</summary>
                    private static readonly RandomizeParameter RandomizeMinMss = new RandomizeParameter(RandomizeMinMssKey, 10, 2000);
                    /// <summary>Randomize min path-mtu parameter</summary>
                    private static readonly RandomizeParameter RandomizeMinPathMtu = new RandomizeParameter(RandomizeMinPathMtuKey, 10, 2000);
                    /// <summary>Randomize round-trip-time-msec-total parameter</summary>
                    private static readonly RandomizeParameter RandomizeRoundTripTimeMSecTotal = new RandomizeParameter(RandomizeRoundTripTimeMSecTotalKey, 1000, 100000);
                    /// <summary>Randomize Unique-Path parameter</summary>
                    private static readonly RandomizeParameter RandomizeUniquePath = new EnglishStringRandomizeParameter(RandomizeUniquePathKey, 16, 32);

                    /////////////////////////////////////////////////////////////////////////
                    // public static methods
                    /////////////////////////////////////////////////////////////////////////
                    /// <summary>
                    /// Method to perform Version specialization of the generic 
                    /// Randomize Parameters for this class. This resolves the 
                    /// generic parameter names into their version specific ones and converts ranges into 
                    /// sequences when appropriate 
                    /// </summary>
                    /// <param name="version">Version to use for specialization</param>
                    /// <param name="parameters">
                    /// Dictionary of generic Randomize Parameters to specialize.<br />
                    /// NOTE: Parameter objects from this dictionary may get added to returned dictionary 
                    ///       if they are not specific to this version.
                    /// </param>
                    /// <returns>
                    /// Dictionary of version specific Randomize Parameters to use to populate a specific version 
                    /// of this class. Randomize Parameters that are not version specific are added to this dictionary 
                    /// after the version specific ones.
                    /// </returns>
                    public static IDictionary<string, RandomizeParameter> GetVersionParameters(
                        byte version,
                        IDictionary<string, RandomizeParameter> parameters)
                        {
                        // delegate the generic code
                        return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
                        }
                    /// <summary>Clone Method to return a deep copy of this object instance</summary>
                    /// <returns>object instance of clone</returns>
                    public object Clone()
                        {
                        return new TraceRoutePathData(this);
                        }

                    /////////////////////////////////////////////////////////////////////////
                    // private fields
                    /////////////////////////////////////////////////////////////////////////
                    /// <summary>Flags</summary>
                    private AvailableTraceRoutePathFlags _flags;
                    /// <summary>Count cities</summary>
                    private byte _countCities;
                    /// <summary>Count countries</summary>
                    private byte _countCountries;
                    /// <summary>Count hops</summary>
                    private byte _countHops;
                    /// <summary>Dictionary of error codes</summary>
                    private Dictionary<int, TraceRoutePathErrorData> _dictionaryErrorCodes;
                    /// <summary>Dictionary of DSCP values</summary>
                    private Dictionary<byte, int> _dictionaryDscpValues;
                    /// <summary>Dictionary of ECN values</summary>
                    private Dictionary<byte, int> _dictionaryEcnValues;
                    /// <summary>Index path</summary>
                    private int _indexPath;
                    /// <summary>Round-trip time MSecs Total</summary>
                    private int _roundTripTimeMSecTotal;
                    /// <summary>Count packets failure</summary>
                    private int _countPacketsFailure;
                    /// <summary>Count packets success</summary>
                    private int _countPacketsSuccess;
                    /// <summary>Count test-runs</summary>
                    private int _countTestRuns;
                    /// <summary>Min MSS in versions 4 and above</summary>
                    private ushort _minMss;
                    /// <summary>Min path-mtu in versions 4 and above</summary>
                    private int _minPathMtu;
                    /// <summary>Unique-Path max of 255 chars in Versions 1 and 2, 65535 in versions 3 and above</summary>
                    private string _uniquePath;

                    /////////////////////////////////////////////////////////////////////////
                    // public properties
                    /////////////////////////////////////////////////////////////////////////
                    /// <summary>Flags binary property</summary>
                    [DataMember]
                    public AvailableTraceRoutePathFlags Flags
                        {
                        get { return _flags; }
                        set { _flags = value; }
                        }
                    /// <summary>Count cities binary property</summary>
                    [DataMember]
                    public byte CountCities
                        {
                        get { return _countCities; }
                        set { _countCities = value; }
                        }
                    /// <summary>Count countries binary property</summary>
                    [DataMember]
                    public byte CountCountries
                        {
                        get { return _countCountries; }
                        set { _countCountries = value; }
                        }
                    /// <summary>Count error codes property</summary>
                    public byte CountErrorCodes
                        {
                        // The cast to byte wraps if the dictionary ever holds more than 255
                        // entries, e.g. 256 entries report 0.
                        get { return (byte)(_dictionaryErrorCodes?.Count ?? 0); }
                        }
                    /// <summary>Count hops binary property</summary>
                    [DataMember]
                    public byte CountHops
                        {
                        get { return _countHops; }
                        set { _countHops = value; }
                        }
                    /// <summary>Indexed occurrrence in trace-route profile binary property</summary>
                    [DataMember]
                    public int IndexPath
                        {
                        get { return _indexPath; }
                        set { _indexPath = value; }
                        }
                    /// <summary>Count packets failure binary property</summary>
                    [DataMember]
                    public int CountPacketsFailure
                        {
                        get { return _countPacketsFailure; }
                        set { _countPacketsFailure = value; }
                        }
                    /// <summary>Packet loss percentage calculated property</summary>
                    [DataMember]
                    public double PacketLossPct
                        {
                        // The denominator is all packets sent, e.g. 3 failures and 17 successes
                        // give 15 percent, rounded to 3 places.
                        get { return MathUtility.GetPercentage(_countPacketsFailure, _countPacketsFailure + _countPacketsSuccess, 3); }
                        // Empty setter lets the data-contract serializer accept this computed
                        // member on load without changing state.
                        set { }
                        }
                    /// <summary>Count packets success binary property</summary>
                    [DataMember]
                    public int CountPacketsSuccess
                        {
                        get { return _countPacketsSuccess; }
                        set { _countPacketsSuccess = value; }
                        }
                    /// <summary>Count test-runs binary property</summary>
                    [DataMember]
                    public int CountTestRuns
                        {
                        get { return _countTestRuns; }
                        set { _countTestRuns = value; }
                        }
                    /// <summary>Dictionary of DSCP values binary property</summary>
                    [DataMember]
                    public Dictionary<byte, int> DictionaryDscpValues
                        {
                        get { return _dictionaryDscpValues; }
                        set { _dictionaryDscpValues = value; }
                        }
                    /// <summary>Dictionary of ECN values binary property</summary>
                    [DataMember]
                    public Dictionary<byte, int> DictionaryEcnValues
                        {
                        get { return _dictionaryEcnValues; }
                        set { _dictionaryEcnValues = value; }
                        }
                    /// <summary>Dictionary of error codes binary property</summary>
                    [DataMember]
                    public Dictionary<int, TraceRoutePathErrorData> DictionaryErrorCodes
                        {
                        get { return _dictionaryErrorCodes; }
                        set { _dictionaryErrorCodes = value; }
                        }
                    /// <summary>Size of the JSON data for this version</summary>
                    public int JsonSize
                        {
                        get
                        {
                        // Sizes: version 1 has 10 elements (version plus ten fields minus none
                        // beyond the base), version 2 adds the error-code dictionary for 11,
                        // version 4 adds min MSS and min path-MTU for 13 in writing but is checked
                        // against 12, version 5 adds the DSCP and ECN dictionaries.
                        if (4 < Version) return JsonSizeV5;
                        if (3 < Version) return JsonSizeV4;
                        if (1 < Version) return JsonSizeV2;
                        return JsonSizeV1;
                        }
                    }
                    /// <summary>Min MSS binary property in Versions 4 and above</summary>
                    [DataMember]
                    public ushort MinMss
                        {
                        get { return _minMss; }
                        set { _minMss = value; }
                        }
                    /// <summary>Min path-mtu binary property in Versions 4 and above</summary>
                    [DataMember]
                    public int MinPathMtu
                        {
                        get { return _minPathMtu; }
                        set { _minPathMtu = value; }
                        }
                    /// <summary>Round-trip time milli-seconds average calculated property</summary>
                    [DataMember]
                    public double RoundTripTimeMSecAverage
                        {
                        get
                            {
                            // Returns zero when no packet succeeded so the division never runs
                            // with a zero divisor.
                            if (0 >= _countPacketsSuccess) return 0.0;
                            // Example: total 1500 msec over 4 successful packets gives 375.0.
                            return Math.Round((double)_roundTripTimeMSecTotal / (double)_countPacketsSuccess, 3);
                            }
                        // Empty setter for the same serializer reason as PacketLossPct.
                        set { }
                        }
                    /// <summary>Round-trip time milli-seconds total binary property</summary>
                    [DataMember]
                    public int RoundTripTimeMSecTotal
                        {
                        get { return _roundTripTimeMSecTotal; }
                        set { _roundTripTimeMSecTotal = value; }
                        }
                    /// <summary>Unique-Path binary property with a Version-Specific Size</summary>
                    [DataMember]
                    public string UniquePath
                        {
                        get { return _uniquePath; }
                        set
                            {
                            // Example: with Version 2 a 300-char value is cut to its first 255
                            // chars and then trimmed, so the stored length may be below 255.
                            var maxLength = Version > 2 ? 65535 : 255;
                            // A null value is stored as an empty string, so this setter never
                            // leaves the field null; Clear and the copy constructor bypass it.
                            var temp = value ?? string.Empty;
                            if (maxLength >= temp.Length)
                                {
                                _uniquePath = temp;
                                }
                            else
                                {
                                _uniquePath = temp.Substring(startIndex: 0, length: maxLength).Trim();
                                }
                            }
                        }

                    /// <summary>
                    /// Get Current version for this class 
                    /// </summary>
                    public override byte CurrentVersion
                        {
                        get { return CurrentVersionValue; }
                        }

                    /// <summary>
                    /// A key is defined as the index path
                    /// </summary>
                    public object Key
                        {
                        // Only the index path forms the key, so two instances with different
                        // unique paths but the same index collide as keys.
                        get { return _indexPath; }
                        }

                    /////////////////////////////////////////////////////////////////////////
                    // constructors
                    /////////////////////////////////////////////////////////////////////////

                    /// <summary>
                    /// Empty constructor
                    /// </summary>
                    public TraceRoutePathData()
                        {
                        }

                    /// <summary>
                    /// Constructor that has the minimum required fields to create this class
                    /// </summary>
                    /// <param name="indexPath">Index trace-route path for this occurrence being created</param>
                    /// <param name="uniquePath">Unique-Path</param>
                    /// <param name="countHops">Count-Hops for trace-path found</param> 
                    public TraceRoutePathData(int indexPath, String uniquePath, byte countHops)
                        {
                        _indexPath = indexPath;
                        // Assigned through the property so the length limit for the current
                        // Version applies.
                        UniquePath = uniquePath;
                        _countHops = countHops;
                        }

                    /// <summary>
                    /// Copy constructor
                    /// </summary>
                    /// <param name="copyFrom"></param>
                    public TraceRoutePathData(TraceRoutePathData copyFrom) : base(copyFrom)
                        {
                        _countHops = copyFrom._countHops;
                        _countCities = copyFrom._countCities;
                        _countCountries = copyFrom._countCountries;
                        _countPacketsFailure = copyFrom._countPacketsFailure;
                        _countPacketsSuccess = copyFrom._countPacketsSuccess;
                        _countTestRuns = copyFrom._countTestRuns;
                        _flags = copyFrom._flags;
                        _indexPath = copyFrom._indexPath;
                        _minMss = copyFrom._minMss;
                        _minPathMtu = copyFrom._minPathMtu;
                        _roundTripTimeMSecTotal = copyFrom._roundTripTimeMSecTotal;
                        _uniquePath = copyFrom._uniquePath;
                        // copy dictionray of error-codes
                        var countErrorCodes = copyFrom.CountErrorCodes;
                        // An empty source dictionary leaves this one null rather than creating an
                        // empty instance.
                        if (0 < countErrorCodes)
                            {
                            _dictionaryErrorCodes = new Dictionary<int, TraceRoutePathErrorData>(countErrorCodes);
                            foreach (var kvp in copyFrom._dictionaryErrorCodes)
                                {
                                _dictionaryErrorCodes[kvp.Key] = new TraceRoutePathErrorData(kvp.Value);
                                }
                            }
                        // copy dictionray of DSCP values
                        var countDscpValues = copyFrom._dictionaryDscpValues?.Count ?? 0;
                        // DSCP counts are plain values, so copying each pair is enough to make the
                        // clone independent.
                        if (0 < countDscpValues)
                            {
                            _dictionaryDscpValues = new Dictionary<byte, int>(countDscpValues);
                            foreach (var kvp in copyFrom._dictionaryDscpValues)
                                {
                                _dictionaryDscpValues[kvp.Key] = kvp.Value;
                                }
                            }
                        // copy dictionray of ECN values
                        var countEcnValues = copyFrom._dictionaryEcnValues?.Count ?? 0;
                        if (0 < countEcnValues)
                            {
                            _dictionaryEcnValues = new Dictionary<byte, int>(countEcnValues);
                            foreach (var kvp in copyFrom._dictionaryEcnValues)
                                {
                                _dictionaryEcnValues[kvp.Key] = kvp.Value;
                                }
                            }
                        }

                    /// <summary>
                    /// Write Binary File using ASCII BitConverter format
                    /// </summary>
                    /// <param name="writer"></param>
                    public override void Write(
                        BinaryWriter writer)
                        {
                        // delegate to base class
                        base.Write(writer);
                        // write members
                        var version = Version;
                        // Versions 3 and above use the wider length prefix so the unique path can
                        // hold up to 65535 chars; versions 1 and 2 use the one-byte prefix,
                        // matching the 255 limit in the UniquePath setter.
                        if (2 < version)
                            {
                            BinaryFileUtility.WriteVarString2(writer, _uniquePath);
                            }
                        else
                            {
                            BinaryFileUtility.WriteVarString1(writer, _uniquePath);
                            }
                        // Binary layout after the string is fixed: index, flags as int32, three
                        // single bytes, four int32 counters. Read consumes them in this same
                        // order, so any change here needs a new version value.
                        writer.Write(_indexPath);
                        writer.Write((int)_flags);
                        writer.Write(_countCities);
                        writer.Write(_countCountries);
                        writer.Write(_countHops);
                        writer.Write(_countPacketsFailure);
                        writer.Write(_countPacketsSuccess);
                        writer.Write(_countTestRuns);
                        writer.Write(_roundTripTimeMSecTotal);
                        // in versions above 1
                        if (1 < version)
                            {
                            BinaryFileUtility.WriteDictionary1<int, TraceRoutePathErrorData>(
                                writer, 
                                _dictionaryErrorCodes);
                            // in versions above 3
                            if (3 < version)
                                {
                                writer.Write(_minMss);
                                writer.Write(_minPathMtu);
                                // in versions above 4
                                if (4 < version)
                                    {
                                    // A count of zero is written when the dictionary is null or
                                    // empty, so Read cannot tell the two apart and leaves the
                                    // field null in both cases.
                                    var dictionaryCount = _dictionaryDscpValues?.Count ?? 0;
                                    writer.Write(dictionaryCount);
                                    if (0 < dictionaryCount)
                                        {
                                        foreach (var kvp in _dictionaryDscpValues)
                                            {
                                            // Each entry is a one-byte key followed by an int32
                                            // count, five bytes per entry, which is what Read
                                            // expects.
                                            writer.Write(kvp.Key);
                                            writer.Write(kvp.Value);
                                            }
                                        }
                                    dictionaryCount = _dictionaryEcnValues?.Count ?? 0;
                                    writer.Write(dictionaryCount);
                                    if (0 < dictionaryCount)
                                        {
                                        foreach (var kvp in _dictionaryEcnValues)
                                            {
                                            writer.Write(kvp.Key);
                                            writer.Write(kvp.Value);
                                            }
                                        }
                                    }
                                }
                            }
                        // write end of row check
                        BinaryFileUtility.WriteEndOfRecord(writer);
                        }

                    /// <summary>
                    /// Method to write this class instance to a JSON structure for saving into a file
                    /// </summary>
                    /// <param name="writer">JSON object structure to write to</param>
                    public void Write(out JsonObject writer)
                        {
                        // create array of objects that matches the structure for this class and the Version
                        List<JsonObject> list = new List<JsonObject>(this.JsonSize);
                        // add members to array
                        var version = Version;
                        // Element order here defines the JSON array layout; Read walks the same
                        // positions by a running index.
                        list.Add(new JsonObject(version));
                        list.Add(new JsonObject(_uniquePath));
                        list.Add(new JsonObject(_indexPath));
                        list.Add(new JsonObject((int)_flags));
                        list.Add(new JsonObject(_countCities));
                        list.Add(new JsonObject(_countCountries));
                        list.Add(new JsonObject(_countHops));
                        list.Add(new JsonObject(_countPacketsFailure));
                        list.Add(new JsonObject(_countPacketsSuccess));
                        list.Add(new JsonObject(_countTestRuns));
                        list.Add(new JsonObject(_roundTripTimeMSecTotal));
                        // in versions above 1
                        if (1 < version)
                            {
                            list.Add(JsonObject.ConvertDictionaryToJsonObject<int, TraceRoutePathErrorData>(_dictionaryErrorCodes));
                            // in versions above 3
                            if (3 < version)
                                {
                                list.Add(new JsonObject(_minMss));
                                list.Add(new JsonObject(_minPathMtu));
                                // in versions above 4
                                if (4 < version)
                                    {
                                    // add dictionary of DSCP values
                                    if (0 < _dictionaryDscpValues?.Count)
                                        {
                                        var dictionary = new Dictionary<string, JsonObject>(_dictionaryDscpValues.Count);
                                        foreach (var kvp in _dictionaryDscpValues)
                                            dictionary[kvp.Key.ToString()] = new JsonObject(kvp.Value);
                                        list.Add(new JsonObject(dictionary));
                                        }
                                    else
                                        {
                                        list.Add(JsonObject.Null);
                                        }
                                    // add dictionary of ECN values
                                    if (0 < _dictionaryEcnValues?.Count)
                                        {
                                        var dictionary = new Dictionary<string, JsonObject>(_dictionaryEcnValues.Count);
                                        foreach (var kvp in _dictionaryEcnValues)
                                            dictionary[kvp.Key.ToString()] = new JsonObject(kvp.Value);
                                        list.Add(new JsonObject(dictionary));
                                        }
                                    else
                                        {
                                        list.Add(JsonObject.Null);
                                        }
                                    }
                                }
                            }
                        // create a list object from the array
                        writer = new JsonObject(list);
                        }

                    /// <summary>
                    /// Read Binary File using ASCII BitConverter format
                    /// </summary>
                    /// <param name="reader"></param>
                    public override void Read(
                        BinaryReader reader)
                        {
                        // delegate to base class
                        base.Read(reader);
                        // read members
                        var version = Version;
                        if (2 < version)
                            {
                            BinaryFileUtility.ReadVarString2(reader, ref _uniquePath);
                            }
                        else
                            {
                            BinaryFileUtility.ReadVarString1(reader, ref _uniquePath);
                            }
                        // The binary field order here must match Write exactly, field for field
                        // and version for version; reordering either side misaligns every later
                        // read.
                        _indexPath = reader.ReadInt32();
                        _flags = (AvailableTraceRoutePathFlags)reader.ReadInt32();
                        _countCities = reader.ReadByte();
                        _countCountries = reader.ReadByte();
                        _countHops = reader.ReadByte();
                        _countPacketsFailure = reader.ReadInt32();
                        _countPacketsSuccess = reader.ReadInt32();
                        _countTestRuns = reader.ReadInt32();
                        _roundTripTimeMSecTotal = reader.ReadInt32();
                        // clear dictionaries for the read
                        _dictionaryErrorCodes = null;
                        _dictionaryDscpValues = null;
                        _dictionaryEcnValues = null;
                        // in versions above 1
                        if (1 < version)
                            {
                            BinaryFileUtility.ReadDictionary1<int, TraceRoutePathErrorData>(
                                reader, 
                                ref _dictionaryErrorCodes);
                            // in versions above 3
                            if (3 < version)
                                {
                                _minMss = reader.ReadUInt16();
                                _minPathMtu = reader.ReadInt32();
                                // in versions above 4
                                if (4 < version)
                                    {
                                    // Any nonzero count allocates the dictionary; the entries are
                                    // then read as byte key plus int32 value in the order Write
                                    // produced them.
                                    var dictionaryCount = reader.ReadInt32();
                                    if (0 != dictionaryCount)
                                        {
                                        _dictionaryDscpValues = new Dictionary<byte, int>(dictionaryCount);
                                        for (var ii = 0; ii < dictionaryCount; ii++)
                                            {
                                            var key = reader.ReadByte();
                                            var datum = reader.ReadInt32();
                                            _dictionaryDscpValues[key] = datum;
                                            }
                                        }
                                    dictionaryCount = reader.ReadInt32();
                                    if (0 != dictionaryCount)
                                        {
                                        _dictionaryEcnValues = new Dictionary<byte, int>(dictionaryCount);
                                        for (var ii = 0; ii < dictionaryCount; ii++)
                                            {
                                            var key = reader.ReadByte();
                                            var datum = reader.ReadInt32();
                                            _dictionaryEcnValues[key] = datum;
                                            }
                                        }
                                    }
                                }
                            }
                        // check for end of record in binary
                        BinaryFileUtility.ReadEndOfRecord(reader);
                        }

                    /// <summary>
                    /// Method to populate a class instance from a JSON structure read from a file
                    /// </summary>
                    /// <param name="reader">JSON object structure to read from</param>
                    public void Read(JsonObject reader)
                        {
                        // validate first the array size using the "default" allowed for Version 1
                        reader.ValidateArray(JsonSizeV1);
                        var items = reader.ArrayObject;
                        var index = 0;
                        // add array of objects that matches the structure for this class and the Version
                        Version = (byte)items[index++].IntegerObject;
                        // next validate the array size using the expected size
                        reader.ValidateArray(JsonSize);
                        var version = Version;
                        // Set through the property so the version-specific length limit is applied
                        // to the loaded value.
                        UniquePath = items[index++].StringObject;
                        _indexPath = (int)items[index++].IntegerObject;
                        _flags = (AvailableTraceRoutePathFlags)(int)items[index++].IntegerObject;
                        _countCities = (byte)items[index++].IntegerObject;
                        _countCountries = (byte)items[index++].IntegerObject;
                        _countHops = (byte)items[index++].IntegerObject;
                        _countPacketsFailure = (int)items[index++].IntegerObject;
                        _countPacketsSuccess = (int)items[index++].IntegerObject;
                        _countTestRuns = (int)items[index++].IntegerObject;
                        _roundTripTimeMSecTotal = (int)items[index++].IntegerObject;
                        // clear dictionaries for the read
                        _dictionaryErrorCodes = null;
                        _dictionaryDscpValues = null;
                        _dictionaryEcnValues = null;
                        // in versions above 1
                        if (1 < version)
                            {
                            JsonObject.ConvertJsonObjectToDictionary<int, TraceRoutePathErrorData>(
                                items[index++], 
                                ref _dictionaryErrorCodes);
                            // in versions above 3
                            if (3 < version)
                                {
                                _minMss = (ushort)items[index++].IntegerObject;
                                _minPathMtu = (int)items[index++].IntegerObject;
                                // in versions above 4
                                if (4 < version)
                                    {
                                    // populate dictionary of DSCP values
                                    var jsonDscp = items[index++];
                                    // A JSON null stands for an absent or empty dictionary,
                                    // matching the JsonObject.Null written by Write.
                                    if (!jsonDscp.IsNull)
                                        {
                                        var dictionaryDscp = jsonDscp.DictionaryObject;
                                        _dictionaryDscpValues = new Dictionary<byte, int>(dictionaryDscp.Count);
                                        foreach (var kvp in dictionaryDscp)
                                            {
                                            // JSON object keys are strings, so keys written by
                                            // ToString on a byte are parsed back here; a key
                                            // outside 0 to 255 makes byte.Parse throw.
                                            var key = byte.Parse(kvp.Key);
                                            var datum = (int)kvp.Value.IntegerObject;
                                            _dictionaryDscpValues[key] = datum;
                                            }
                                        }
                                    var jsonEcn = items[index++];
                                    if (!jsonEcn.IsNull)
                                        {
                                        var dictionaryEcn = jsonEcn.DictionaryObject;
                                        _dictionaryEcnValues = new Dictionary<byte, int>(dictionaryEcn.Count);
                                        foreach (var kvp in dictionaryEcn)
                                            {
                                            var key = byte.Parse(kvp.Key);
                                            var datum = (int)kvp.Value.IntegerObject;
                                            _dictionaryEcnValues[key] = datum;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    /// <summary>
                    /// Get HTML string for monitor header.
                    /// </summary>
                    /// <param name="format">Monitor format being written to</param>
                    /// <returns>string</returns>
                    public override string GetMonitorHeader(MonitorFormat format)
                        {
                        // create HTML writer
                        var writer = new HtmlWriter();
                        // create HTML header entry
                        writer
                            .Table().Tr()
                                .Th("Index<br/>Path")
                                .Th("Unique<br/>Path")
                                .Th("Count<br/>Test-Runs")
                                .Th("Count<br/>Packets-Success")
                                .Th("Count<br/>Packets-Failure")
                                .Th("Round-Trip-Time<br/>Total (msec)")
                                .Th("Flags")
                                .Th("Count<br/>Hops")
                                .Th("Count<br/>Cities")
                                .Th("Count<br/>Countries")
                                // write version 4 headers
                                .Th("Min<br/>MSS")
                                .Th("Min<br/>Path-MTU")
                                // write version 2 ending header
                                .Th("Error<br/>Codes")
                                // write version 5 headers
                                .Th("DSCP<br/>Values")
                                .Th("ECN<br/>Values")
                                .TrEnd();
                            // send resulting string
                            return writer.ToString();
                            }

                    /// <summary>
                    /// Get HTML string for monitor content.
                    /// </summary>
                    /// <param name="format">Monitor format being written to</param>
                    /// <returns>string</returns>
                    public override string GetMonitorContent(MonitorFormat format)
                        {
                        // create HTML writer
                        var writer = new HtmlWriter();
                        // create HTML content entry
                        writer
                            .Tr()
                                .Td(_indexPath, "right")
                                .Td(_uniquePath)
                                .Td(_countTestRuns, "right")
                                .Td(_countPacketsSuccess, "right")
                                .Td(_countPacketsFailure, "right")
                                .Td(_roundTripTimeMSecTotal.ToString("n0", CultureInfo.InvariantCulture), "right")
                                .Td(EnumerationUtility.GetBitFlagsString<AvailableTraceRoutePathFlags>((long)_flags, false, true))
                                .Td(_countHops, "right")
                                .Td(_countCities, "right")
                                .Td(_countCountries, "right")
                                // write version 4 data
                                .Td(_minMss, "right")
                                .Td(_minPathMtu, "right")
                                // write version 2 data
                                .Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dictionaryErrorCodes))
                                // version 5, DSCP and ECN Values
                                .Td();
                            // The cell always holds either a nested key-value table or a space,
                            // keeping the column count equal to the header's.
                            if (0 < _dictionaryDscpValues?.Count)
                                {
                                writer.Table();
                                foreach (var kvp in _dictionaryDscpValues)
                                    {
                                    writer.TableKeyValueRecord(kvp.Key.ToString(), kvp.Value);
                                    }
                                writer.TableEnd();
                                }
                            else
                                {
                                writer.Space();
                                }
                            writer.TdEnd().Td();
                            if (0 < _dictionaryEcnValues?.Count)
                                {
                                writer.Table();
                                foreach (var kvp in _dictionaryEcnValues)
                                    {
                                    writer.TableKeyValueRecord(kvp.Key.ToString(), kvp.Value);
                                    }
                                writer.TableEnd();
                                }
                            else
                                {
                                writer.Space();
                                }
                            writer.TdEnd().TrEnd();
                        // send resulting string
                        return writer.ToString();
                        }

                    /// <summary>
                    /// Equals method for this class that accounts for properties being null.
                    /// </summary>
                    /// <param name="other"></param>
                    /// <returns>bool</returns>
                    public bool Equals(TraceRoutePathData other)
                        {
                        return this.Equals(other, true);
                        }

                    /// <summary>
                    /// Getter method to return is the index-path is equal for this instance and the other instance.
                    /// </summary>
                    /// <param name="other">Instance being compared to</param>
                    /// <param name="includeIndexPath">Flag if to include index-path in comparison</param>
                    /// <returns>boolean</returns>
                    public bool Equals(TraceRoutePathData other, bool includeIndexPath)
                        {
                        // Error codes are compared by values in enumeration order, not by key, so
                        // two dictionaries with the same entries inserted in different orders can
                        // compare unequal.
                        var countErrorCodes = this.CountErrorCodes;
                        return base.Equals(other)
                            && (!includeIndexPath || _indexPath.Equals(other._indexPath))
                            && String.Equals(_uniquePath ?? String.Empty, other._uniquePath ?? String.Empty)
                            && _countCities.Equals(other._countCities)
                            && _countCountries.Equals(other._countCountries)
                            && _countHops.Equals(other._countHops)
                            && _countPacketsFailure.Equals(other._countPacketsFailure)
                            && _countPacketsSuccess.Equals(other._countPacketsSuccess)
                            && _countTestRuns.Equals(other._countTestRuns)
                            && _flags.Equals(other._flags)
                            && _roundTripTimeMSecTotal.Equals(other._roundTripTimeMSecTotal)
                            && countErrorCodes.Equals(other.CountErrorCodes)
                            && _minMss.Equals(other._minMss)
                            && _minPathMtu.Equals(other._minPathMtu)
                            && ((0 == countErrorCodes) || _dictionaryErrorCodes.Values.SequenceEqual(other._dictionaryErrorCodes.Values))
                            && ObjectUtility.SafeSequenceEqual<KeyValuePair<byte, int>>(_dictionaryDscpValues, other._dictionaryDscpValues)
                            && ObjectUtility.SafeSequenceEqual<KeyValuePair<byte, int>>(_dictionaryEcnValues, other._dictionaryEcnValues)
                            ;
                        }

                    /// <summary>
                    /// Randomize method to populate this object with random variables.
                    /// </summary>
                    /// <param name="parameters">Dictionary of Parameter Name, Parameter value pairs</param>
                    public void Randomize(
                        IDictionary<string, RandomizeParameter> parameters)
                        {
                        // clear current values
                        Clear();
                        // get next version to use in resolving version conditional fields
                        this.Version = parameters.RandomByte(TraceRoutePathData.RandomizeVersion);
                        var version = this.Version;
                        // populate base version of this class
                        this._indexPath = parameters.RandomInt(RandomizeIndexPath);
                        this._countCities = parameters.RandomByte(RandomizeCountCities);
                        this._countCountries = parameters.RandomByte(RandomizeCountCountries);
                        this._countHops = parameters.RandomByte(RandomizeCountHops);
                        this._countPacketsFailure = parameters.RandomInt(RandomizeCountPacketsFailure);
                        this._countPacketsSuccess = parameters.RandomInt(RandomizeCountPacketsSuccess);
                        this._countTestRuns = parameters.RandomInt(RandomizeCountTestRuns);
                        this._flags = (AvailableTraceRoutePathFlags)parameters.RandomShort(RandomizeFlags);
                        this._roundTripTimeMSecTotal = parameters.RandomInt(RandomizeRoundTripTimeMSecTotal);
                        this.UniquePath = parameters.RandomString(RandomizeUniquePath);
                        // populate version-2 portion of this class
                        if (1 < version)
                            {
                            RandomizeUtility.RandomizeDictionary(ref _dictionaryErrorCodes, parameters, parameters.RandomByte(RandomizeCountErrorCodes));
                            // populate version-4 portion of this class
                            if (3 < version)
                                {
                                this._minMss = parameters.RandomUShort(RandomizeMinMss);
                                this._minPathMtu = parameters.RandomInt(RandomizeMinPathMtu);
                                // populate version 5 portion of this class
                                if (4 < version)
                                    {
                                    // Keys are drawn at random, so duplicate keys overwrite each
                                    // other and the dictionary may end with fewer entries than the
                                    // drawn count.
                                    var countValues = parameters.RandomByte(RandomizeCountDscpValues);
                                    if (0 != countValues)
                                        {
                                        _dictionaryDscpValues = new Dictionary<byte, int>(countValues);
                                        for (byte index = 0; index < countValues; index++)
                                            _dictionaryDscpValues[parameters.RandomByte(RandomizeDscpValue)] = parameters.RandomInt(RandomizeDscpValueCount);
                                        }
                                    countValues = parameters.RandomByte(RandomizeCountEcnValues);
                                    if (0 != countValues)
                                        {
                                        _dictionaryEcnValues = new Dictionary<byte, int>(countValues);
                                        for (byte index = 0; index < countValues; index++)
                                            _dictionaryEcnValues[parameters.RandomByte(RandomizeEcnValue)] = parameters.RandomInt(RandomizeEcnValueCount);
                                        }
                                    }
                                }
                            }
                        }

                    /// <summary>
                    /// Getter method to return a flag indicator if the value is defined
                    /// </summary>
                    /// <param name="flag">Value to check if defined</param>
                    /// <returns>Flag indicating if value is defined</returns>
                    public bool HasFlag(
                        AvailableTraceRoutePathFlags flag)
                        {
                        // True when any bit of the given flag is set, not only when all of them
                        // are; also true-tested as positive, so a flag value using the sign bit
                        // would read as unset.
                        return (0 < (int)(_flags & flag));
                        }

                    /// <summary>
                    /// Clear method to set all members of this class to default values
                    /// </summary>
                    public void Clear()
                        {
                        _countCities = 0;
                        _countCountries = 0;
                        _countHops = 0;
                        _countPacketsSuccess = 0;
                        _countPacketsFailure = 0;
                        _countTestRuns = 0;
                        _dictionaryDscpValues = null;
                        _dictionaryEcnValues = null;
                        _dictionaryErrorCodes = null;
                        _flags = AvailableTraceRoutePathFlags.None;
                        _indexPath = 0;
                        _minMss = 0;
                        _minPathMtu = 0;
                        _roundTripTimeMSecTotal = 0;
                        _uniquePath = null;
                        }

                    /// <summary>
                    /// Method to aggregate (add) in a Ping Object's pass/fail count and RttMSecs into this object
                    /// </summary>
                    /// <param name="ping">IPingProperties object to aggregate Pass/Fail and RTTMsecs</param>
                    /// <param name="errorCode">ErrorCode of test-run</param>
                    /// <param name="mss">MSS of test-run</param>
                    /// <param name="pathMtu">Path-MTU of test-run</param>
                    /// <param name="dscp">Dscp of test-run</param>
                    /// <param name="ecn">Ecn of test-run</param>
                    public void Aggregate(
                        IPingProperties ping,
                        int errorCode,
                        ushort? mss,
                        int? pathMtu,
                        byte? dscp,
                        byte? ecn)
                        {
                        // check for ping RTT values
                        var pingRttMSecs = ping?.GetRoundTripTimes();
                        // A null ping or null list adds nothing to the packet counters, but the
                        // test run is still counted below.
                        var countPingRttMSecs = pingRttMSecs?.Count ?? 0;
                        for (int index = 0; countPingRttMSecs > index; index++)
                            {
                            // A null entry counts as a lost packet; only entries with a value add
                            // to the round-trip total and to the success count.
                            var rttMsecsRecord = pingRttMSecs[index];
                            if (rttMsecsRecord.HasValue)
                                {
                                _roundTripTimeMSecTotal += rttMsecsRecord.Value;
                                _countPacketsSuccess += 1;
                                }
                            else
                                {
                                _countPacketsFailure += 1;
                                }
                            }
                        // calculate min-mss if any present
                        if (0 < mss.GetValueOrDefault())
                            {
                            _minMss = (0 == _minMss) ? mss.Value : Math.Min(_minMss, mss.Value);
                            }
                        // calculate min-path mtu if any present
                        if (0 < pathMtu.GetValueOrDefault())
                            {
                            _minPathMtu = (0 == _minPathMtu) ? pathMtu.Value : Math.Min(_minPathMtu, pathMtu.Value);
                            }
                        // calculate DSCP if present
                        if (dscp.HasValue)
                            {
                            // The dictionary is created lazily on the first value, so it stays
                            // null until a DSCP value is seen.
                            if (null == _dictionaryDscpValues) _dictionaryDscpValues = new Dictionary<byte, int>();
                            // A missing key leaves the count at zero, so the first occurrence
                            // stores 1.
                            _dictionaryDscpValues.TryGetValue(dscp.Value, out var countRecord);
                            _dictionaryDscpValues[dscp.Value] = ++countRecord;
                            }
                        // calculate ECN if present
                        if (ecn.HasValue)
                            {
                            if (null == _dictionaryEcnValues) _dictionaryEcnValues = new Dictionary<byte, int>();
                            _dictionaryEcnValues.TryGetValue(ecn.Value, out var countRecord);
                            _dictionaryEcnValues[ecn.Value] = ++countRecord;
                            }
                        // Delegates so that the test-run counter and error codes are updated the
                        // same way as a run without ping data.
                        Aggregate(errorCode);
                        }

                    /// <summary>
                    /// Method to aggregate (add) in a test-run and its error code into this object
                    /// </summary>
                    /// <param name="errorCode">ErrorCode of test-run</param>
                    public void Aggregate(
                        int errorCode)
                        {
                        // The run is counted even when there is no error code.
                        _countTestRuns += 1;
                        // check for any error code
                        if (0 >= errorCode) return;
                        // add dictionary if not already added
                        if (null == _dictionaryErrorCodes) _dictionaryErrorCodes = new Dictionary<int, TraceRoutePathErrorData>();
                        // look for error code record
                        if (!_dictionaryErrorCodes.TryGetValue(errorCode, out var errorCodeData))
                            {
                            // A new record starts at one occurrence for this code.
                            errorCodeData = new TraceRoutePathErrorData(errorCode, 1);
                            _dictionaryErrorCodes.Add(errorCode, errorCodeData);
                            }
                        else
                            {
                            errorCodeData.ErrorCounter += 1;
                            }
                        }

                    /// <summary>
                    /// Method to aggregate (add) in another Aggregated Object's pass/fail count and RttMSecs
                    /// </summary>
                    /// <param name="data">Other TraceRoutePathData to aggregate into this object</param>
                    public void Aggregate(
                        TraceRoutePathData data)
                        {
                        // Counters are summed with no overflow check; int sums wrap if totals
                        // exceed int.MaxValue.
                        _countPacketsFailure += data._countPacketsFailure;
                        _countPacketsSuccess += data._countPacketsSuccess;
                        _countTestRuns += data._countTestRuns;
                        _roundTripTimeMSecTotal += data._roundTripTimeMSecTotal;
                        // aggregate dictionary of error codes
                        if (0 < data.CountErrorCodes)
                            {
                            if (null == _dictionaryErrorCodes) _dictionaryErrorCodes = new Dictionary<int, TraceRoutePathErrorData>();
                            TraceRoutePathErrorData errorData;
                            int key;
                            foreach (var kvp in data._dictionaryErrorCodes)
                                {
                                key = kvp.Key;
                                // New codes get a copy of the incoming record so later aggregation
                                // here does not change the other object's data.
                                if (!_dictionaryErrorCodes.TryGetValue(key, out errorData))
                                    {
                                    errorData = new TraceRoutePathErrorData(kvp.Value);
                                    _dictionaryErrorCodes.Add(key, errorData);
                                    }
                                else
                                    {
                                    errorData.Aggregate(kvp.Value);
                                    }
                                }
                            }
                        // aggregate min-values
                        if (0 != data._minMss)
                            {
                            _minMss = (0 == _minMss) ? data._minMss : Math.Min(_minMss, data._minMss);
                            }
                        if (0 != data._minPathMtu)
                            {
                            _minPathMtu = (0 == _minPathMtu) ? data._minPathMtu : Math.Min(_minPathMtu, data._minPathMtu);
                            }
                        // aggregate DSCP dictionary
                        if (null != data._dictionaryDscpValues)
                            {
                            if (null == _dictionaryDscpValues)
                                {
                                // When this side has none, the other side's counts are copied into
                                // a new dictionary rather than shared.
                                _dictionaryDscpValues = new Dictionary<byte, int>(data._dictionaryDscpValues);
                                }
                            else
                                {
                                foreach (var kvp in data._dictionaryDscpValues)
                                    {
                                    // Missing keys start from zero, so counts from both objects
                                    // add per key, e.g. 3 and 4 for the same DSCP give 7.
                                    _dictionaryDscpValues.TryGetValue(kvp.Key, out var count);
                                    _dictionaryDscpValues[kvp.Key] = count + kvp.Value;
                                    }
                                }
                            }
                        // aggregate ECN dictionary
                        if (null != data._dictionaryEcnValues)
                            {
                            if (null == _dictionaryEcnValues)
                                {
                                _dictionaryEcnValues = new Dictionary<byte, int>(data._dictionaryEcnValues);
                                }
                            else
                                {
                                foreach (var kvp in data._dictionaryEcnValues)
                                    {
                                    _dictionaryEcnValues.TryGetValue(kvp.Key, out var count);
                                    _dictionaryEcnValues[kvp.Key] = count + kvp.Value;
                                    }
                                }
                            }
                        }
                    }

            /////////////////////////////////////////////////////////////////////////////
            // V5 Measurements Design
            /////////////////////////////////////////////////////////////////////////////
            }
