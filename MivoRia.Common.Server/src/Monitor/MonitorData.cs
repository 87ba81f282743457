/*
 * Holds one timestamped snapshot of application monitoring made of four optional parts (machine,
 * network, process and drive data). It moves that snapshot through binary and JSON serialization,
 * HTML monitor rendering, equality, ordering and random filling. Binary Write/Read and JSON
 * Write/Read each use one fixed field order that the reading side must mirror. The HTML header and
 * content methods share a second order (machine, process, drive, network) so that cells line up
 * with the header row. Update recalculates the parts from the shared TimeIntervalMetricJob
 * instance.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
#endregion using

namespace MivoRia.Common.Server.Monitor
{
  /// <summary>Contains the monitored status of the application as a whole, which includes the monitored data, and MonitorMachineData,
  /// MonitorNetworkData, MonitorProcessData and MonitorDriveData.
  /// </summary>
  public class MonitorData : BaseVersionedData, IComparable<MonitorData>, IEquatable<MonitorData>, IJsonReaderWriter, IRandomize
  {
    #region constants

    /// <summary>
    /// Version produced by this class; CurrentVersion returns it and GetVersionParameters passes it
    /// to RandomizeUtility as the current version.
    /// </summary>
    public const byte CurrentVersionValue = 1;
    public const string ClassName = "MonitorData";

    public const string RandomizeUtcTimestampKey = "MonitorData.UtcTimestamp";
    public const string RandomizeVersionKey      = "MonitorData.Version";

    /// <summary>
    /// Default parameters handed to RandomizeUtility together with the caller's dictionary in
    /// Randomize; their keys are the public constants above.
    /// </summary>
    private static readonly RandomizeParameter RandomizeUtcTimestamp = new(RandomizeUtcTimestampKey, 1L, 100L);
    private static readonly RandomizeParameter RandomizeVersion      = new(RandomizeVersionKey, 1L);

    // for Version 1 JSON file has 6 root elements: Version, UtcTimestamp, MonitorMachineData, MonitorNetworkData, MonitorProcessData, MonitorDriveData
    private const           int JsonSizeV1 = 6;
    #endregion constants

    #region properties

    /// <summary>
    /// Any part may be null: the HTML and Update methods skip null parts, and Randomize creates
    /// them.
    /// </summary>
    public MonitorDriveData DriveData { get => _monitorDriveData; internal set => _monitorDriveData = value; }                    // reflection
    public MonitorMachineData MachineData { get => _monitorMachineData; internal set => _monitorMachineData = value; }            // reflection
    public MonitorNetworkData NetworkData { get => _monitorNetworkData; internal set => _monitorNetworkData = value; }             // reflection
    public MonitorProcessData ProcessData { get => _monitorProcessData; internal set => _monitorProcessData = value; }             // reflection
    /// <summary>
    /// Set to the creation time by the constructor and replaced only by Read or Randomize.
    /// </summary>
    public DateTime            UtcTimestamp  { get => _utcTimestamp; }

    public override byte CurrentVersion { get => CurrentVersionValue; }
    #endregion properties

    #region constructors

    /// <summary>
    /// Stamps the snapshot with the current UTC time; the four parts stay null until they are set,
    /// read or randomized.
    /// </summary>
    public MonitorData()
    {
      _utcTimestamp = DateTime.UtcNow;
    } // MonitorData

    #endregion constructors

    #region methods

    #region randomize

    /// <summary>
    /// Delegates to RandomizeUtility, supplying this class's current version and version key so the
    /// parameters are resolved against the requested version.
    /// </summary>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
      => RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

    #endregion randomize

    #region global-status

    /// <summary>
    /// Builds a titled key/value table with a single Logger row showing Logger.LockTimerSpanString;
    /// GetMonitorHeader places it after the part blocks.
    /// </summary>
    public static string GetLockTimings(MonitorFormat format)
    {
      HtmlWriter html = new(512);

      html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, "status:lock-held-duration", true));

      html.Table().TableKeyValueHeader();
      html.TableKeyValueRecord("Logger", Logger.LockTimerSpanString);
      html.TableEnd();
      return html.ToString();
    } // GetLockTimings

    #endregion global-status

    #region IComparable

    /// <summary>
    /// Orders snapshots by timestamp alone, so two snapshots with equal timestamps compare as 0
    /// even when Equals returns false because their parts differ.
    /// </summary>
    public int CompareTo(MonitorData other)
    {
      return _utcTimestamp.CompareTo(other._utcTimestamp);
    } // CompareTo

    #endregion IComparable

    #region IO

    /// <summary>
    /// Binary layout is base data (the version), timestamp, then the machine, network, process and
    /// drive parts, then an end-of-record marker. Read consumes exactly this sequence, so any
    /// change here must be made there too.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
      // always write the Version first, since it's needed at Read time
      base.Write(writer);

      BinaryFileUtility.WriteDateTime(writer, _utcTimestamp);
      BinaryFileUtility.WriteObject(writer, _monitorMachineData);
      BinaryFileUtility.WriteObject(writer, _monitorNetworkData);
      BinaryFileUtility.WriteObject(writer, _monitorProcessData);
      BinaryFileUtility.WriteObject(writer, _monitorDriveData);

      BinaryFileUtility.WriteEndOfRecord(writer);
    } // Write

    /// <summary>
    /// Reads in the same order Write used; swapping two lines here would load one part's bytes into
    /// another part's field.
    /// </summary>
    public override void Read(BinaryReader reader)
    {
      // always read the Version first, since it's needed at Read time
      base.Read(reader);

      BinaryFileUtility.ReadDateTime(reader, ref _utcTimestamp);
      BinaryFileUtility.ReadObject(reader, ref _monitorMachineData, false);
      BinaryFileUtility.ReadObject(reader, ref _monitorNetworkData, false);
      BinaryFileUtility.ReadObject(reader, ref _monitorProcessData, false);
      BinaryFileUtility.ReadObject(reader, ref _monitorDriveData, false);

      BinaryFileUtility.ReadEndOfRecord(reader);
    } // Read

    #region IJsonReaderWriter

    /// <summary>
    /// Builds a JSON array of JsonSizeV1 (6) elements: version, timestamp, then the machine,
    /// network, process and drive parts. Read depends on these positions, not on names.
    /// </summary>
    public void Write(out JsonObject writer)
    {
      List<JsonObject> listArray = new List<JsonObject>(JsonSizeV1);

      listArray.Add(new JsonObject(Version));
      listArray.Add(new JsonObject(_utcTimestamp));

      // do not use 'null' to check for JSON content
      listArray.Add(JsonObject.ConvertObjectToJsonObject(_monitorMachineData));
      listArray.Add(JsonObject.ConvertObjectToJsonObject(_monitorNetworkData));
      listArray.Add(JsonObject.ConvertObjectToJsonObject(_monitorProcessData));
      listArray.Add(JsonObject.ConvertObjectToJsonObject(_monitorDriveData));

      writer = new JsonObject(listArray);
    } // Write

    /// <summary>
    /// Checks the array against the six-element version-1 shape, then reads by position with a
    /// running index, from 0 for the version to 5 for the drive part.
    /// </summary>
    public void Read(JsonObject reader)
    {
      // version-1
      reader.ValidateArray(JsonSizeV1);
      IList<JsonObject> listArray = reader.ArrayObject;

      int index = 0;
      // The version is stored as a JSON integer and narrowed to a byte here.
      Version = (byte) listArray[index++].IntegerObject;
      _utcTimestamp = listArray[index++].DateTimeObject;

      // do not use 'null' to check for JSON content
      JsonObject.ConvertJsonObjectToObject(listArray[index++], ref _monitorMachineData);
      JsonObject.ConvertJsonObjectToObject(listArray[index++], ref _monitorNetworkData);
      JsonObject.ConvertJsonObjectToObject(listArray[index++], ref _monitorProcessData);
      JsonObject.ConvertJsonObjectToObject(listArray[index++], ref _monitorDriveData);
    } // Read

    #endregion IJsonReaderWriter

    /// <summary>
    /// First emits a static description block for each non-null part, each followed by a rule, then
    /// the lock timings. It then opens one header row whose first column is the timestamp and whose
    /// remaining columns come from each part in machine, process, drive, network order.
    /// </summary>
    public override string GetMonitorHeader(MonitorFormat format)
    {
      HtmlWriter html = new();

      if(null != _monitorMachineData)
        html.Append(MonitorMachineData.GetStaticMonitorContent(format)).Hr();

      if(null != _monitorProcessData)
        html.Append(MonitorProcessData.GetStaticMonitorContent(format)).Hr();

      if(null != _monitorDriveData)
        html.Append(MonitorDriveData.GetStaticMonitorContent(format)).Hr();

      if(null != _monitorNetworkData)
        html.Append(MonitorNetworkData.GetStaticMonitorContent(format)).Hr();

      html.Append(GetLockTimings(format)).Hr();

      // GetMonitorContent emits its cells in this same order; reordering one without the other
      // misaligns the columns.
      html.Table().Tr();
      html.Th("Timestamp (UTC)");

      if(null != _monitorMachineData)
        html.Append(_monitorMachineData.GetMonitorHeader(format));

      if(null != _monitorProcessData)
        html.Append(_monitorProcessData.GetMonitorHeader(format));

      if(null != _monitorDriveData)
        html.Append(_monitorDriveData.GetMonitorHeader(format));

      if(null != _monitorNetworkData)
        html.Append(_monitorNetworkData.GetMonitorHeader(format));

      html.TrEnd();

      return html.ToString();
    } // GetMonitorHeader

    /// <summary>
    /// Emits one table row for this snapshot: the timestamp cell kept on one line by Nobr, then the
    /// cells of each non-null part.
    /// </summary>
    public override string GetMonitorContent(MonitorFormat format)
    {
      HtmlWriter html = new();

      html.Tr()
          .Td()
          .Nobr(DateTimeUtility.GetString(_utcTimestamp))
          .TdEnd();

      if(null != _monitorMachineData)
        html.Append(_monitorMachineData.GetMonitorContent(format));

      if(null != _monitorProcessData)
        html.Append(_monitorProcessData.GetMonitorContent(format));

      if(null != _monitorDriveData)
        html.Append(_monitorDriveData.GetMonitorContent(format));

      if(null != _monitorNetworkData)
        html.Append(_monitorNetworkData.GetMonitorContent(format));

      html.TrEnd();

      return html.ToString();
    } // GetMonitorContent

    #endregion IO

    #region IEquatable

    /// <summary>
    /// Combines base equality with the timestamp and all four parts. The parts go through
    /// ObjectUtility.Equals, so a null field is never the target of an Equals call here.
    /// </summary>
    public bool Equals(MonitorData other)
    {
      bool result =
      base.Equals(other)
      && _utcTimestamp.Equals(other._utcTimestamp)
      && ObjectUtility.Equals(_monitorMachineData, other._monitorMachineData)
      && ObjectUtility.Equals(_monitorProcessData, other._monitorProcessData)
      && ObjectUtility.Equals(_monitorDriveData, other._monitorDriveData)
      && ObjectUtility.Equals(_monitorNetworkData, other._monitorNetworkData);

      return result;
    } // Equals

    #endregion IEquatable

    #region IRandomize

    /// <summary>
    /// Version and timestamp are drawn from the default parameters plus the caller's dictionary.
    /// Each part is created if null and then randomized with the same dictionary, so afterwards all
    /// four parts are non-null.
    /// </summary>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

      _utcTimestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeUtcTimestamp);
      if(null == _monitorDriveData)
        _monitorDriveData = new MonitorDriveData();
      _monitorDriveData.Randomize(parameters);

      if(null == _monitorMachineData)
        _monitorMachineData = new MonitorMachineData();
      _monitorMachineData.Randomize(parameters);

      if(null == _monitorNetworkData)
        _monitorNetworkData = new MonitorNetworkData();
      _monitorNetworkData.Randomize(parameters);

      if(null == _monitorProcessData)
        _monitorProcessData = new MonitorProcessData();
      _monitorProcessData.Randomize(parameters);
    } // Randomize
    #endregion IRandomize

    #region update

    // performs calculations from the base timer interval into values used internally
    public void Update()
    {
      // Every part updates from this one job instance, so they all work from the same interval
      // values.
      TimeIntervalMetricJob job = TimeIntervalMetricJob.Instance;

      // Drive and machine updates also receive the snapshot's timestamp.
      _monitorDriveData?.Update(job, _utcTimestamp);

      // must come before MachineData.Update'ing, because is uses ProcessData.CPU
      _monitorProcessData?.Update(job);

      // Receives the process part, which may be null when no process data was set.
      _monitorMachineData?.Update(_monitorProcessData, job, _utcTimestamp);

      _monitorNetworkData?.Update(job);
    } // Update

    #endregion update

    #endregion methods

    #region fields

    /// <summary>
    /// Used for ordering, equality and the first HTML column.
    /// </summary>
    private DateTime           _utcTimestamp;
    private MonitorMachineData _monitorMachineData;
    private MonitorNetworkData _monitorNetworkData;
    private MonitorProcessData _monitorProcessData;
    private MonitorDriveData   _monitorDriveData;
    #endregion fields
  } // class MonitorData
} // namespace MivoRia.Common.Server.Monitor
