/*
 * Holds one screen-level measurement record: view-controller timings, client and wire times, sales
 * counts and revenue, three packed flags, a screen name with its hash, and optional insight
 * indicators and tracepoints. Data enters through the JSON Read (compact keys, validated), the
 * binary Read, or Randomize, and leaves through the matching Write methods, which must keep the
 * same field order and conditions. The inherited Version picks the screen-name hash: version 2
 * uses a nullable 64-bit DJB2 hash, version 1 a 32-bit SDBM hash. So Version must be set before
 * ScreenName is assigned. Reporting code reads values through GetMetricValue, AggregateMeasurement
 * and GetDimensionKey; dimensions this class does not handle are passed on to the attached mobile
 * record.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
  [Serializable]
  [DataContract]
  public class GlimpseMobileScreenData : BaseVersionedData, ICloneable, IEquatable<GlimpseMobileScreenData>, IInvalidInput, IJsonReaderWriter, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered
  {
    #region enum Flags

    /// <summary>
    /// Bit values packed into the single byte _bitFlags; GetFlag and SetFlag test and change one
    /// bit at a time, so combinations such as IsConversion | StoreScreenName (0x5) are valid stored
    /// values.
    /// </summary>
    [Flags]
    public enum Flags
    {
      None       = 0,
      IsConversion    = 0x1,
      IsMemoryWarning  = 0x2,
      StoreScreenName  = 0x4
    }

    #endregion

    #region Constants

    #region Version 2

    /// <summary>
    /// Returned by CurrentVersion; any Version above 1 selects the DJB2 hash path in ScreenName,
    /// Write and Read.
    /// </summary>
    public const byte CurrentVersionValue = 2;

    #region JsonReaderWriter

    /// <summary>
    /// Short keys used by both JSON Write and JSON Read; changing one breaks round-tripping with
    /// already produced JSON. The insight data uses its own keys ("ind" and "tra") in the same
    /// dictionary.
    /// </summary>
    public const string ParameterClientTime    = "mct";
    public const string ParameterIsConversion   = "cv";
    public const string ParameterIsMemoryWarning = "mw";
    public const string ParameterSalesItems    = "ri";
    public const string ParameterSalesRevenue   = "rv";
    public const string ParameterScreenName    = "mnm";
    public const string ParameterTimestamp    = "sts";
    public const string ParameterViewControllerLoadTime = "ldt";
    public const string ParameterViewControllerWillAppearTime = "wat";
    public const string ParameterViewControllerAppearTime = "at";
    public const string ParameterWireTime    = "mwt";

    #endregion JsonReaderWriter

    public const string ClassName = "GlimpseMobileScreenData";

    public const string RandomizeVersionKey       = "GlimpseMobileScreenData.Version";
    public const string RandomizeBitFlagsKey     = "GlimpseMobileScreenData.BitFlags";
    public const string RandomizeClientTimeMSecKey    = "GlimpseMobileScreenData.ClientTimeMSec";
    public const string RandomizeHasInsightDataKey    = "GlimpseMobileScreenData.HasInsightData";
    public const string RandomizeSalesItemsKey     = "GlimpseMobileScreenData.SalesItems";
    public const string RandomizeSalesRevenueKey    = "GlimpseMobileScreenData.SalesRevenue";
    public const string RandomizeScreenNameKey     = "GlimpseMobileScreenData.ScreenName";
    public const string RandomizeTimestampKey      = "GlimpseMobileScreenData.Timestamp";
    public const string RandomizeViewControllerLoadTimeMSecKey  = "GlimpseMobileScreenData.ViewControllerLoadTimeMSec";
    public const string RandomizeViewControllerWillAppearTimeMSecKey = "GlimpseMobileScreenData.ViewControllerWillAppearTimeMSec";
    public const string RandomizeViewControllerAppearTimeMSecKey  = "GlimpseMobileScreenData.ViewControllerAppearTimeMSec";
    public const string RandomizeWireTimeMSecKey     = "GlimpseMobileScreenData.WireTimeMSec";

    /// <summary>
    /// Each parameter pairs its key with the value constraints RandomizeUtility draws from in
    /// Randomize; the version parameter lists only the current version, so randomized records use
    /// the DJB2 path.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion      = new RandomizeParameter(RandomizeVersionKey, new long[] {CurrentVersionValue});
    private static readonly RandomizeParameter RandomizeBitFlags     = new RandomizeParameter(RandomizeBitFlagsKey, 0, 7);
    private static readonly RandomizeParameter RandomizeClientTimeMSec    = new RandomizeParameter(RandomizeClientTimeMSecKey, 0, 1000);
    private static readonly RandomizeParameter RandomizeHasInsightData    = new RandomizeParameter(RandomizeHasInsightDataKey, 0, 0, 0, 0, 1);
    private static readonly RandomizeParameter RandomizeScreenName     = new EnglishStringRandomizeParameter(RandomizeScreenNameKey, 8, 16);
    private static readonly RandomizeParameter RandomizeSalesItems     = new RandomizeParameter(RandomizeSalesItemsKey, 0, 0, 1, 2, 3, 4, 5);
    private static readonly RandomizeParameter RandomizeSalesRevenue    = new RandomizeParameter(RandomizeSalesRevenueKey, 100, 1000);
    private static readonly RandomizeParameter RandomizeTimestamp     = new RandomizeParameter(RandomizeTimestampKey, 0, 100);
    private static readonly RandomizeParameter RandomizeViewControllerLoadTimeMSec  = new RandomizeParameter(RandomizeViewControllerLoadTimeMSecKey, 0, 2000);
    private static readonly RandomizeParameter RandomizeViewControllerWillAppearTimeMSec = new RandomizeParameter(RandomizeViewControllerWillAppearTimeMSecKey, 0, 2000);
    private static readonly RandomizeParameter RandomizeViewControllerAppearTimeMSec = new RandomizeParameter(RandomizeViewControllerAppearTimeMSecKey, 0, 2000);
    private static readonly RandomizeParameter RandomizeWireTimeMSec =  new RandomizeParameter(RandomizeWireTimeMSecKey, 1000, 5000);

    #endregion Version 2

    /// <summary>
    /// Initial capacity hint for the dictionary built in Write(out JsonObject); the dictionary
    /// still grows if more entries are added.
    /// </summary>
    private const int  JsonDictionaryInitialSize = 21;

    /// <summary>
    /// Upper bound on the prepared screen name's length, applied before hashing so the hash and the
    /// stored text match.
    /// </summary>
    internal const byte MaxScreenNameLength = 64;

    #endregion Constants

    #region Variables

    /// <summary>
    /// Backing byte for the Flags bits; also serialized as a whole in binary and as the BitFlags
    /// data member.
    /// </summary>
    private byte   _bitFlags;
    private byte   _salesItems;
    private DateTime _timestamp;

    private ushort?  _clientTimeMSec;
    private float?  _salesRevenue;
    /// <summary>
    /// Null means no insight data; several Add methods create it on demand, and Randomize drops it
    /// again when it ends up empty.
    /// </summary>
    private GlimpseInsightData _insightData;
    /// <summary>
    /// Only one of the two hashes is maintained for a given Version; the setter of ScreenName
    /// writes either the SDBM or the DJB2 field.
    /// </summary>
    private string  _screenName;
    private uint   _screenNameHashSDBM;
    private ulong?   _screenNameHashDJB2;
    private ushort?  _viewControllerLoadTimeMSec;
    private ushort?  _viewControllerWillAppearTimeMSec;
    private ushort?  _viewControllerAppearTimeMSec;
    private ushort?  _wireTimeMSec;

    /// <summary>
    /// Records whether the last load came from JSON (true) or binary (false); Equals relaxes its
    /// comparison when either side is JSON-loaded.
    /// </summary>
    private bool _readFromJson;

    /// <summary>
    /// Not serialized, not cleared and not copied by the copy constructor; used only as the
    /// fallback source of dimension keys and registered dimensions.
    /// </summary>
    private GlimpseMobileRecord _mobileRecord;

    #endregion Variables

    #region Properties

    [DataMember]
    public byte BitFlags
    {
      get => _bitFlags;
      set => _bitFlags = value;
    }


    [DataMember]
    public ushort? ClientTimeMSec
    {
      get => _clientTimeMSec;
      set => _clientTimeMSec = value;
    }


    public bool HasInsightData => _insightData != null;

    public bool HasInsightIndicatorData => _insightData != null && _insightData.HasIndicators;

    public bool HasInsightTracepointData => _insightData != null && _insightData.HasTracepoints;

    /// <summary>
    /// Only looks at the DJB2 hash, so a version-1 record with just an SDBM hash reports false even
    /// when it has a name.
    /// </summary>
    public bool HasScreenNameData => _screenNameHashDJB2.GetValueOrDefault() > 0 && !string.IsNullOrEmpty(_screenName);


    [DataMember]
    public GlimpseInsightData InsightData
    {
      get => _insightData;
      set => _insightData = value;
    }

    /// <summary>
    /// Ignored by data-contract serialization on its own, but still carried through the serialized
    /// BitFlags byte.
    /// </summary>
    [IgnoreDataMember]
    public bool IsConversion
    {
      get => GetFlag(Flags.IsConversion);
      set => SetFlag(Flags.IsConversion, value);
    }

    [DataMember]
    public bool IsMemoryWarning
    {
      get => GetFlag(Flags.IsMemoryWarning);
      set => SetFlag(Flags.IsMemoryWarning, value);
    }

    /// <summary>
    /// Clear resets the timestamp to DateTime.MinValue, and both writers skip it while it keeps
    /// that value.
    /// </summary>
    public bool IsValidTimestamp => !_timestamp.Equals(DateTime.MinValue);


    [DataMember]
    public byte SalesItems
    {
      get => _salesItems;
      set => _salesItems = value;
    }


    [DataMember]
    public float? SalesRevenue
    {
      get => _salesRevenue;
      set => _salesRevenue = value;
    }


    /// <summary>
    /// The stored text is the trimmed, length-limited form, never the raw input; whitespace-only
    /// input stores null.
    /// </summary>
    [DataMember]
    public string ScreenName
    {
      get => _screenName;
      set
      {
        // Version is read at assignment time, so assigning ScreenName before the version is known
        // stores the hash of the wrong family.
        if (Version > 1) {
          _screenName = PrepareScreenNameForHashDJB2(value, out _screenNameHashDJB2);
        }
        else {
          _screenName = PrepareScreenNameForHashSDBM(value, out _screenNameHashSDBM);
        }
      }
    }

    public ulong? ScreenNameHashDJB2 => _screenNameHashDJB2;

    public uint ScreenNameHashSDBM => _screenNameHashSDBM;

    /// <summary>
    /// When false, the binary format stores only the hash, and PrepareForCache discards the text.
    /// </summary>
    [IgnoreDataMember]
    public bool StoreScreenName
    {
      get => GetFlag(Flags.StoreScreenName);
      set => SetFlag(Flags.StoreScreenName, value);
    }


    [DataMember]
    public DateTime Timestamp
    {
      get => _timestamp;
      set => _timestamp = value;
    }


    [DataMember]
    public ushort? ViewControllerLoadTimeMSec
    {
      get => _viewControllerLoadTimeMSec;
      set => _viewControllerLoadTimeMSec = value;
    }


    [DataMember]
    public ushort? ViewControllerWillAppearTimeMSec
    {
      get => _viewControllerWillAppearTimeMSec;
      set => _viewControllerWillAppearTimeMSec = value;
    }


    [DataMember]
    public ushort? ViewControllerAppearTimeMSec
    {
      get => _viewControllerAppearTimeMSec;
      set => _viewControllerAppearTimeMSec = value;
    }

    /// <summary>
    /// Sum of the three view-controller timings, capped at ushort.MaxValue. It is null whenever the
    /// load time is missing, even if the other two are present. Example: load 40000, will-appear
    /// 20000, appear 10000 gives 70000, which is clamped to 65535; load 300 with only appear 150
    /// gives 450.
    /// </summary>
    public int? ViewControllerResponseTimeMSec
    {
      get
      {
        // int is used so the sum of up to three ushort values cannot overflow before the cap is
        // applied.
        int? retVal = null;

        if (_viewControllerLoadTimeMSec.HasValue) {
          retVal = _viewControllerLoadTimeMSec.Value;

          if (_viewControllerWillAppearTimeMSec.HasValue) {
            retVal += _viewControllerWillAppearTimeMSec.Value;
          }

          if (_viewControllerAppearTimeMSec.HasValue) {
            retVal += _viewControllerAppearTimeMSec.Value;
          }

          if (retVal > 65535) {
            retVal = 65535;
          }
        }

        return retVal;
      }
    }

    [DataMember]
    public ushort? WireTimeMSec
    {
      get => _wireTimeMSec;
      set => _wireTimeMSec = value;
    }


    /// <summary>
    /// Attached externally; GetDimensionKey and RegisteredDimensions fall back to it when it is
    /// set.
    /// </summary>
    public GlimpseMobileRecord MobileRecord
    {
      get => _mobileRecord;
      set => _mobileRecord = value;
    }

    #endregion Properties

    #region BaseVersionedData

    public override byte CurrentVersion => CurrentVersionValue;

    #endregion

    #region ICloneable

    public GlimpseMobileScreenData()
    {
    }

    /// <summary>
    /// Copies every serialized field. Insight data gets its own instance through its copy
    /// constructor, so changes to the clone's insight do not reach the source; _readFromJson and
    /// _mobileRecord stay at their defaults.
    /// </summary>
    public GlimpseMobileScreenData(GlimpseMobileScreenData copyFrom) : base(copyFrom)
    {
      _bitFlags      = copyFrom._bitFlags;
      _clientTimeMSec    = copyFrom._clientTimeMSec;
      _screenName      = copyFrom._screenName;
      _screenNameHashSDBM    = copyFrom._screenNameHashSDBM;
      _screenNameHashDJB2    = copyFrom._screenNameHashDJB2;
      _salesItems      = copyFrom._salesItems;
      _salesRevenue     = copyFrom._salesRevenue;
      _timestamp      = copyFrom._timestamp;
      _viewControllerAppearTimeMSec = copyFrom._viewControllerAppearTimeMSec;
      _viewControllerLoadTimeMSec  = copyFrom._viewControllerLoadTimeMSec;
      _viewControllerWillAppearTimeMSec = copyFrom._viewControllerWillAppearTimeMSec;
      _wireTimeMSec      = copyFrom._wireTimeMSec;

      if (copyFrom._insightData != null) {
        _insightData = new GlimpseInsightData(copyFrom._insightData);
      }
    }

    /// <summary>
    /// Delegates to RandomizeUtility with this class's current version and version key, so callers
    /// can request parameters for a specific record version.
    /// </summary>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    /// <summary>
    /// Normalizes a screen name before hashing: null or empty stays null, otherwise it is trimmed;
    /// if the result is empty it becomes null. If longer than MaxScreenNameLength it is cut to 64
    /// characters and trimmed again. Example: "  Home  " gives "Home"; "   " gives null; a
    /// 70-character name whose 64th character is a space yields 63 characters.
    /// </summary>
    public static string PrepareScreenNameForHash(string screenName)
    {
      string retVal = null;

      if (!string.IsNullOrEmpty(screenName)) {
        retVal = screenName.Trim();

        if (!string.IsNullOrEmpty(retVal)) {
          if (retVal.Length > MaxScreenNameLength) {
            retVal = retVal.Substring(0, MaxScreenNameLength).Trim();
          }
        }
        else {
          retVal = null;
        }
      }

      return retVal;
    }

    /// <summary>
    /// Hash is 0 when the prepared name is null, which the binary writer treats as no name present.
    /// </summary>
    public static string PrepareScreenNameForHashSDBM(string screenName, out uint hashSDBM)
    {
      var retVal = PrepareScreenNameForHash(screenName);

      hashSDBM = retVal != null ? HashUtility.SDBM(retVal) : 0;

      return retVal;
    }

    /// <summary>
    /// Non-nullable variant: a null prepared name yields hash 0, not null.
    /// </summary>
    public static string PrepareScreenNameForHashDJB2(string screenName, out ulong hashDJB2)
    {
      var retVal = PrepareScreenNameForHash(screenName);

      hashDJB2 = retVal != null ? HashUtility.DJB2_64(retVal) : 0;

      return retVal;
    }

    /// <summary>
    /// Nullable variant used by the ScreenName setter because the field is ulong?; a null prepared
    /// name yields a null hash, which makes the binary writer skip the name text.
    /// </summary>
    public static string PrepareScreenNameForHashDJB2(string screenName, out ulong? hashDJB2)
    {
      var retVal = PrepareScreenNameForHash(screenName);

      hashDJB2 = retVal != null ? HashUtility.DJB2_64(retVal) : (ulong?) null;

      return retVal;
    }

    /// <summary>
    /// Deep enough copy for insight data; see the copy constructor for what is not copied.
    /// </summary>
    public object Clone()
    {
      return new GlimpseMobileScreenData(this);
    }

    #endregion ICloneable

    #region IBinaryReaderWriter

    /// <summary>
    /// Stores the data in binary format in the specified writer.
    /// </summary>
    /// <para>Version 2</para>
    /// <param name="writer">Destination writer.</param>
    public override void Write(BinaryWriter writer)
    {
      // Base data (which includes Version) is written first so the reader knows which hash layout
      // follows.
      base.Write(writer);

      var version = Version;

      BinaryFileUtility.WriteDateTime(writer, _timestamp);

      writer.Write(_bitFlags);

      // Version 2 writes a nullable 64-bit DJB2 hash; version 1 writes a plain 32-bit SDBM hash
      // where 0 means absent.
      if (version > 1) {
        BinaryFileUtility.WriteNullable(writer, _screenNameHashDJB2);

        // The name text follows only when the flag is set and a hash exists; Read checks the same
        // two conditions from the already-read flag byte, so they must stay identical here.
        if (StoreScreenName && _screenNameHashDJB2.HasValue) {
          BinaryFileUtility.WriteVarString1(writer, _screenName);
        }
      }
      else {
        writer.Write(_screenNameHashSDBM);

        if (StoreScreenName && _screenNameHashSDBM > 0) {
          BinaryFileUtility.WriteVarString1(writer, _screenName);
        }
      }

      // Fixed order of optional values after the name block; Read consumes them in exactly this
      // order.
      BinaryFileUtility.WriteNullable(writer, _viewControllerLoadTimeMSec);
      BinaryFileUtility.WriteNullable(writer, _viewControllerWillAppearTimeMSec);
      BinaryFileUtility.WriteNullable(writer, _viewControllerAppearTimeMSec);
      BinaryFileUtility.WriteNullable(writer, _clientTimeMSec);
      BinaryFileUtility.WriteNullable(writer, _wireTimeMSec);
      writer.Write(_salesItems);
      BinaryFileUtility.WriteNullable(writer, _salesRevenue);
      // Insight data is written as a nested object (possibly null) and the record ends with an
      // end-of-record marker that Read expects.
      BinaryFileUtility.WriteObject(writer, _insightData);
      BinaryFileUtility.WriteEndOfRecord(writer);
    }

    /// <summary>
    /// Loads the data in binary format from the specified reader.
    /// </summary>
    /// <para>Version 2</para>
    /// <param name="reader">Data source reader.</param>
    public override void Read(BinaryReader reader)
    {
      // Marks this instance as binary-loaded so Equals compares full bit flags and the version via
      // the base class.
      _readFromJson = false;

      base.Read(reader);

      var version = Version;

      // Flags are read before the hash block because StoreScreenName, tested below, depends on
      // them.
      BinaryFileUtility.ReadDateTime(reader, ref _timestamp);

      _bitFlags = reader.ReadByte();

      // Cleared first so a record without stored text does not keep a name from an earlier load.
      _screenName = null;

      if (version > 1) {
        BinaryFileUtility.ReadNullable(reader, out _screenNameHashDJB2);

        if (StoreScreenName && _screenNameHashDJB2.HasValue) {
          BinaryFileUtility.ReadVarString1(reader, ref _screenName);
        }
      }
      else {
        _screenNameHashSDBM = reader.ReadUInt32();

        if (StoreScreenName && _screenNameHashSDBM > 0) {
          BinaryFileUtility.ReadVarString1(reader, ref _screenName);
        }
      }

      BinaryFileUtility.ReadNullable(reader, out _viewControllerLoadTimeMSec);
      BinaryFileUtility.ReadNullable(reader, out _viewControllerWillAppearTimeMSec);
      BinaryFileUtility.ReadNullable(reader, out _viewControllerAppearTimeMSec);
      BinaryFileUtility.ReadNullable(reader, out _clientTimeMSec);
      BinaryFileUtility.ReadNullable(reader, out _wireTimeMSec);
      _salesItems = reader.ReadByte();
      BinaryFileUtility.ReadNullable(reader, out _salesRevenue);
      BinaryFileUtility.ReadObject(reader, ref _insightData);

      // Must mirror WriteEndOfRecord in Write; any field added in Write needs the matching read
      // before this call.
      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    #endregion

    #region IJsonReaderWriter

    /// <para>Version 2</para>
    [SuppressMessage("Microsoft.Globalization", "CA1308")]
    public void Write(out JsonObject writer)
    {
      // Builds a fresh dictionary and fills it through the dictionary overload, so both JSON paths
      // emit the same keys.
      var monitorInfo = new Dictionary<string, JsonObject>(JsonDictionaryInitialSize);

      Write(monitorInfo);

      writer = new JsonObject(monitorInfo);
    }

    /// <para>Version 2</para>
    [SuppressMessage("Microsoft.Globalization", "CA1308")]
    public override void Write(IDictionary<string, JsonObject> writer)
    {
      // Every key below is added only when its value is present, so JSON produced here never
      // contains nulls, a minimum timestamp or zero sales items.
      if (IsValidTimestamp) {
        writer.Add(ParameterTimestamp, new JsonObject(DateTimeUtility.GetString(_timestamp)));
      }

      if (_clientTimeMSec.HasValue) {
        writer.Add(ParameterClientTime, new JsonObject(_clientTimeMSec.Value));
      }

      if (_wireTimeMSec.HasValue) {
        writer.Add(ParameterWireTime, new JsonObject(_wireTimeMSec.Value));
      }

      // Writes the prepared text only; the hash and StoreScreenName are not part of the JSON form.
      if (!string.IsNullOrEmpty(_screenName)) {
        writer.Add(ParameterScreenName, new JsonObject(_screenName));
      }

      if (_viewControllerLoadTimeMSec.HasValue) {
        writer.Add(ParameterViewControllerLoadTime, new JsonObject(_viewControllerLoadTimeMSec.Value));
      }

      if (_viewControllerWillAppearTimeMSec.HasValue) {
        writer.Add(ParameterViewControllerWillAppearTime, new JsonObject(_viewControllerWillAppearTimeMSec.Value));
      }

      if (_viewControllerAppearTimeMSec.HasValue) {
        writer.Add(ParameterViewControllerAppearTime, new JsonObject(_viewControllerAppearTimeMSec.Value));
      }

      // Zero items is treated as absent and omitted, matching the default that Clear sets.
      if (_salesItems > 0) {
        writer.Add(ParameterSalesItems, new JsonObject(_salesItems));
      }

      if (_salesRevenue.HasValue) {
        writer.Add(ParameterSalesRevenue, new JsonObject(_salesRevenue.Value));
      }

      // Boolean flags are written only when true, as the integer constant JsonObject.One; Read
      // sets them only when the value is exactly 1.
      if (IsConversion) {
        writer.Add(ParameterIsConversion, JsonObject.One);
      }

      if (IsMemoryWarning) {
        writer.Add(ParameterIsMemoryWarning, JsonObject.One);
      }

      // Insight data adds its own keys into the same dictionary rather than a nested object.
      _insightData?.Write(writer);
    }

    /// <para>Version 2</para>
    /// <para>Supports failing validation. HasInvalidInput will be true if any fields fails validation.</para>
    public void Read(JsonObject reader)
    {
      reader.ValidateDictionary();

      var dictionaryObject = reader.DictionaryObject;

      Read(dictionaryObject, true);
    }

    /// <para>Version 2</para>
    /// <para>Supports failing validation. HasInvalidInput will be true if any fields fails validation.</para>
    public void Read(IDictionary<string, JsonObject> reader, bool doClear)
    {
      // Marks this instance as JSON-loaded, which changes how Equals compares flags and screen
      // names.
      _readFromJson = true;

      // With doClear false, values from a previous read that are missing here are kept, and flags
      // already set stay set because Read only turns flags on.
      if (doClear) {
        Clear();
      }

      // A timestamp that is not a string is ignored and the previous value (MinValue after Clear)
      // stays.
      if (reader.TryGetValue(ParameterTimestamp, out var jsonObject)) {
        if (jsonObject.IsString) {
          _timestamp = DateTimeUtility.ConvertStringToDateTimeUtc(jsonObject.StringObject);
        }
      }

      if (reader.TryGetValue(ParameterClientTime, out jsonObject)) {
        // The GlimpseDetailsRecord validators receive a field label and this instance, the
        // IInvalidInput target that HasInvalidInput is reported on.
        _clientTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(jsonObject, "client", this);
      }

      if (reader.TryGetValue(ParameterWireTime, out jsonObject)) {
        _wireTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(jsonObject, "wire", this);
      }

      if (reader.TryGetValue(ParameterViewControllerLoadTime, out jsonObject)) {
        _viewControllerLoadTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(jsonObject, "vc-load", this);
      }

      if (reader.TryGetValue(ParameterViewControllerWillAppearTime, out jsonObject)) {
        _viewControllerWillAppearTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(jsonObject, "vc-will-appear", this);
      }

      if (reader.TryGetValue(ParameterViewControllerAppearTime, out jsonObject)) {
        _viewControllerAppearTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(jsonObject, "vc-did-appear", this);
      }

      // Goes through the property, so the name is normalized and hashed according to the current
      // Version.
      if (reader.TryGetValue(ParameterScreenName, out jsonObject)) {
        ScreenName = jsonObject.StringObject;
      }

      // Any value other than integer 1 leaves the flag untouched.
      if (reader.TryGetValue(ParameterIsConversion, out jsonObject) && jsonObject.IntegerObject == 1) {
        IsConversion = true;
      }

      if (reader.TryGetValue(ParameterIsMemoryWarning, out jsonObject) && jsonObject.IntegerObject == 1) {
        IsMemoryWarning = true;
      }

      if (reader.TryGetValue(ParameterSalesItems, out jsonObject)) {
        _salesItems = GlimpseDetailsRecord.ValidateByte(jsonObject, "sales-items", this);
      }

      if (reader.TryGetValue(ParameterSalesRevenue, out jsonObject)) {
        _salesRevenue = GlimpseDetailsRecord.ValidateFloatNullable(jsonObject, "sales-revenue", this);
      }

      // Insight data is created only when at least one of the two insight dictionaries is present,
      // and both readers share the same instance.
      if (reader.TryGetValue("ind", out jsonObject) && jsonObject.IsDictionary) {
        if (_insightData == null) {
          _insightData = new GlimpseInsightData();
        }

        _insightData.ReadInsightIndicators(jsonObject.DictionaryObject);
      }

      if (reader.TryGetValue("tra", out jsonObject) && jsonObject.IsDictionary) {
        if (_insightData == null) {
          _insightData = new GlimpseInsightData();
        }

        _insightData.ReadInsightTracepoints(jsonObject.DictionaryObject);
      }
    }

    #endregion IJsonReaderWriter

    #region IRandomize

    /// <summary>
    /// Resets all payload fields and the invalid-input marker; Version, InvalidDataLabel,
    /// _readFromJson and _mobileRecord are left as they are.
    /// </summary>
    public void Clear()
    {
      HasInvalidInput      = false;

      _bitFlags       = 0;
      _clientTimeMSec     = null;
      _insightData     = null;
      _salesItems      = 0;
      _salesRevenue     = null;
      _screenName      = null;
      _screenNameHashDJB2   = null;
      _screenNameHashSDBM   = 0;
      _timestamp       = DateTime.MinValue;
      _viewControllerLoadTimeMSec  = null;
      _viewControllerWillAppearTimeMSec = null;
      _viewControllerAppearTimeMSec = null;
      _wireTimeMSec      = null;
    }

    /// <summary>
    /// Produces an HTML key/value table of the populated fields only; the format argument is used
    /// only by the nested insight content.
    /// </summary>
    public override string GetMonitorContent(MonitorFormat format)
    {
      var monitor = new HtmlWriter();

      if (IsValidTimestamp) {
        monitor.TableKeyValueRecord("Timestamp (UTC)", DateTimeUtility.GetString(_timestamp, DateTimeUtility.Format.LongFormatZulu));
      }

      if (!string.IsNullOrEmpty(_screenName)) {
        monitor.TableKeyValueRecord("Screen-Name", _screenName);
      }

      // Shows the set Flags names rather than the raw byte.
      if (_bitFlags > 0) {
        monitor.TableKeyValueRecord("Bit-Flags", EnumerationUtility.GetBitFlagsString<Flags>(_bitFlags));
      }

      if (_clientTimeMSec.HasValue) {
        monitor.TableKeyValueRecord("Client-Time", _clientTimeMSec.Value);
      }

      if (_wireTimeMSec.HasValue) {
        monitor.TableKeyValueRecord("Wire-Time", _wireTimeMSec.Value);
      }

      if (_viewControllerLoadTimeMSec.HasValue) {
        monitor.TableKeyValueRecord("VC-Load-Time", _viewControllerLoadTimeMSec.Value);
      }

      if (_viewControllerWillAppearTimeMSec.HasValue) {
        monitor.TableKeyValueRecord("VC-Will-Appear-Time", _viewControllerWillAppearTimeMSec.Value);
      }

      if (_viewControllerAppearTimeMSec.HasValue) {
        monitor.TableKeyValueRecord("VC-Appear-Time", _viewControllerAppearTimeMSec.Value);
      }

      if (_salesItems > 0) {
        monitor.TableKeyValueRecord("Sales-Items", _salesItems);
      }

      if (_salesRevenue.HasValue) {
        monitor.TableKeyValueRecord("Sales-Revenue", _salesRevenue.Value);
      }

      if (_insightData != null) {
        monitor.Append(_insightData.GetMonitorContent(format));
      }

      return monitor.ToString();
    }

    /// <para>Version 2</para>
    public bool Equals(GlimpseMobileScreenData other)
    {
      // A JSON-loaded side skips base.Equals, so the version is not compared when data came from
      // JSON. With a JSON-loaded left side only IsConversion is compared instead of the whole flag
      // byte. Names are compared by hash only when the left side is binary-loaded and does not
      // store the name; otherwise the text is compared. Nullable values compare through
      // GetValueOrDefault, so null equals 0.
      bool retVal;

      // The _readFromJson check is only on this instance, while either side being JSON-loaded
      // skips the base comparison.
      if ((_readFromJson || other._readFromJson) || base.Equals(other)) {
        retVal = (_readFromJson ? IsConversion.Equals(other.IsConversion) : _bitFlags.Equals(other._bitFlags)) &&
            _timestamp.Equals(other._timestamp) &&
            ObjectUtility.Equals(_insightData, other._insightData) &&
            (!_readFromJson && StoreScreenName == false ?
                (_screenNameHashDJB2.GetValueOrDefault().Equals(other._screenNameHashDJB2.GetValueOrDefault()) &&
                _screenNameHashSDBM.Equals(other._screenNameHashSDBM)) :
                string.Equals(_screenName, other._screenName)) &&
            (_clientTimeMSec.GetValueOrDefault().Equals(other._clientTimeMSec.GetValueOrDefault())) &&
            (_wireTimeMSec.GetValueOrDefault().Equals(other._wireTimeMSec.GetValueOrDefault())) &&
            (_viewControllerLoadTimeMSec.GetValueOrDefault().Equals(other._viewControllerLoadTimeMSec.GetValueOrDefault())) &&
            (_viewControllerWillAppearTimeMSec.GetValueOrDefault().Equals(other._viewControllerWillAppearTimeMSec.GetValueOrDefault())) &&
            (_viewControllerAppearTimeMSec.GetValueOrDefault().Equals(other._viewControllerAppearTimeMSec.GetValueOrDefault())) &&
            (_salesItems.Equals(other._salesItems)) &&
            (_salesRevenue.GetValueOrDefault().Equals(other._salesRevenue.GetValueOrDefault()));
      }
      else {
        retVal = false;
      }

      return retVal;
    }

    /// <para>Version 2</para>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      // Clear runs first so fields not drawn below (wire time, the SDBM hash) start from their
      // reset values.
      Clear();

      // Version is drawn before ScreenName is assigned so the setter picks the hash family of the
      // drawn version.
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

      _bitFlags = RandomizeUtility.RandomByte(parameters, RandomizeBitFlags);
      _clientTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeClientTimeMSec);

      // A drawn 0 is stored as null, as are the view-controller timings below, so randomized
      // records match what the writers treat as absent.
      if (0 == _clientTimeMSec) {
        _clientTimeMSec = null;
      }

      // Assigned through the property so the name is normalized to at most 64 characters and
      // hashed.
      ScreenName = RandomizeUtility.RandomString(parameters, RandomizeScreenName);
      _timestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp);

      _salesItems = RandomizeUtility.RandomByte(parameters, RandomizeSalesItems);

      // Revenue exists only when at least one item was drawn; otherwise it stays null from Clear.
      if (_salesItems > 0) {
        _salesRevenue = RandomizeUtility.RandomFloat(parameters, RandomizeSalesRevenue);
      }

      _viewControllerLoadTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeViewControllerLoadTimeMSec);

      if (_viewControllerLoadTimeMSec == 0) {
        _viewControllerLoadTimeMSec = null;
      }

      _viewControllerWillAppearTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeViewControllerWillAppearTimeMSec);

      if (_viewControllerWillAppearTimeMSec == 0) {
        _viewControllerWillAppearTimeMSec = null;
      }

      _viewControllerAppearTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeViewControllerAppearTimeMSec);

      if (_viewControllerAppearTimeMSec == 0) {
        _viewControllerAppearTimeMSec = null;
      }

      // Randomly generated insight data without any content is discarded so HasInsightData
      // reflects real content.
      if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasInsightData)) {
        _insightData = RandomizeUtility.RandomizeObject<GlimpseInsightData>(parameters);

        if (!_insightData.HasData) {
          _insightData = null;
        }
      }
    }

    #endregion IRandomize

    #region Methods

    /// <summary>
    /// Tests one bit. Example: with _bitFlags 0x6, GetFlag(IsMemoryWarning) is true (0x6 &amp; 0x2
    /// = 0x2) and GetFlag(IsConversion) is false.
    /// </summary>
    public bool GetFlag(Flags flag)
    {
      return (_bitFlags & (byte)flag) > 0;
    }

    /// <summary>
    /// Maps a metric type to this record's raw value: nullable timings pass through as null when
    /// absent, the conversion and memory-warning metrics give 1 or 0, the screen count is always 1,
    /// and metric types not listed give null.
    /// </summary>
    public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
    {
      double? retVal = null;

      switch (metricType) {
        case AvailablePartitionTestReportMetricType.GlimpseMobileClientTime:
          retVal = _clientTimeMSec;
          break;

        case AvailablePartitionTestReportMetricType.GlimpseMobileConversionCount:
          retVal = IsConversion ? 1 : 0;
          break;

        case AvailablePartitionTestReportMetricType.GlimpseMobileDidAppearTime:
          retVal = _viewControllerAppearTimeMSec;
          break;

        case AvailablePartitionTestReportMetricType.GlimpseMobileDidLoadTime:
          retVal = _viewControllerWillAppearTimeMSec;
          break;

        case AvailablePartitionTestReportMetricType.GlimpseMobileMemoryWarningCount:
          retVal = IsMemoryWarning ? 1 : 0;
          break;

        // Returns null when there is no insight data; otherwise the value for the indicator id in
        // helperData.
        case AvailablePartitionTestReportMetricType.GlimpseMobileRobWithGlimpseInsightIndicator:
          if (_insightData != null) {
            retVal = _insightData.GetIndicatorValue(helperData.InsightIndicatorId);
          }

          break;


        case AvailablePartitionTestReportMetricType.GlimpseMobileScreenCount:
          retVal = 1;
          break;

        case AvailablePartitionTestReportMetricType.GlimpseMobileViewControllerLoadTime:
          retVal = _viewControllerLoadTimeMSec;
          break;

        case AvailablePartitionTestReportMetricType.GlimpseMobileSalesItemsTime:
          retVal = _salesItems;
          break;

        case AvailablePartitionTestReportMetricType.GlimpseMobileSalesRevenueTime:
          retVal = _salesRevenue;
          break;

        case AvailablePartitionTestReportMetricType.GlimpseMobileViewControllerResponseTime:
          retVal = ViewControllerResponseTimeMSec;
          break;

        case AvailablePartitionTestReportMetricType.GlimpseMobileWireTime:
          retVal = _wireTimeMSec;
          break;
      }

      return retVal;
    }

    /// <summary>
    /// Feeds this record's value for the metric into the measurement through GlimpseDetailsRecord
    /// helpers and returns their result; counters are incremented by flag value, and metric types
    /// not listed return false.
    /// </summary>
    public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
    {
      bool retVal = false;

      switch (metricType) {
        case AvailablePartitionTestReportMetricType.GlimpseMobileClientTime:
          retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, _clientTimeMSec, helperData);
          break;

        case AvailablePartitionTestReportMetricType.GlimpseMobileConversionCount:
          retVal = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsConversion, helperData);
          break;

        case AvailablePartitionTestReportMetricType.GlimpseMobileDidAppearTime:
          retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, _viewControllerAppearTimeMSec, helperData);
          break;

        case AvailablePartitionTestReportMetricType.GlimpseMobileDidLoadTime:
          retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, _viewControllerWillAppearTimeMSec, helperData);
          break;

        case AvailablePartitionTestReportMetricType.GlimpseMobileMemoryWarningCount:
          retVal = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsMemoryWarning, helperData);
          break;

        // No insight data means nothing is aggregated and false is returned.
        case AvailablePartitionTestReportMetricType.GlimpseMobileRobWithGlimpseInsightIndicator:
          retVal = _insightData?.AggregateMeasurement(measurement, helperData) ?? false;
          break;

        case AvailablePartitionTestReportMetricType.GlimpseMobileScreenCount:
          retVal = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
          break;

        case AvailablePartitionTestReportMetricType.GlimpseMobileViewControllerLoadTime:
          retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, _viewControllerLoadTimeMSec, helperData);
          break;

        // Zero items are skipped and return false, so they do not pull averages down the way a
        // recorded 0 would.
        case AvailablePartitionTestReportMetricType.GlimpseMobileSalesItemsTime: {
          if (_salesItems > 0) {
            retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int)_salesItems, helperData);
          }
          break;
        }

        case AvailablePartitionTestReportMetricType.GlimpseMobileSalesRevenueTime:
          retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, (double?)_salesRevenue, helperData);
          break;

        case AvailablePartitionTestReportMetricType.GlimpseMobileViewControllerResponseTime:
          retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, ViewControllerResponseTimeMSec, helperData);
          break;

        case AvailablePartitionTestReportMetricType.GlimpseMobileWireTime:
          retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, _wireTimeMSec, helperData);
          break;
      }

      return retVal;
    }

    /// <summary>
    /// Resolves the grouping key for a report filter. Screen-name and RUM keys come from the
    /// caller's delegate and become an empty string when it returns null. Insight keys come from
    /// tracepoints. Any other filter type is forwarded to the mobile record, or gives null when
    /// none is attached.
    /// </summary>
    public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
    {
      object retVal = null;

      switch (filter.FilterType) {
        case AvailableLightCustomReportNonDateKey.GlimpseMobileScreenName:
        case AvailableLightCustomReportNonDateKey.GlimpseMobileRum:
          retVal = delGenerateObject.Invoke(this, filter) ?? string.Empty;
          break;

        case AvailableLightCustomReportNonDateKey.GlimpseMobileInsight:
          // A missing associated id is treated as 0; without insight data the key is an empty
          // string.
          retVal = _insightData != null ? _insightData.GetTracepointValue(filter.FilterAssociatedObjectId.GetValueOrDefault()) : string.Empty;
          break;

        case AvailableLightCustomReportNonDateKey.GlimpseMobileDeviceToken:
          retVal = _insightData?.GetAllTracepointValues(true) ?? string.Empty;
          break;

        default:
          retVal = _mobileRecord?.GetDimensionKey(filter, delGenerateObject);
          break;
      }

      return retVal;
    }

    /// <summary>
    /// Clears only the StoreScreenName bit, so later binary writes store just the hash.
    /// </summary>
    public void ResetScreenNameFlag()
    {
      SetFlag(Flags.StoreScreenName, false);
    }

    /// <summary>
    /// Sets or clears one bit, leaving the others. Example: _bitFlags 0x5, SetFlag(IsConversion,
    /// false) masks with the byte 0xFE (~0x1), giving 0x4.
    /// </summary>
    public void SetFlag(Flags flag, bool add)
    {
      if (add) {
        _bitFlags |= (byte)flag;
      }
      else {
        _bitFlags &= (byte)~flag;
      }
    }

    /// <summary>
    /// Does nothing when either the package or the insight data is null.
    /// </summary>
    public void ApplyInsight(FeederGlimpseSite glimpseSite, FeederGlimpseSitePackage package)
    {
      if (package != null && _insightData != null) {
        _insightData.ApplyInsight(glimpseSite, package);
      }
    }

    /// <summary>
    /// Creates the insight container on first use; the result comes from the container, whose limit
    /// is maxIndicators (default 30).
    /// </summary>
    public bool AddInsightIndicator(int id, float value, byte maxIndicators = 30)
    {
      if (_insightData == null) {
        _insightData = new GlimpseInsightData();
      }

      return _insightData.AddIndicator(id, value, maxIndicators);
    }

    /// <summary>
    /// Token-keyed counterpart of AddInsightIndicator; it also creates the container on demand.
    /// </summary>
    public bool AddInsightIndicatorByToken(string id, float value)
    {
      if (_insightData == null) {
        _insightData = new GlimpseInsightData();
      }

      return _insightData.AddIndicatorByToken(id, value);
    }

    /// <summary>
    /// Same on-demand creation for tracepoints, limited by maxTracepoints (default 30).
    /// </summary>
    public bool AddInsightTracepoint(int id, string value, byte maxTracepoints = 30)
    {
      if (_insightData == null) {
        _insightData = new GlimpseInsightData();
      }

      return _insightData.AddTracepoint(id, value, maxTracepoints);
    }

    public bool AddInsightTracepointByToken(string id, string value)
    {
      if (_insightData == null) {
        _insightData = new GlimpseInsightData();
      }

      return _insightData.AddTracepointByToken(id, value);
    }

    /// <summary>
    /// Drops the name text when a DJB2 hash exists and the name is not meant to be stored; the hash
    /// stays, so equality by hash still works. A null DJB2 hash compares as not greater than 0, so
    /// version-1 records keep their text.
    /// </summary>
    public void PrepareForCache()
    {
      if (_screenNameHashDJB2 > 0 && StoreScreenName == false) {
        _screenName = null;
      }
    }

    #endregion Methods

    #region IInvalidInput

    /// <summary>
    /// Reset to false by Clear; the JSON validators report failures on this instance.
    /// </summary>
    public bool HasInvalidInput { get; set; }

    public string InvalidDataLabel { get; set; }

    #endregion IInvalidInput

    #region IReportDimensionData

    /// <summary>
    /// Prefix for this record's report dimension labels.
    /// </summary>
    public string LabelPrefix => "mobile-screen";

    #endregion IReportDimensionData

    #region IReportDimensionRegistered

    /// <summary>
    /// Builds a new list on each call: this record's four screen-level dimensions followed by those
    /// of the attached mobile record, if any.
    /// </summary>
    public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
    {
      get {
        var dimensionList = new List<AvailableLightCustomReportNonDateKey>
                {
                    AvailableLightCustomReportNonDateKey.GlimpseMobileDeviceToken,
                    AvailableLightCustomReportNonDateKey.GlimpseMobileScreenName,
                    AvailableLightCustomReportNonDateKey.GlimpseMobileRum,
                    AvailableLightCustomReportNonDateKey.GlimpseMobileInsight
                };

        if (_mobileRecord != null) {
          dimensionList.AddRange(_mobileRecord.RegisteredDimensions);
        }

        return dimensionList;
      }
    }

    /// <summary>
    /// The twelve metric types listed here match the cases handled by GetMetricValue and
    /// AggregateMeasurement; a new metric needs an entry in all three places.
    /// </summary>
    public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
    {
      get {
        var dimensionList = new List<AvailablePartitionTestReportMetricType>
                {
                    AvailablePartitionTestReportMetricType.GlimpseMobileClientTime,
                    AvailablePartitionTestReportMetricType.GlimpseMobileConversionCount,
                    AvailablePartitionTestReportMetricType.GlimpseMobileDidAppearTime,
                    AvailablePartitionTestReportMetricType.GlimpseMobileDidLoadTime,
                    AvailablePartitionTestReportMetricType.GlimpseMobileMemoryWarningCount,
                    AvailablePartitionTestReportMetricType.GlimpseMobileRobWithGlimpseInsightIndicator,
                    AvailablePartitionTestReportMetricType.GlimpseMobileScreenCount,
                    AvailablePartitionTestReportMetricType.GlimpseMobileViewControllerLoadTime,
                    AvailablePartitionTestReportMetricType.GlimpseMobileSalesItemsTime,
                    AvailablePartitionTestReportMetricType.GlimpseMobileSalesRevenueTime,
                    AvailablePartitionTestReportMetricType.GlimpseMobileViewControllerResponseTime,
                    AvailablePartitionTestReportMetricType.GlimpseMobileWireTime
                };

        return dimensionList;
      }
    }

    #endregion IReportDimensionRegistered
  }
}
