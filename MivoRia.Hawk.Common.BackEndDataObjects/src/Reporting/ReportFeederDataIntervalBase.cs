/*
 * Abstract base for a record holding an id, an active flag, a change date and an inclusive time
 * interval, used to decide whether report data stamped at a given time falls inside that interval
 * and passes further checks added by subclasses. Values come from SLAPurgeItem or
 * InvalidTestReportDataInterval entities, copies, JSON dictionaries, binary streams or Randomize.
 * Binary Read and Write branch on Version: up to version 2 only
 * ReportFeederInvalidTestReportDataInterval writes a body through its own methods, and later
 * versions go through BSON. Monitor methods render HTML tables, and subclasses extend the pivoted
 * rows through the two protected hooks.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.DataObjectsEF;
using Monitor = MivoRia.Common.Core.Monitor.MonitorQuerySingleton;
#endregion Using Directives

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
  [DataContract]
  public abstract class ReportFeederDataIntervalBase : BaseVersionedData, ICloneable, IEquatable<ReportFeederDataIntervalBase>, IIsActive, IKey, IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorHeader, IMonitorContentPivoted, IMonitorContent, IMonitorFooter, IRandomize
  {
    #region Public Fields
    public const string ClassName = "ReportFeederDataIntervalBase";
    /// <summary>
    /// Version 3 is the first version whose binary body is BSON. Write and Read keep the older
    /// layout for a Version of 2 or less, and RandomizeVersion is built from this value.
    /// </summary>
    public const byte CurrentVersionValue = 3;
    /// <summary>
    /// These keys name entries in the parameter dictionary given to Randomize and
    /// GetVersionParameters, and each one is bound to a default RandomizeParameter below.
    /// </summary>
    public const string RandomizeVersionKey = "ReportFeederDataIntervalBase.Version";
    public const string RandomizeIntervalStartKey = "ReportFeederDataIntervalBase.IntervalStart";
    public const string RandomizeIntervalEndKey = "ReportFeederDataIntervalBase.IntervalEnd";
    public const string RandomizeChangeDateKey = "ReportFeederDataIntervalBase.ChangeDate";
    public const string RandomizeIsActiveKey = "ReportFeederDataIntervalBase.IsActive";
    public const string RandomizeIdKey = "ReportFeederDataIntervalBase.Id";
    #endregion Public Fields

    #region Private Fields
    /// <summary>
    /// Default parameter objects that Randomize passes to RandomizeUtility together with the
    /// caller's dictionary.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
    private static readonly RandomizeParameter RandomizeIntervalStart = new RandomizeParameter(RandomizeIntervalStartKey, 1, 100);
    private static readonly RandomizeParameter RandomizeIntervalEnd = new RandomizeParameter(RandomizeIntervalEndKey, 1, 100);
    private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);
    private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, 1, 1, 1, 1, 0);
    private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);
    private const string ALL = "ALL";
    /// <summary>
    /// These short names are the stored JSON keys. Read looks values up by the same constants, so
    /// renaming one stops data written under the old key from being read back.
    /// </summary>
    private const string JsonKeyChangeDate = "CD";
    private const string JsonKeyId = "ID";
    private const string JsonKeyIntervalEnd = "IE";
    private const string JsonKeyIntervalStart = "IS";
    private const string JsonKeyIsActive = "A";
    private int _id;
    private bool _isActive;
    private DateTime _intervalStart;
    private DateTime _intervalEnd;
    private DateTime _changeDate;
    #endregion Private Fields

    #region Constructors
    public ReportFeederDataIntervalBase()
    {
    }

    public ReportFeederDataIntervalBase(int id)
    {
      _id = id;
    }

    /// <summary>
    /// IsActive is true only when StatusTypeId is 0, so a StatusTypeId of 1 gives an inactive
    /// interval. The assignments go through the properties, and because IsActive is virtual, a
    /// subclass override of its setter runs before the subclass constructor body does.
    /// </summary>
    public ReportFeederDataIntervalBase(SLAPurgeItem data)
    {
      Id = data.Id;
      IntervalStart = data.IntervalStart;
      IntervalEnd = data.IntervalEnd;
      IsActive = data.StatusTypeId == 0;
      ChangeDate = data.ChangeDate;
    }

    /// <summary>
    /// Same mapping as the SLAPurgeItem constructor: StatusTypeId 0 means active and any other
    /// value means inactive.
    /// </summary>
    public ReportFeederDataIntervalBase(InvalidTestReportDataInterval data)
    {
      Id = data.Id;
      IntervalStart = data.IntervalStart;
      IntervalEnd = data.IntervalEnd;
      IsActive = data.StatusTypeId == 0;
      ChangeDate = data.ChangeDate;
    }

    /// <summary>
    /// Copies the backing fields directly, so the virtual IsActive setter is not called.
    /// base(copyFrom) copies the versioned base state.
    /// </summary>
    public ReportFeederDataIntervalBase(ReportFeederDataIntervalBase copyFrom)
      : base(copyFrom)
    {
      _id = copyFrom._id;
      _intervalStart = copyFrom._intervalStart;
      _intervalEnd = copyFrom._intervalEnd;
      _isActive = copyFrom._isActive;
      _changeDate = copyFrom._changeDate;
    }
    #endregion Constructors

    #region Public Properties
    [DataMember]
    public DateTime ChangeDate
    {
      get { return _changeDate; }
      set { _changeDate = value; }
    }

    [DataMember]
    public DateTime IntervalStart
    {
      get { return _intervalStart; }
      set { _intervalStart = value; }
    }

    [DataMember]
    public DateTime IntervalEnd
    {
      get { return _intervalEnd; }
      set { _intervalEnd = value; }
    }

    [DataMember]
    public int Id
    {
      get { return _id; }
      set { _id = value; }
    }

    public override byte CurrentVersion
    {
      get { return CurrentVersionValue; }
    }

    public override int DictionaryCapacity
    {
      get { return 11; }
    }

    /// <summary>
    /// Virtual, and JSON Write and Read, Equals and the monitor output all use this property. A
    /// subclass override therefore affects them, while the copy constructor and Randomize touch
    /// _isActive directly.
    /// </summary>
    [DataMember]
    public virtual bool IsActive
    {
      get { return _isActive; }
      set { _isActive = value; }
    }

    /// <summary>
    /// Unique key for this data object.
    /// </summary>
    /// <returns>The primary key for this data object.</returns>
    public object Key
    {
      get { return _id; }
    }
    #endregion Public Properties

    #region Public Methods
    /// <summary>
    /// Delegates to RandomizeUtility using this class's current version and its version key.
    /// </summary>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    /// <summary>
    /// Only the interval bounds appear here; id, flag and change date are left out.
    /// </summary>
    public override string ToString()
    {
      return string.Concat("start=", DateTimeUtility.GetString(_intervalStart, DateTimeUtility.Format.YearMonthDayHourMinuteMillisecond),
        ", end=", DateTimeUtility.GetString(_intervalEnd, DateTimeUtility.Format.YearMonthDayHourMinuteMillisecond));
    }

    /// <summary>
    /// Handles writing the JSON elements for this data object.
    /// </summary>
    /// <param name="writer">The JSON output dictionary.</param>
    public override void Write(IDictionary<string, JsonObject> writer)
    {
      JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
      // Each date entry is given new DateTime() as its default, which matches the default Read
      // passes when it looks the same key up.
      builder.AddEntry(JsonKeyChangeDate, _changeDate, new DateTime()).AddEntry(JsonKeyId, _id).AddEntry(JsonKeyIntervalEnd, _intervalEnd, new DateTime()).AddEntry(JsonKeyIntervalStart, _intervalStart, new DateTime()).AddEntry(JsonKeyIsActive, IsActive);
    }

    /// <summary>
    /// Handles reading the JSON elements for this data object.
    /// </summary>
    /// <param name="reader">The JSON input dictionary.</param>
    public override void Read(IDictionary<string, JsonObject> reader)
    {
      JsonDeserializer deserializer = new JsonDeserializer(reader);
      _changeDate = deserializer.GetDateTime(JsonKeyChangeDate, new DateTime());
      _id = deserializer.GetInt(JsonKeyId);
      _intervalEnd = deserializer.GetDateTime(JsonKeyIntervalEnd, new DateTime());
      _intervalStart = deserializer.GetDateTime(JsonKeyIntervalStart, new DateTime());
      // Assigned through the property so that a subclass setter runs. False is used when the key
      // is absent.
      IsActive = deserializer.GetBool(JsonKeyIsActive, false);
    }

    public override void Write(BinaryWriter writer)
    {
      // The base state is written before the version branch, and Read follows the same order. The
      // two methods must stay symmetric or older streams will be misread.
      base.Write(writer);
      // For Version 2 or lower, only a ReportFeederInvalidTestReportDataInterval writes a body.
      // Any other subclass writes nothing after the base state.
      if (Version <= 2)
      {
        ReportFeederInvalidTestReportDataInterval capture = this as ReportFeederInvalidTestReportDataInterval;
        if (capture != null)
        {
          capture.WriteNoVersion(writer);
        }
        return;
      }

      // From version 3 on, the body goes through JsonObject.WriteBson, and Read reads it back with
      // JsonObject.ReadBson.
      JsonObject.WriteBson(this, writer, true, 4);
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      // Mirrors Write. A Version of 2 or less reads the legacy body only for
      // ReportFeederInvalidTestReportDataInterval, then returns.
      if (Version <= 2)
      {
        ReportFeederInvalidTestReportDataInterval capture = this as ReportFeederInvalidTestReportDataInterval;
        if (capture != null)
        {
          capture.ReadNoVersion(reader);
        }
        return;
      }

      JsonObject.ReadBson(this, reader, true);
    }

    /// <summary>
    /// Handles getting the pivoted monitor heading for this data object.
    /// </summary>
    /// <param name="format">The monitor output format requested.</param>
    /// <returns>A string containing the monitor heading for this data object.</returns>
    public virtual string GetMonitorHeaderPivoted(MonitorFormat format)
    {
      HtmlWriter builder = new HtmlWriter();
      // Column order must match the cells in GetMonitorContentPivoted: ID, start, end, active
      // flag, change date, then the subclass columns from the hook.
      builder.Table().Tr().Th(JsonKeyId).Th("Interval-Start (UTC)").Th("Interval-End (UTC)").Th("Is-Active?").Th("Change-Date (UTC)").Append(GetMonitorHeaderPivotedNoEndOfRecord(format)).TrEnd();
      return builder.ToString();
    }

    /// <summary>
    /// Handles getting the monitor content for this data object.
    /// </summary>
    /// <param name="format">The monitor output format requested.</param>
    /// <returns>A string containing the monitor entry for this data object.</returns>
    public override string GetMonitorContent(MonitorFormat format)
    {
      HtmlWriter builder = new HtmlWriter();
      // Vertical key/value table that, unlike the pivoted row, also shows Version and has no
      // subclass hook.
      builder.TableKeyValueRecord("Version", Version);
      builder.TableKeyValueRecord(JsonKeyId, _id);
      builder.TableKeyValueRecord("Interval-Start (UTC)", DateTimeUtility.GetString(_intervalStart, DateTimeUtility.Format.YearMonthDayHourMinuteMillisecond));
      builder.TableKeyValueRecord("Interval-End (UTC)", DateTimeUtility.GetString(_intervalEnd, DateTimeUtility.Format.YearMonthDayHourMinuteMillisecond));
      builder.TableKeyValueRecord("Is-Active?", IsActive);
      builder.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.YearMonthDayHourMinuteMillisecond));
      return builder.ToString();
    }

    /// <summary>
    /// Handles getting the pivoted monitor content for this data object.
    /// </summary>
    /// <param name="format">The monitor output format requested.</param>
    /// <returns>A string containing the monitor entry for this data object.</returns>
    public virtual string GetMonitorContentPivoted(MonitorFormat format)
    {
      HtmlWriter builder = new HtmlWriter();
      // The ID cell holds the anchor returned by the monitor singleton for
      // ReportFeederInvalidTestReportDataIntervalJob.Instance and this _id. The remaining cells
      // follow the header order.
      builder.Tr().Td(Monitor.GetMonitorAnchor(ReportFeederInvalidTestReportDataIntervalJob.Instance, _id, null)).Td(DateTimeUtility.GetString(_intervalStart, DateTimeUtility.Format.YearMonthDayHourMinuteMillisecond)).Td(DateTimeUtility.GetString(_intervalEnd, DateTimeUtility.Format.YearMonthDayHourMinuteMillisecond)).Td(IsActive).Td(DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.YearMonthDayHourMinuteMillisecond))
        .Append(GetMonitorContentPivotedNoEndOfRecord(format)).TrEnd();
      return builder.ToString();
    }

    public abstract object Clone();

    public bool Equals(ReportFeederDataIntervalBase other)
    {
      // Checks base equality first, then all five fields of this class, with the flag read through
      // IsActive.
      return base.Equals(other) && _id.Equals(other._id) && _intervalStart.Equals(other._intervalStart) && _intervalEnd.Equals(other._intervalEnd) && IsActive.Equals(other.IsActive) && _changeDate.Equals(other._changeDate);
    }

    public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      // Each value is drawn from the caller's parameters with this class's default. The flag is
      // written to _isActive, which bypasses any setter override.
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
      _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
      _intervalStart = RandomizeUtility.RandomDateTime(parameters, RandomizeIntervalStart);
      _intervalEnd = RandomizeUtility.RandomDateTime(parameters, RandomizeIntervalEnd);
      _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
      // Start and end are drawn independently and passed by reference, so VerifyDateRange can
      // adjust the pair in place afterwards.
      DateTimeUtility.VerifyDateRange(ref _intervalStart, ref _intervalEnd);
    }

    public bool IsMatch(AvailableObjectType divisionObjectType, long divisionObjectId, int divisionId, int productId, long testId)
    {
      // Passes null as listFolderIds, so every override of the six-argument IsMatch must accept a
      // null folder list.
      return IsMatch(divisionObjectType, divisionObjectId, divisionId, productId, null, testId);
    }

    public bool IsInvalidInterval(DateTime reportInterval)
    {
      // Inclusive at both ends. With start 10:00 and end 11:00, a report at 11:00 matches but one
      // at 11:00:00.001 does not. If start is after end, nothing matches.
      return reportInterval >= _intervalStart && reportInterval <= _intervalEnd;
    }

    public abstract bool IsMatch(AvailableObjectType divisionObjectType, long divisionObjectId, int divisionId, int productId, List<int> listFolderIds, long testId);

    [SuppressMessage("Microsoft.Design", "CA1045")]
    public virtual bool IsInvalidSyntheticLocationMonitorTypeFailure(int syntheticLocationId, byte monitorTypeId, bool isFailure, ref AvailableInvalidTestReportDataReason? reason)
    {
      // The base version accepts every location, monitor type and failure state and leaves reason
      // unchanged. For a plain subclass, IsInvalidData therefore comes down to the interval test.
      return true;
    }

    [SuppressMessage("Microsoft.Design", "CA1045")]
    public virtual bool IsInvalidData(DateTime reportInterval, int syntheticLocationId, byte monitorTypeId, bool isFailure, ref AvailableInvalidTestReportDataReason? reason)
    {
      // The && short-circuits: the subclass check, and any change it makes to reason, runs only
      // when reportInterval lies inside the interval.
      return IsInvalidInterval(reportInterval) && IsInvalidSyntheticLocationMonitorTypeFailure(syntheticLocationId, monitorTypeId, isFailure, ref reason);
    }

    public abstract bool IsCustomDataMatch(int productId, long testId);
    #endregion Public Methods

    #region Protected Methods
    /// <summary>
    /// Hooks for extra header and row cells. An override of one must add the same number of cells
    /// in the other, or the pivoted columns will misalign.
    /// </summary>
    protected virtual string GetMonitorHeaderPivotedNoEndOfRecord(MonitorFormat format)
    {
      return string.Empty;
    }

    protected virtual string GetMonitorContentPivotedNoEndOfRecord(MonitorFormat format)
    {
      return string.Empty;
    }
    #endregion Protected Methods
  }
}
