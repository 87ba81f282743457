/*
 * Wraps one ping test result (PingData) together with a network device id and exposes it as a
 * Glimpse endpoint record. It serves report aggregation, dimension filtering, binary and JSON
 * storage, monitor pages and randomized test data. Identity values such as user id, timestamp,
 * monitor type, Glimpse key and instantaneous id are not stored here; they are read through the
 * attached GlimpseDetailsRecord, which yields defaults when it is null. Error state, error type,
 * metric values and dimension keys are all derived on demand from the ping data, so a record
 * without ping data counts as failed. Binary Write and Read must keep the same field order, while
 * the JSON form carries only the ping under the "pn" key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

using JsonDictionary = System.Collections.Generic.Dictionary<string, MivoRia.Common.Core.IO.JsonObject>;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
  /// <summary>
  /// Holds only the ping data, the device id and a few transient flags; everything else is
  /// delegated to the details record that owns this endpoint record.
  /// </summary>
  [Serializable]
  [DataContract]
  public class GlimpsePingRecord : BaseVersionedData, ICloneable, IComparable<GlimpsePingRecord>, IEquatable<IGlimpseEndpointRecord>, IEquatable<GlimpsePingRecord>, IGlimpseEndpointRecord
  {
    public bool IsAlreadyProcessed { get; set; }
    /// <summary>
    /// Reported as the TransactionStepIndex dimension key; this class's Write methods do not
    /// persist it, so it is lost across binary or JSON round trips.
    /// </summary>
    public byte TransactionStepIndex { get; set; }
    /// <summary>
    /// Default version parameter used by Randomize; its key matches RandomizeVersionKey so
    /// GetVersionParameters can find it in a parameter set.
    /// </summary>
    static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter( "GlimpsePingRecord.Version", 1 );
    public const byte CurrentVersionValue = 1;
    public override byte CurrentVersion { get { return CurrentVersionValue; } }
    /// <summary>
    /// Zero means no device is attached: the monitor page then omits the device row, and Randomize
    /// leaves it at zero unless its random coin flip says otherwise.
    /// </summary>
    int _sonarNetworkDeviceId;
    PingData _ping;
    /// <summary>
    /// Set to true by the JSON Read path and to false by the binary Read path; Equals consults it.
    /// </summary>
    bool _readFromJson;
    /// <summary>
    /// Shared with the owning details record rather than copied, so Clone and the copy constructor
    /// keep pointing at the same instance when one is given.
    /// </summary>
    GlimpseDetailsRecord _detailsRecord;
    public const string JsonKeyPing = "pn";
    public const string ClassName = "GlimpsePingRecord";
    public const string RandomizeVersionKey = "GlimpsePingRecord.Version";
    public int ErrorCodeValue { get { return (int) ErrorCode; } }
    public AvailablePingErrorCode ErrorCode
    {
      // With no ping data the code reports PingErrorUnknown, which matches HasError treating a
      // missing ping as a failure.
      get { return null != _ping ? _ping.FailureStatus : AvailablePingErrorCode.PingErrorUnknown; }
    }
    public AvailableSyntheticErrorType ErrorType
    {
      get
      {
        // Checks run in a fixed order, so a ping flagged with both a DNS and a timeout failure is
        // classed as Dns. A failed record with no ping data, or with none of the three flags,
        // falls into UserPageOthers.
        var type = AvailableSyntheticErrorType.None;
        if ( HasError )
        {
          if ( null != _ping )
          {
            if ( _ping.HasDnsFailure )
              type = AvailableSyntheticErrorType.Dns;
            else if ( _ping.HasConnectionFailure )
              type = AvailableSyntheticErrorType.Connect;
            else if ( _ping.HasTimeoutFailure )
              type = AvailableSyntheticErrorType.Timeout;
            else
              type = AvailableSyntheticErrorType.UserPageOthers;
          }
          else
            type = AvailableSyntheticErrorType.UserPageOthers;
        }

        return type;
      }
    }
    public bool HasInvalidInput { get; set; }
    /// <summary>
    /// Null when no ping data is loaded; Url, WebUrl and the page-name dimensions all inherit that
    /// null.
    /// </summary>
    public string Host { get { return _ping?.HostName; } }
    public long InstantaneousId { get { return DetailsRecord?.InstantaenousId ?? 0L; } }
    public string InvalidDataLabel { get; set; }
    public bool IsErrorTypeConnection { get { return AvailableSyntheticErrorType.Connect == ErrorType; } }
    public bool IsErrorTypeDns { get { return AvailableSyntheticErrorType.Dns == ErrorType; } }
    public bool IsErrorTypeTimeout { get { return AvailableSyntheticErrorType.Timeout == ErrorType; } }
    public object Key { get { return KeyRecordString; } }
    public string LabelPrefix { get { return "ping"; } }
    /// <summary>
    /// Falls back to Ping when there is no details record or it carries no monitor type.
    /// </summary>
    public AvailableMonitorType MonitorType { get { return ( AvailableMonitorType ) (_detailsRecord?.MonitorType ?? AvailableMonitorType.Ping); } }
    public IPAddressStruct? Address { get { return _ping?.AddressStruct; } }
    public GlimpseDetailsRecord DetailsRecord { get { return _detailsRecord; } set { _detailsRecord = value; } }
    /// <summary>
    /// final ip address that complete test
    /// </summary>
    public IPAddressStruct? FinalAddress
    {
      get
      {
        // A traceroute summary on the details record wins over the ping's own address. The ping
        // address is used only when no summary exists.
        var tra = _detailsRecord?.TraceRouteSummary;
        if ( null != tra )
          return tra.Address;

        return _ping?.AddressStruct;
      }
    }
    public string GlimpseKey { get { return _detailsRecord?.GlimpseKeyNonWeb; } }
    /// <summary>
    /// A missing ping counts as an error, so Avail aggregates 0 and ERR aggregates 1 for an empty
    /// record.
    /// </summary>
    public bool HasError { get { return _ping?.HasError ?? true; } }
    /// <summary>
    /// Built from the details record's user id and timestamp. Without a details record it uses user
    /// 0 and DateTime.MinValue, so all such records share one key.
    /// </summary>
    public string KeyRecordString { get { return GetKeyRecordString( UserId, TimestampUtc ); } }
    [DataMember]
    public PingData Ping { get { return _ping; } set { _ping = value; } }
    public DateTime TimestampUtc { get { return _detailsRecord?.TimestampUtc ?? DateTime.MinValue; } }
    public long UserId { get { return _detailsRecord?.UserId ?? 0; } }
    public System.Net.IPAddress UserIPAddress { get { return _detailsRecord?.UserIPAddress; } }
    public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
    {
      get
      {
        // Returns a fresh list on each call, so callers may modify it. It holds this class's own
        // keys followed by the details record's static dimension keys.
        var lstRegister = new List<AvailableLightCustomReportNonDateKey>( SetDimensionKeys );
        lstRegister.AddRange( GlimpseDetailsRecord.RegisteredDimensionsStatic ); 
        return lstRegister;
      }
    }
    public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
    {
      get
      {
        // Advertised metrics for this record type. AggregateMeasurement and GetMetricValue also
        // handle ResponseTime and GeoMetricResponseTime, which are not listed here.
        var list = new List<AvailablePartitionTestReportMetricType>()
        {
          AvailablePartitionTestReportMetricType.Avail,
          AvailablePartitionTestReportMetricType.ERR,
          AvailablePartitionTestReportMetricType.JITT,
          AvailablePartitionTestReportMetricType.ERRC,
          AvailablePartitionTestReportMetricType.ErrC,
          AvailablePartitionTestReportMetricType.ErrConn,
          AvailablePartitionTestReportMetricType.ErrDns,
          AvailablePartitionTestReportMetricType.ErrTimeout,
          AvailablePartitionTestReportMetricType.ErrorTotalCount,
          AvailablePartitionTestReportMetricType.A1,
          AvailablePartitionTestReportMetricType.LossE,
          AvailablePartitionTestReportMetricType.Loss,
          AvailablePartitionTestReportMetricType.Sent,
          AvailablePartitionTestReportMetricType.PINGSuccessSent,
          AvailablePartitionTestReportMetricType.A1DM,
          AvailablePartitionTestReportMetricType.NetworkScore,
        };
        return list;
      }
    }
    [DataMember]
    public int SonarNetworkDeviceId { get { return _sonarNetworkDeviceId; } set { _sonarNetworkDeviceId = value; } }
    /// <summary>
    /// to work with interface
    /// </summary>
    public ulong UrlHashDJB2 { get { return 0UL; } }
    public string Url { get { return Host; } }
    /// <summary>
    /// Prefixes the host with the http scheme; an empty or missing host gives null rather than a
    /// bare scheme.
    /// </summary>
    public string WebUrl { get { var url = Host; if ( string.IsNullOrEmpty( url ) ) return null; return "http://" + url; } }


    public GlimpsePingRecord()
    {
    }

    /// <summary>
    /// Keeps the given details record as is; the ping data stays null until it is set, read or
    /// randomized.
    /// </summary>
    public GlimpsePingRecord( GlimpseDetailsRecord detailsRecord )
    {
      _detailsRecord = detailsRecord;
    }
    /// <summary>
    /// Base fields are copied by the base constructor. The ping is rebuilt as a new PingData from
    /// the source, and the device id is copied by value.
    /// </summary>
    public GlimpsePingRecord( GlimpseDetailsRecord detailsRecord, GlimpsePingRecord copyFrom )
      : base( copyFrom )
    {
      _detailsRecord = detailsRecord;
      if ( null == _detailsRecord )
      {
        // With no owner supplied, a new details record is created that points back at this record
        // as its endpoint, so the derived identity properties resolve through it.
        _detailsRecord = new GlimpseDetailsRecord();
        _detailsRecord.MonitorType = AvailableMonitorType.Ping;
        _detailsRecord.EndpointRecord = this;
      }
      if ( null != copyFrom._ping )
        _ping = new PingData( copyFrom._ping );
      _sonarNetworkDeviceId = copyFrom._sonarNetworkDeviceId;
    }
    public static IDictionary<string, RandomizeParameter> GetVersionParameters( byte version, IDictionary<string, RandomizeParameter> parameters )
    {
      // Delegates version-based parameter selection to RandomizeUtility, passing 1 and this
      // class's version key.
      return RandomizeUtility.GetVersionParameters( version, parameters, 1, RandomizeVersionKey );
    }
    public static string GetKeyRecordString( long userId,
                                             DateTime timestampUtc )
    {
      // Joins user id and timestamp with a dash. For example, user 42 gives "42-" followed by the
      // raw date-time text of the timestamp.
      return string.Format( "{0}{1}{2}"
                           , userId
                           , '-'
                           , DateTimeUtility.GetString( timestampUtc, DateTimeUtility.Format.RawDateTime ) );
    }
    public object Clone()
    {
      // The clone shares this record's details record but gets its own PingData instance.
      return new GlimpsePingRecord( _detailsRecord, this );
    }
    public int CompareTo( object other )
    {
      // Any argument that is not a GlimpsePingRecord, including null, sorts as -1.
      var otherRecord = other as GlimpsePingRecord;
      if ( null == otherRecord )
        return -1;

      return CompareTo( otherRecord );
    }
    public int CompareTo( GlimpsePingRecord other )
    {
      // Ordering uses only the ping data: two pings compare by PingData.CompareTo, a record with
      // ping data sorts before one without, and two records without ping data compare equal.
      int result = 0;
      if ( null != _ping )
      {
        if ( null != other._ping )
          result = _ping.CompareTo( other._ping );
        else
          result = -1;
      }
      else
        if ( null != other._ping )
        result = 1;

      return result;
    }
    public override void Write( BinaryWriter writer )
    {
      // The order here (base fields, device id as Int32, ping object, end marker) is the on-disk
      // layout, and Read must consume it in exactly this sequence.
      base.Write( writer );
      writer.Write( _sonarNetworkDeviceId );
      // BinaryFileUtility handles writing the ping object, including when _ping is null.
      BinaryFileUtility.WriteObject( writer, _ping );
      BinaryFileUtility.WriteEndOfRecord( writer );
    }
    public override void Read( BinaryReader reader )
    {
      // Marks the record as binary-sourced before the fields are overwritten, so Equals compares
      // field values for it.
      _readFromJson = false;
      base.Read( reader );
      _sonarNetworkDeviceId = reader.ReadInt32();
      BinaryFileUtility.ReadObject( reader, ref _ping );
      BinaryFileUtility.ReadEndOfRecord( reader );
    }
    public void Write( out JsonObject writer )
    {
      // The new JsonObject wraps the same dictionary that the following Write fills, so the caller
      // receives the populated content.
      var jsonDictionary = new JsonDictionary();
      writer = new JsonObject( jsonDictionary );
      Write( jsonDictionary );
    }
    public override void Write( IDictionary<string, JsonObject> writer )
    {
      var serializer = new JsonSerializationBuilder( writer );
      // Only the ping is serialized to JSON; with no ping data nothing is added, and the device id
      // is never written to JSON.
      if ( null != _ping )
      {
        var jdPing = new JsonDictionary( _ping.DictionaryCapacity );
        _ping.WriteWithKeyCasing( jdPing, false );
        writer[ JsonKeyPing ] = new JsonObject( jdPing );
      }
    }
    public void Read( JsonObject reader )
    {
      // ValidateDictionary is called first so a non-dictionary JSON value is rejected before its
      // DictionaryObject is read.
      reader.ValidateDictionary();
      Read( reader.DictionaryObject, true );
    }
    public override void Read( IDictionary<string, JsonObject> reader )
    {
      Read( reader, true );
    }
    public void Read( IDictionary<string, JsonObject> reader, bool doClear )
    {
      // Clearing resets the device id to 0 and empties the existing ping in place. If the JSON has
      // no "pn" entry, the cleared ping object stays attached.
      if ( doClear )
        Clear();

      _readFromJson = true;
      // A "pn" value that is missing or not a dictionary is ignored. Otherwise a new PingData
      // replaces any existing one.
      if ( reader.TryGetValue( JsonKeyPing, out var jsonObject ) && jsonObject.IsDictionary )
      {
        _ping = new PingData();
        _ping.ReadWithKeyCasing( jsonObject.DictionaryObject, false );
      }
    }
    public void Clear()
    {
      // The ping is emptied rather than set to null, so HasError and other ping-based values now
      // depend on the cleared PingData state.
      HasInvalidInput = false;
      _ping?.Clear();
      _sonarNetworkDeviceId = 0;
    }
    public void PrepareForCache()
    {
      //nothing to do
    }
    public override string GetMonitorContent( MonitorFormat format )
    {
      var monitorWriter = new HtmlWriter();
      // Device row is emitted only for a nonzero id and links to the feeder device job's monitor
      // page for that id.
      if ( 0 != _sonarNetworkDeviceId )
      {
        monitorWriter.TableKeyValueRecord( "Sonar-Network-Device-ID", MonitorQuerySingleton.GetMonitorAnchor( FeederGlimpseSonarNetworkDeviceJob.Instance, _sonarNetworkDeviceId ) );
      }
      if ( null != _ping )
      {
        monitorWriter.TableKeyValueRecord( "Ping", MonitorQuerySingleton.GetMonitorHeaderContentFooter( format, _ping ) );
      }
      return monitorWriter.ToString();
    }

    public bool Equals( IGlimpseEndpointRecord other )
    {
      return other is GlimpsePingRecord record && Equals( record );
    }

    public bool Equals( GlimpsePingRecord other )
    {
      bool result = ( _readFromJson || other._readFromJson );
      // When neither side was read from JSON, records match on base fields, device id and ping
      // data, with ObjectUtility handling null pings.
      result = result || (
             base.Equals( other )
             && _sonarNetworkDeviceId.Equals( other._sonarNetworkDeviceId )
             && MivoRia.Common.Core.Utility.ObjectUtility.Equals( _ping, other._ping )
             );
      return result;
    }
    public void Randomize( IDictionary<string, RandomizeParameter> parameters )
    {
      // Starts from a cleared state, so the device id stays 0 unless the coin flip below assigns
      // one.
      Clear();
      Version = RandomizeUtility.RandomByte( parameters, RandomizeVersion );
      var version = Version;
      _ping = RandomizeUtility.RandomizeObject<PingData>( parameters );
      // The flag and id use the details record's randomize parameters, so one parameter set drives
      // both classes.
      if ( RandomizeUtility.RandomBoolean( parameters, GlimpseDetailsRecord.RandomizeHasSonarNetworkDevice ) )
        _sonarNetworkDeviceId = RandomizeUtility.RandomInt( parameters, GlimpseDetailsRecord.RandomizeSonarNetworkDeviceId );
    }
    public IInvalidInput GetFirstInvalidInputData()
    {
      // Returns the record itself as the invalid-input item only when HasInvalidInput is set;
      // otherwise null.
      if ( false == HasInvalidInput )
        return null;

      return this;
    }
    public bool AggregateMeasurement( IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData )
    {
      // Stays false for metric types not handled below, and for cases where no value is
      // aggregated.
      var result = false;
      switch ( metricType )
      {
        case AvailablePartitionTestReportMetricType.Avail:
          // Availability is aggregated as a 0 or 1 out of a total of 1 per record, so averaging
          // many records gives the success share.
          result = GlimpseDetailsRecord.AggregatePercentageMeasurement( measurement, HasError ? 0 : 1, 1, helperData );
          break;
        case AvailablePartitionTestReportMetricType.ERR:
          result = GlimpseDetailsRecord.AggregatePercentageMeasurement( measurement, HasError ? 1 : 0, 1, helperData );
          break;
        case AvailablePartitionTestReportMetricType.JITT:
          result = GlimpseDetailsRecord.AggregateMeasurement( measurement, _ping?.Jitter, helperData );
          break;
        case AvailablePartitionTestReportMetricType.ERRC:
          // ERRC counts every record, failed or not, whereas ErrC and ErrorTotalCount count only
          // records with HasError.
          result = GlimpseDetailsRecord.IncrementCounterMeasurement( measurement, true, helperData );
          break;
        case AvailablePartitionTestReportMetricType.ErrC:
        case AvailablePartitionTestReportMetricType.ErrorTotalCount:
          result = GlimpseDetailsRecord.IncrementCounterMeasurement( measurement, HasError, helperData );
          break;
        case AvailablePartitionTestReportMetricType.ErrConn:
          result = GlimpseDetailsRecord.IncrementCounterMeasurement( measurement, IsErrorTypeConnection, helperData );
          break;
        case AvailablePartitionTestReportMetricType.ErrDns:
          result = GlimpseDetailsRecord.IncrementCounterMeasurement( measurement, IsErrorTypeDns, helperData );
          break;
        case AvailablePartitionTestReportMetricType.ErrTimeout:
          result = GlimpseDetailsRecord.IncrementCounterMeasurement( measurement, IsErrorTypeTimeout, helperData );
          break;
        case AvailablePartitionTestReportMetricType.LossE:
          // Percentage-style measurements get loss recomputed from individual samples. Other
          // measurement types take the ping's stored loss percentage.
          if ( measurement is PercentageMeasurement || measurement is RatioSampledMeasurement )
          {
            var lstRoundTrip = _ping?.ListRoundTripTimes;
            if ( ( null != lstRoundTrip ) )
            {
              var count = lstRoundTrip.SafeCount();
              if ( 0 < count )
              {
                // A null round-trip entry counts as a lost packet. For example, five entries with
                // one null aggregate 1 out of 5; a null or empty list aggregates nothing.
                var loss = 0;
                foreach ( var time in lstRoundTrip )
                {
                  if ( false == time.HasValue )
                    ++loss;
                }
                result = GlimpseDetailsRecord.AggregatePercentageMeasurement( measurement, loss, count, helperData );
              }
            }
          }
          else
          {
            // A null ping passes a null value through, leaving the outcome to the details record's
            // helper.
            result = GlimpseDetailsRecord.AggregateMeasurement( measurement, _ping?.PacketLossPctNullable, helperData );
          }
          break;

        case AvailablePartitionTestReportMetricType.Loss:
          result = GlimpseDetailsRecord.AggregateMeasurement( measurement, _ping?.PacketLossPctNullable, helperData );
          break;

        case AvailablePartitionTestReportMetricType.Sent:
          result = GlimpseDetailsRecord.IncrementCounterMeasurement( measurement, _ping?.PacketsSent, helperData );
          break;
        case AvailablePartitionTestReportMetricType.PINGSuccessSent:
          result = GlimpseDetailsRecord.IncrementCounterMeasurement( measurement, _ping?.PacketsSentSuccess, helperData );
          break;
        case AvailablePartitionTestReportMetricType.A1:
          {
            //we need to aggregate a measurement for every member of _ping.Times
            var lstRoundTrip = _ping?.ListRoundTripTimes;
            // SafeCount lets a null list count as zero, so no samples means no aggregation and a
            // false result.
            var count = lstRoundTrip.SafeCount();
            if ( 0 < count )
            {
              foreach ( var time in lstRoundTrip )
              {
                // Each sample is aggregated on its own rather than as an average. Missing samples
                // are added as long.MaxValue only for Apdex-based fields; otherwise they are
                // skipped. The result reflects the last call made.
                if ( time.HasValue )
                  result = GlimpseDetailsRecord.AggregateMeasurement( measurement, time.Value, helperData );
                else if ( helperData.IsApdexBasedField ) // same as avgs, we put error values in the average as well
                  result = GlimpseDetailsRecord.AggregateMeasurement( measurement, long.MaxValue, helperData );
              }
            }
          }
          break;
        case AvailablePartitionTestReportMetricType.A1DM:
        case AvailablePartitionTestReportMetricType.ResponseTime:
        case AvailablePartitionTestReportMetricType.GeoMetricResponseTime:
          // Uses the ping's average round-trip time for all three response-time metrics.
          result = GlimpseDetailsRecord.AggregateMeasurement( measurement, _ping?.RoundTripTimeMSecAvg, helperData );
          break;
        case AvailablePartitionTestReportMetricType.NetworkScore:
          {
            // The score is computed from loss percentage and average round-trip time, both null
            // when no ping is loaded.
            var score = EndpointScoreUtilities.GenerateNetworkScore( _ping?.PacketLossPctNullable, _ping?.RoundTripTimeMSecAvgDouble );
            result = GlimpseDetailsRecord.AggregateMeasurement( measurement, score, helperData );
          }
          break;
      }
      return result;
    }
    public double? GetMetricValue( AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData )
    {
      // Remains null for unhandled metric types, unlike AggregateMeasurement, which reports false.
      double? value = null;
      switch ( metricType )
      {
        case AvailablePartitionTestReportMetricType.Avail:
          // Single-record values mirror the aggregation cases: 1 or 0 for the error flags, and 1
          // for ERRC on every record.
          value = HasError ? 0 : 1;
          break;
        case AvailablePartitionTestReportMetricType.ERR:
          value = HasError ? 1 : 0;
          break;
        case AvailablePartitionTestReportMetricType.JITT:
          value = _ping?.Jitter;
          break;
        case AvailablePartitionTestReportMetricType.ERRC:
          value = 1;
          break;
        case AvailablePartitionTestReportMetricType.ErrC:
        case AvailablePartitionTestReportMetricType.ErrorTotalCount:
          value = HasError ? 1 : 0;
          break;
        case AvailablePartitionTestReportMetricType.ErrConn:
          value = IsErrorTypeConnection ? 1 : 0;
          break;
        case AvailablePartitionTestReportMetricType.ErrDns:
          value = IsErrorTypeDns ? 1 : 0;
          break;
        case AvailablePartitionTestReportMetricType.ErrTimeout:
          value = IsErrorTypeTimeout ? 1 : 0;
          break;
        case AvailablePartitionTestReportMetricType.LossE:
        case AvailablePartitionTestReportMetricType.Loss:
          // LossE returns the stored loss percentage here instead of recounting null samples as
          // the aggregation path does.
          value = _ping?.PacketLossPctNullable;
          break;

        case AvailablePartitionTestReportMetricType.Sent:
          value = _ping?.PacketsSent;
          break;
        case AvailablePartitionTestReportMetricType.PINGSuccessSent:
          value = _ping?.PacketsSentSuccess;
          break;
        case AvailablePartitionTestReportMetricType.A1:
          // A1 yields the average round-trip time as a double, while the aggregation path feeds
          // each sample separately.
          value = _ping?.RoundTripTimeMSecAvgDouble;
          break;
        case AvailablePartitionTestReportMetricType.A1DM:
        case AvailablePartitionTestReportMetricType.ResponseTime:
        case AvailablePartitionTestReportMetricType.GeoMetricResponseTime:
          value = _ping?.RoundTripTimeMSecAvg;
          break;
        case AvailablePartitionTestReportMetricType.NetworkScore:
          value = EndpointScoreUtilities.GenerateNetworkScore( _ping?.PacketLossPctNullable, _ping?.RoundTripTimeMSecAvgDouble );
          break;
      }
      return value;
    }
    public object GetDimensionKey( FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject )
    {
      object value = null;
      // Keys not handled here fall to the default branch, which delegates to the traceroute or
      // details record.
      switch ( filter.FilterType )
      {
        case AvailableLightCustomReportNonDateKey.IsEntityKey:
        case AvailableLightCustomReportNonDateKey.ClientUserId:
        case AvailableLightCustomReportNonDateKey.ClientGroupId:
        case AvailableLightCustomReportNonDateKey.Attribute6:
          // Entity, client user, client group and Attribute6 keys are produced by the
          // caller-supplied delegate, which receives this record.
          value = delGenerateObject( this, filter );
          break;
        case AvailableLightCustomReportNonDateKey.ParamVersion:
          value = 6;
          break;
        case AvailableLightCustomReportNonDateKey.GlimpseSettingsId:
          value = SonarNetworkDeviceId;
          break;
        case AvailableLightCustomReportNonDateKey.PostUrl:
          value = Address;
          break;
        case AvailableLightCustomReportNonDateKey.RedirectUrl:
          value = FinalAddress;
          break;
        case AvailableLightCustomReportNonDateKey.ResourcesDimension:
        case AvailableLightCustomReportNonDateKey.UIPageName:
        case AvailableLightCustomReportNonDateKey.UIPageGroup:
          value = Host;
          break;
        case AvailableLightCustomReportNonDateKey.InstantaneousId:
          {
            var instantaneousId = InstantaneousId;
            // Only positive ids become a key; zero, which is also what a missing details record
            // gives, leaves the value null.
            if ( 0 < instantaneousId )
              value = instantaneousId;
          }
          break;
        case AvailableLightCustomReportNonDateKey.AgentType:
          value = ( byte ) MonitorType;
          break;
        case AvailableLightCustomReportNonDateKey.TransactionStepIndex: // to work with test filter
          value = TransactionStepIndex;
          break;

        case AvailableLightCustomReportNonDateKey.ErrorType:
          value = ( byte ) ErrorType;
          break;
        case AvailableLightCustomReportNonDateKey.ErrorCode:
          // The error code is turned into its dimension text using the Ping monitor type,
          // regardless of MonitorType.
          value = GlimpseDetailsRecord.GetErrorCodeDimensionString( AvailableMonitorType.Ping, ErrorCodeValue );
          break;

        default:
          // A traceroute record on the details record takes over remaining keys. Without one, the
          // details record answers with false as its last argument; with no details record at all
          // the key is null.
          var traceRouteRecord = _detailsRecord?.TraceRouteRecord;
          if ( null != traceRouteRecord )
            value = traceRouteRecord.GetDimensionKey( filter, delGenerateObject );
          else
            value = _detailsRecord?.GetDimensionKey( filter, delGenerateObject, false );
          break;
      }
      return value;
    }
    /// <summary>
    /// Keys this class answers for directly or via the delegate; RegisteredDimensions appends the
    /// details record's static keys to these.
    /// </summary>
    static readonly HashSet<AvailableLightCustomReportNonDateKey> SetDimensionKeys = new HashSet<AvailableLightCustomReportNonDateKey>
                                                                                     {
                                                                                       AvailableLightCustomReportNonDateKey.PostUrl,
                                                                                       AvailableLightCustomReportNonDateKey.ClientUserId,
                                                                                       AvailableLightCustomReportNonDateKey.ParamVersion,
                                                                                       AvailableLightCustomReportNonDateKey.ClientGroupId,
                                                                                       AvailableLightCustomReportNonDateKey.ErrorCode,
                                                                                       AvailableLightCustomReportNonDateKey.ErrorType,
                                                                                       AvailableLightCustomReportNonDateKey.RedirectUrl,
                                                                                       AvailableLightCustomReportNonDateKey.Attribute6,
                                                                                       AvailableLightCustomReportNonDateKey.ResourcesDimension,
                                                                                       AvailableLightCustomReportNonDateKey.InstantaneousId,
                                                                                       AvailableLightCustomReportNonDateKey.AgentType,
                                                                                       AvailableLightCustomReportNonDateKey.UIPageName,
                                                                                       AvailableLightCustomReportNonDateKey.GlimpseSettingsId,
                                                                                       AvailableLightCustomReportNonDateKey.IsEntityKey,
                                                                                       AvailableLightCustomReportNonDateKey.TransactionStepIndex,
                                                                                       AvailableLightCustomReportNonDateKey.UIPageGroup,
                                                                                     };
  }
}
