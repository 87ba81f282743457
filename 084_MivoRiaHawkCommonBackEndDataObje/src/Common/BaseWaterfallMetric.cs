/*
 * Abstract base for a waterfall entry: a name stored as a UrlCompact plus a start offset in
 * milliseconds. Derived classes supply the load time, connection index and further details. The
 * entry serializes three ways. The binary form writes base data, start time, URL and an
 * end-of-record marker, and the NoEndOfRecord variants let overrides insert fields before that
 * marker. The JSON form is a positional array starting with version, start time and URL, and
 * DataContract covers the third. Static helpers convert seconds to milliseconds and format them,
 * using negative values to mean "less than one millisecond". Sorting is by start time, then
 * normalized load time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
  /// <summary>
  /// BaseWaterfallMetric is the abstract base class that all versioned waterfall metrics derive from. It's primary use
  /// is for waterfall rendering; the waterfall can display a collection of these generic objects.
  /// </summary>
  [Serializable]
  [CPDataContract(58)]
  [DataContract]
  [KnownType(typeof(Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeWaterfallMetric))]
  [KnownType(typeof(Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeConnectionHttpWaterfallMetric))]
  public abstract class BaseWaterfallMetric : BaseVersionedData, IComparable, IComparable<BaseWaterfallMetric>,
    IEquatable<BaseWaterfallMetric>, IJsonReaderInherited, IKey, ITestWaterfallMetric
  {
    public const byte CurrentVersionValue = 1;

    public const string RandomizeStartTimeMSecKey = "BaseWaterfallMetric.StartTimeMSec";
    public const string RandomizeVersionKey = "BaseWaterfallMetric.Version";

    /// <summary>
    /// Equals the three entries Write(out JsonObject) adds; JsonSize is virtual so a subclass can
    /// report a longer array, and Read validates against it.
    /// </summary>
    protected const int JsonSizeV1 = 3;

    internal const string NullString = "(null)";
    /// <summary>
    /// These two strings are what GetTimingString shows for negative (sub-millisecond) timings, in
    /// milliseconds and seconds respectively.
    /// </summary>
    internal const string LessThanOneMSec = "<1";
    internal const string LessThanOneThousandanthOfASec = "<0.001";

    /// <summary>
    /// Keys passed to the CPMember attributes on StartTimeMSec and UrlForSerialization.
    /// </summary>
    private const string JsonKeyStartTimeMsec = "ST";
    private const string JsonKeyUrlCompact = "UC";

    private const byte ByteKeyStartTimeMsec = 1;
    private const byte ByteKeyUrlCompact = 2;

    private static readonly RandomizeParameter RandomizeStartTimeMSec =
      new RandomizeParameter(RandomizeStartTimeMSecKey, 0, 5000);

    private static readonly RandomizeParameter RandomizeVersion =
      new RandomizeParameter(RandomizeVersionKey, new[] {(long)CurrentVersionValue});

    #region Fields

    /// <summary>
    /// Skipped by runtime serialization; the URL still reaches DataContract output through the Name
    /// member, named "FullUrl".
    /// </summary>
    [NonSerialized] // it's internal and fileds don't work
    protected UrlCompact _urlCompact;

    /// <summary>
    /// The StartTimeMSec setter clamps negatives to 0, but the constructors, Read and Randomize
    /// assign this field without clamping.
    /// </summary>
    private int _startTimeMSec;

    #endregion

    protected BaseWaterfallMetric()
      : this(CurrentVersionValue) { }

    protected BaseWaterfallMetric(byte version)
      : this(version, null) { }

    protected BaseWaterfallMetric(string name)
      : this(CurrentVersionValue, name) { }

    protected BaseWaterfallMetric(string name, int startTimeMSec)
      : this(CurrentVersionValue, name, startTimeMSec) { }

    protected BaseWaterfallMetric(byte version, string name)
      : this(version, name, 0) { }

    /// <summary>
    /// Every constructor chain ends here; a null name yields an empty UrlCompact, so _urlCompact is
    /// non-null after construction.
    /// </summary>
    protected BaseWaterfallMetric(byte version, string name, int startTimeMSec)
      : base(version)
    {
      _urlCompact = null != name ? new UrlCompact(name) : new UrlCompact();
      _startTimeMSec = startTimeMSec;
    }

    /// <summary>
    /// A new UrlCompact instance is built from the source rather than sharing its reference.
    /// </summary>
    protected BaseWaterfallMetric(BaseWaterfallMetric copyFrom)
      : base(copyFrom)
    {
      _urlCompact = new UrlCompact(copyFrom._urlCompact);
      _startTimeMSec = copyFrom._startTimeMSec;
    }

    #region Properties

    [DataMember(Name = "ConnectionIndex")]
    public abstract short ConnectionIndex { get; set; }

    public bool IsHttps
    {
      get { return _urlCompact.IsSchemeHttps; }
    }

    public bool HasName
    {
      get { return !String.IsNullOrEmpty(Name); }
    }

    public UrlCompact UrlCompactObject
    {
      get { return _urlCompact; }
    }

    [CPMember(ByteKeyUrlCompact, JsonKey = JsonKeyUrlCompact)]
    public UrlCompact UrlForSerialization
    {
      get { return _urlCompact; }
      set { _urlCompact = value; }
    }

    /// <summary>
    /// Filled from LoadTimeMSec by the OnSerializing handler so the computed load time appears in
    /// DataContract output as "TotalLoad".
    /// </summary>
    [DataMember(Name = "TotalLoad")] public int SerializedLoadTime { get; set; }

    [DataMember]
    public virtual ushort WaterfallIndex
    {
      // The base reports 0 and ignores assignments; subclasses override to hold a real index.
      get { return 0; }
      set { }
    }

    #region IBaseVersionedData Members

    public override byte CurrentVersion
    {
      get { return CurrentVersionValue; }
    }

    #endregion

    public virtual bool IsError
    {
      get { return false; }
      set { }
    }

    public virtual int JsonSize
    {
      get { return JsonSizeV1; }
    }

    #region IKey Members

    public virtual object Key
    {
      get { return _urlCompact.Key; }
    }

    #endregion

    /// <summary>
    /// Negative load times, which mark sub-millisecond values, normalize to 0.
    /// </summary>
    public virtual int LoadTimeMSecNormalized
    {
      get { return GetNormalizedMSec(LoadTimeMSec); }
    }

    [DataMember(Name = "FullUrl")]
    public virtual string Name
    {
      get { return _urlCompact.FullUrl; }

      // Reparses into the existing UrlCompact when there is one, otherwise creates it.
      set
      {
        if (_urlCompact != null) _urlCompact.Parse(value);
        else _urlCompact = new UrlCompact(value);
      }
    }

    [CPMember(ByteKeyStartTimeMsec, JsonKey = JsonKeyStartTimeMsec)]
    [DataMember(Name = "Start")]
    public virtual int StartTimeMSec
    {
      get { return _startTimeMSec; }

      // Negatives clamp to 0, e.g. -5 is stored as 0.
      set { _startTimeMSec = 0 < value ? value : 0; }
    }

    public abstract int LoadTimeMSec { get; set; }

    #endregion

    public abstract object Clone();

    #region Static Methods

    #region IVersion Members

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
      IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    #endregion

    #region [static public] GetDenormalized*/GetNormalized* methods...

    /// <summary>
    /// Adds only positive values, and zeros add nothing: (20, -1) gives 20, (0, 0) gives 0, an
    /// empty call gives 0, and (-1, 0) gives -1 via the flag below.
    /// </summary>
    public static int GetDenormalizedSumMSec(params int[] msecValues)
    {
      int retVal = 0, compareValue = 0;
      bool found = false;

      // done this way because of TTFB's that may be negative...

      for (int index = 0; index < msecValues.Length; index++)
      {
        // A negative entry is not added; it only sets the found flag.
        compareValue = msecValues[index];

        if (0 < compareValue) { retVal += compareValue; }
        else if (0 > compareValue)
        {
          // keep track of whether a negative found, because if we get down
          // to 0, as in ConnectionTime -1 for a TCP connection, and WaitTime 0,
          // we don't want 0, we want -1

          if (!found) found = true;
        }
      }

      // Returning -1 keeps the sub-millisecond marker instead of collapsing it to 0.
      if (0 == retVal && found) retVal = -1; // we didn't find anything positive, but did find a negative, then return the negative
      return retVal;
    }

    public static int GetNormalizedMSec(int msec)
    {
      // Clamps negatives to 0, so the sub-millisecond marker -1 becomes 0.
      return 0 < msec ? msec : 0;
    }

    public static double GetNormalizedMSec(double msec)
    {
      return 0d < msec ? msec : 0d;
    }

    #endregion

    /// <summary>
    /// Parses a seconds value with the invariant culture, so "0.25" becomes 250; double.Parse
    /// throws on null or malformed text.
    /// </summary>
    public static int GetTimingMSec(string timing)
    {
      return GetTimingMSec(double.Parse(timing, CultureInfo.InvariantCulture));
    }

    public static int GetTimingMSec(double timing)
    {
      return GetTimingMSec(timing, true);
    }

    /// <summary>
    /// Converts seconds to milliseconds with Math.Round's default to-even rounding: 0.0124 gives
    /// 12. With the flag set, values below 0.001 other than exactly 0 (including negatives) give
    /// -1. Without it, zero and negatives give 0 and 0.0005 rounds to 0.
    /// </summary>
    public static int GetTimingMSec(double timing, bool setLessThanOneToMinusOne)
    {
      var retVal = 0;

      if (setLessThanOneToMinusOne)
      {
        retVal = 0.001 <= timing ? (int) Math.Round(1000d*timing, 0) :
          0d == timing ? 0 : -1;
      }
      else if (0 < timing)
      {
        retVal = (int) Math.Round(1000d*timing, 0);
      }

      return retVal;
    }

    public static string GetTimingString(int timingMSec, bool displayAsSeconds)
    {
      return GetTimingString(timingMSec, displayAsSeconds, true);
    }

    /// <summary>
    /// Returns null only when displayZero is false and the timing is 0. Otherwise 1234 becomes
    /// "1.234" in seconds or "1234" in milliseconds, and a negative becomes "&lt;0.001" or "&lt;1".
    /// </summary>
    public static string GetTimingString(int timingMSec, bool displayAsSeconds, bool displayZero)
    {
      return !(!displayZero && timingMSec == 0) ? String.Format(CultureInfo.InvariantCulture, "{0}",
          0 <= timingMSec ? (displayAsSeconds ? Math.Round(timingMSec / 1000d, 3).ToString("f3", CultureInfo.InvariantCulture) : timingMSec.ToString(CultureInfo.InvariantCulture)) :
            (displayAsSeconds ? LessThanOneThousandanthOfASec : LessThanOneMSec)) :
          null;
    }

    /// <summary>
    /// Follows the GetTimingMSec convention that a negative result stands for a timing under one
    /// millisecond.
    /// </summary>
    public static bool IsLessThanOneMSec(int msec)
    {
      return 0 > msec;
    }

    #endregion

    #region IComparable Members

    public int CompareTo(object obj)
    {
      var other = obj as BaseWaterfallMetric;
      // A null or non-waterfall argument yields -1, reporting this instance as preceding it.
      return null != other ? CompareTo(other) : -1;
    }

    public virtual int CompareTo(BaseWaterfallMetric other)
    {
      var retVal = _startTimeMSec.CompareTo(other._startTimeMSec);
      // The tie-break uses normalized load time, so a sub-millisecond load (-1) compares equal to
      // 0.
      if (retVal == 0) retVal = LoadTimeMSecNormalized.CompareTo(other.LoadTimeMSecNormalized);
      return retVal;
    }

    #endregion

    #region Virtual Methods

    #region Info

    /// <summary>
    /// Appends load time in seconds only for non-error entries, after the name and start time from
    /// GetCommonInfo.
    /// </summary>
    public override string ToString()
    {
      var strBuilder = new StringBuilder(GetCommonInfo());

      if (!IsError)
      {
        strBuilder.AppendFormat(CultureInfo.InvariantCulture, ", load={0:f3}", GetTimingString(LoadTimeMSec, true));
      }

      return strBuilder.ToString();
    }

    #endregion

    #region IFileVersionable Members

    /// <summary>
    /// Write and Read wrap the NoEndOfRecord methods with the marker, so the marker is written and
    /// read exactly once, after all subclass fields.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
      WriteNoEndOfRecord(writer);
      BinaryFileUtility.WriteEndOfRecord(writer);
    }

    public override void Read(BinaryReader reader)
    {
      ReadNoEndOfRecord(reader);
      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    #endregion

    #region IFileReader and IFileWriter Members

    /// <summary>
    /// Order is base data, Int32 start time, then URL; ReadNoEndOfRecord reads the same order, and
    /// overrides must keep their additions symmetric.
    /// </summary>
    public virtual void WriteNoEndOfRecord(BinaryWriter writer)
    {
      base.Write(writer);
      writer.Write(_startTimeMSec);
      _urlCompact.Write(writer);
    }

    public virtual void ReadNoEndOfRecord(BinaryReader reader)
    {
      base.Read(reader);
      _startTimeMSec = reader.ReadInt32();
      _urlCompact.Read(reader);
    }

    #endregion

    #region IJsonReader and IJsonWriter Members

    /// <summary>
    /// Builds a positional array, not a keyed object: [version, start time, URL], pre-sized to
    /// JsonSize.
    /// </summary>
    public virtual void Write(out JsonObject writer)
    {
      var dictionary = new List<JsonObject>(JsonSize);

      dictionary.Add(new JsonObject(Version));
      dictionary.Add(new JsonObject(_startTimeMSec));
      dictionary.Add(JsonObject.ConvertObjectToJsonObject(_urlCompact));
      writer = new JsonObject(dictionary);
    }

    public virtual void Read(JsonObject reader)
    {
      var index = 0; // start at first member and walk through all, in order, because this is not dictionary, but assumed array
      Read(reader, ref index);
    }

    /// <summary>
    /// Reads three consecutive entries from index and leaves it advanced past them, so a caller
    /// passing the same index continues with the following entries.
    /// </summary>
    public virtual void Read(JsonObject reader, ref int index)
    {
      // Version
      reader.ValidateArray(JsonSize);
      var members = reader.ArrayObject;
      Version = (byte)members[index++].IntegerObject; 
      _startTimeMSec = (int)members[index++].IntegerObject;
      _urlCompact.Read(members[index++]);
    }

    #endregion

    public override string GetMonitorHeader(MonitorFormat format)
    {
      return GetMonitorHeaderProtected(format);
    }

    public override string GetMonitorContent(MonitorFormat format)
    {
      return GetMonitorContentProtected(format);
    }

    /// <summary>
    /// Compares base data, start time and URL only; subclass fields such as load time are not part
    /// of this check.
    /// </summary>
    public bool Equals(BaseWaterfallMetric other)
    {
      var retVal = base.Equals(other) && _startTimeMSec.Equals(other._startTimeMSec) &&
                   ObjectUtility.Equals(_urlCompact, other._urlCompact);
      return retVal;
    }

    /// <summary>
    /// The version can only be the current one; start time is drawn between 0 and 5000, and the URL
    /// randomizes itself.
    /// </summary>
    public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      _startTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeStartTimeMSec);
      _urlCompact.Randomize(parameters);
    }

    /// <summary>
    /// Resets start time and URL but leaves the version unchanged.
    /// </summary>
    public virtual void Clear()
    {
      _startTimeMSec = 0;
      _urlCompact.Clear();
    }

    #endregion

    #region IVersionable Members

    public override void ValidateVersion()
    {
      base.ValidateVersion();
      _urlCompact?.ValidateVersion(); // don't throw exception for DNS/CONNECT type methods
    }

    /// <summary>
    /// Writes a two-column header and leaves the row and table open, so an override can append
    /// further header cells.
    /// </summary>
    protected virtual string GetMonitorHeaderProtected(MonitorFormat format)
    {
      var htmlTable = new HtmlWriter();
      htmlTable.Table().Tr()
        .Th("Name", "left").Th(HtmlUtility.Nobr("Start-Time<br/>(msec)"));
      return htmlTable.ToString();
    }

    protected virtual string GetMonitorContentProtected(MonitorFormat format)
    {
      // The name is HTML-encoded and an empty name becomes a non-breaking space; the start time
      // uses invariant "n0", so 12345 prints as "12,345".
      var htmlTable = new HtmlWriter();
      var name = Name;
      htmlTable.Tr()
        .Td(HtmlUtility.Nobr(!string.IsNullOrEmpty(name) ? System.Net.WebUtility.HtmlEncode(name) : "&nbsp;"))
        .Td(_startTimeMSec.ToString("n0", CultureInfo.InvariantCulture), "right");
      return htmlTable.ToString();
    }

    #endregion

    protected virtual string GetCommonInfo()
    {
      var strBuilder = new StringBuilder();
      // Start time is shown in seconds with three decimals, so 1500 gives "1.500> name=..." and a
      // null name prints as "(null)".
      strBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0:f3}> name=\"{1}\"", _startTimeMSec / 1000d, Name ?? NullString);
      return strBuilder.ToString();
    }

    #region Serialization and Deserialization Methods

    /// <summary>
    /// Runs before DataContract serialization so SerializedLoadTime carries the current computed
    /// LoadTimeMSec.
    /// </summary>
    [OnSerializing]
    void ConvertCalculatedToPropertyValues(StreamingContext context)
    {
      SerializedLoadTime = LoadTimeMSec;
    }

    /// <summary>
    /// These two serialization callbacks forward to virtual hooks, so subclasses can take part
    /// without declaring their own callback attributes.
    /// </summary>
    [OnDeserializing]
    public void OnDeserializing(StreamingContext context)
    {
      OnDeserializingVirtual();
    }

    protected virtual void OnDeserializingVirtual()
    {
    }

    [OnDeserialized]
    public void OnDeserialized(StreamingContext context)
    {
      OnDeserializedVirtual();
    }

    protected virtual void OnDeserializedVirtual()
    {
    }

    #endregion
  }
}
