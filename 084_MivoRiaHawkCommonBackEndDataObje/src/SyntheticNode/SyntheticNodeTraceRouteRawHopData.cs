#nullable enable

using System;
using System.Collections.Generic;

using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using IoUtils = MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using System.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

/// <summary>
/// Represents a raw hop of a synthetic node traceroute (for a single IP address).
/// </summary>
public class SyntheticNodeTraceRouteRawHopData : IoUtils.BaseVersionedData, ICloneable, IEquatable<SyntheticNodeTraceRouteRawHopData>, IPingProperties, IAddressHostProperties, IRandomize {
  #region Constants
  public const byte CurrentVersionValue = 7;

  public const string ClassName = "SyntheticNodeTraceRouteRawHopData";

  public const string RandomizeVersionKey = "SyntheticNodeTraceRouteRawHopData.Version";
  public const string RandomizeAddressKey = "SyntheticNodeTraceRouteRawHopData.Address";
  public const string RandomizeAsnValueKey = "SyntheticNodeTraceRouteRawHopData.AsnValue";
  public const string RandomizeBottlneckMtuKey = "SyntheticNodeTraceRouteRawHopData.BottleneckMtu";
  public const string RandomizeCityIdKey = "SyntheticNodeTraceRouteRawHopData.CityId";
  public const string RandomizeCountryIdKey = "SyntheticNodeTraceRouteRawHopData.CountryId";
  public const string RandomizeFailureStatusKey = "SyntheticNodeTraceRouteRawHopData.FailureStatus";
  public const string RandomizeHasBottleneckMtuKey = "SyntheticNodeTraceRouteRawHopData.HasBottleneckMtu";
  public const string RandomizeHasCityIdKey = "SyntheticNodeTraceRouteRawHopData.HasCityId";
  public const string RandomizeHasCountryIdKey = "SyntheticNodeTraceRouteRawHopData.HasCountryId";
  public const string RandomizeHasMatchedPrefixKey = "SyntheticNodeTraceRouteRawHopData.HasMatchedPrefix";
  public const string RandomizeHasNetworkDeviceIdKey = "SyntheticNodeTraceRouteRawHopData.HasNetworkDeviceId";
  public const string RandomizeHasNetworkDeviceNameKey = "SyntheticNodeTraceRouteRawHopData.HasNetworkDeviceName";
  public const string RandomizeHasStateIdKey = "SyntheticNodeTraceRouteRawHopData.HasStateId";
  public const string RandomizeHostNameKey = "SyntheticNodeTraceRouteRawHopData.HostName";
  public const string RandomizeIsSuccessfulPingKey = "SyntheticNodeTraceRouteRawHopData.IsSuccessfulPing";
  public const string RandomizeMatchedPrefixCidrBitsKey = "SyntheticNodeTraceRouteRawHopData.MatchedPrefixCidrBits";
  public const string RandomizeNetworkDeviceIdKey = "SyntheticNodeTraceRouteRawHopData.NetworkDeviceId";
  public const string RandomizeNetworkDeviceNameKey = "SyntheticNodeTraceRouteRawHopData.NetworkDeviceName";
  public const string RandomizeNetworkDeviceTypeKey = "SyntheticNodeTraceRouteRawHopData.NetworkDeviceType";
  public const string RandomizePacketsSentKey = "SyntheticNodeTraceRouteRawHopData.PacketsSent";
  public const string RandomizeSpanMSecKey = "SyntheticNodeTraceRouteRawHopData.SpanMSec";
  public const string RandomizeStateIdKey = "SyntheticNodeTraceRouteRawHopData.StateId";
  public const string RandomizeRoundTripTimeMSecKey = "SyntheticNodeTraceRouteRawHopData.RoundTripTimeMSec";
  #endregion

  #region Data Members
  private AvailableGlimpseSonarNetworkDeviceType _networkDeviceType;

  private byte _countryId;

  private int? _asnValue;
  private int? _cityId;
  private int _networkDeviceId;
  private AvailablePingErrorCode _failureStatus = AvailablePingErrorCode.Success;

  private IPAddressStruct? _address; // Need to "?", because it's Nullable.

  private List<int?> _listRoundTripTimes; // Need all the "?"s

  /// <summary>
  /// The Ping data. IF this is set, then the inner settings will be used versus the ones below. Use accessors to look at them
  /// instead of accessing the following classes directly.
  /// </summary>
  private PingData? _ping;

  private short _spanMSec = 0;

  private short? _stateId;

  private string? _hostName;

  private string? _matchedPrefix;
  private string? _networkDeviceName;

  private ulong _matchedPrefixHashDJB2;

  private ulong? _hostNameHashDJB2;

  private ushort _bottleneckMtu;
  #endregion

  #region Data Members Accessors
  public IPAddressStruct? AddressStruct { get => _ping is not null ? _ping.AddressStruct : _address;
    set => _address = value;
  }

  public IPAddressStruct? AddressStructFirstNonPrivateNetworkPrioritized =>
    _ping?.AddressStructFirstNonPrivateNetworkPrioritized ?? _address;

  public int? AsnValue { get => _ping is not null ? _ping.AsnValue : _asnValue;
    set => _asnValue = value;
  }

  public ushort BottleneckMtu { get => _ping?.BottleneckMtu ?? _bottleneckMtu;
    set => _bottleneckMtu = value;
  }

  public int? CityId { get => _ping is not null ? _ping.CityId : _cityId;
    set => _cityId = value;
  }

  /// <summary>
  /// The country code for this IP address. 
  /// </summary>
  public byte CountryId { get => _ping?.CountryId ?? _countryId;
    set => _countryId = value;
  }

  public byte? Dscp => _ping?.Dscp;

  public byte? Ecn => _ping?.Ecn;

  public AvailablePingErrorCode FailureStatus {
    get => _ping?.FailureStatus ?? _failureStatus;
    set {
      // Codes not in PingData.SetPingErrorCodes are stored as -1, so an unknown code still counts
      // as an error in HasError.
      if (PingData.SetPingErrorCodes.Contains(value)) _failureStatus = value;
      else _failureStatus = (AvailablePingErrorCode)(-1);
    }
  }

  /// <summary>
  /// With no ping, any status other than zero (Success) is an error, including the -1 set for
  /// unknown codes.
  /// </summary>
  public bool HasError => _ping?.HasError ?? _failureStatus != 0;

  public bool HasNetworkDeviceInfo => NetworkDeviceType != 0 || NetworkDeviceId != 0 || !string.IsNullOrEmpty(NetworkDeviceName);

  public string? HostName {
    get => _ping is not null ? _ping.HostName : _hostName;
    set {
      ConfigParameter.SetMember(ref _hostName, value, 255, RandomizeHostNameKey, ConfigParameter.SetMemberOptions.PreventTruncatedUrls);
    }
  }

  /// <summary>
  /// The local hash wins over the ping's, because the Ping setter uses the local hash to mark that
  /// the local host name should be preferred.
  /// </summary>
  public ulong? HostNameHashDJB2 => _hostNameHashDJB2 ?? _ping?.HostNameHashDJB2;

  public bool IsHopReachable => PacketLossPctNullable < 100;

  public List<int?>? ListRoundTripTimes {
    get => _ping?.ListRoundTripTimes ?? _listRoundTripTimes;
    set => _listRoundTripTimes = value;
  }

  public string? MatchedPrefix {
    get => _ping is not null ? _ping.MatchedPrefix : _matchedPrefix;
    set {
      ConfigParameter.SetMember(ref _matchedPrefix, value, 255, "SyntheticNodeTraceRouteRawHopData.MatchedPrefix", ConfigParameter.SetMemberOptions.None);
      _matchedPrefixHashDJB2 = HashUtility.DJB2_64(_matchedPrefix);
    }
  }

  /// <summary>
  /// Zero means no local prefix hash, in which case the ping's hash is used, or zero when there is
  /// no ping either.
  /// </summary>
  public ulong MatchedPrefixHashDJB2 => _matchedPrefixHashDJB2 != 0ul ? _matchedPrefixHashDJB2 :
    _ping?.MatchedPrefixHashDJB2 ?? 0ul;

  public string? MplsData => _ping?.MplsData;

  public object? MplsDataFirstObject => _ping?.MplsDataFirstObject;

  public int NetworkDeviceId {
    get => _ping?.NetworkDeviceId ?? _networkDeviceId;
    set => _networkDeviceId = value;
  }

  public string? NetworkDeviceName {
    get => _ping is not null ? _ping.NetworkDeviceName : _networkDeviceName;
    set {
      ConfigParameter.SetMember(ref _networkDeviceName, value, 255, RandomizeNetworkDeviceNameKey, ConfigParameter.SetMemberOptions.None);
    }
  }

  public AvailableGlimpseSonarNetworkDeviceType NetworkDeviceType {
    get => _ping?.NetworkDeviceType ?? _networkDeviceType;
    set => _networkDeviceType = value;
  }

  /// <summary>
  /// PacketsSent counts every stored round trip time, lost packets included, capped at
  /// ushort.MaxValue; with no ping and no list it is zero.
  /// </summary>
  public ushort PacketsSent => _ping?.PacketsSent ?? (ushort)Math.Min(ushort.MaxValue, 0 < (_listRoundTripTimes?.Count ?? 0) ? _listRoundTripTimes.Count : 0);

  public ushort PacketsSentSuccess {
    get {
      if (_ping is not null) return _ping.PacketsSentSuccess;
      ushort retVal = 0;
      int count = _listRoundTripTimes?.Count ?? 0;
      if (0 < count) {
        for (int index = 0; index < count; index++) {
          if (_listRoundTripTimes[index].HasValue) retVal++;
        }
      }
      return retVal;
    }
  }

  /// <summary>
  /// Success is never more than sent, since it counts the non-null entries of the same list, so
  /// this cannot underflow.
  /// </summary>
  public ushort PacketsSentFailure => (ushort)(PacketsSent - PacketsSentSuccess);

  public string PacketsSentSuccessInfo => $"{PacketsSentSuccess}/{PacketsSent}";

  public string PacketsSentSuccessInfoDetailed {
    get {
      if (Ping is not null) return Ping.PacketsSentSuccessInfoDetailed;

      var sb = new System.Text.StringBuilder();

      sb.Append(PacketsSentSuccessInfo);

      int count = _listRoundTripTimes?.Count ?? 0;
      if (0 < count) {
        for (int index = 0; index < count; index++) {
          // Append the packet number for the initial one only
          if (0 < index) sb.Append(" ");
          else sb.Append(" (");

          int? value = _listRoundTripTimes[index];
          // Times of zero print as "<1" and lost packets as "*"; for example times 12, null, 0
          // give "2/3 (12 * <1)".
          if (value.HasValue) sb.Append(0 < value.Value ? $"{value.Value}" : "<1");
          else sb.Append("*");
        }
        sb.Append(")");
      }

      return sb.ToString();
    }
  }

  /// <summary>
  /// The percentage of packet loss for this ping. This gets data that's already been calculated (as Math.Round() X.Xs).
  /// </summary>
  public double PacketLossPct => Math.Round(Interfaces.Calculations.Formulas.PacketLossPercentageUShort(PacketsSentSuccess, PacketsSent), 3);

  /// <summary>
  /// Null when no packets were sent, so IsHopReachable is false in that case rather than judged
  /// from a loss value.
  /// </summary>
  public double? PacketLossPctNullable => 0 < PacketsSent ? PacketLossPct : null;

  /// <summary>
  /// The PingData object. This is given a new object so stuff like the List&lt;int&gt;... are not shared. If you use "ref", then the value will
  /// link to the originaly object and that's not great to modify.<br />
  /// Also, the value uses data from values below such as HostName and MatchedPrefix to pre-populate things. Before filling those actual values, we need to record
  /// it somehow, so the hash will serve as a marker that we ought to ignore the underlying ping object for these values.
  /// </summary>
  public PingData? Ping {
    get => _ping;

    // Attaching a probe-carrying ping drops the local host name, prefix and their hashes, so the
    // ping's own values are the ones read and serialized; a plain ping instead copies its host
    // name and prefix into the local fields, which rehashes them.
    private set {
      _ping = value;

      // Set the host name and the matched prefix values, but IF these values are set, ignore them and therefore make sure their hash is 0 so they are not considered set
      // and not preserved in the serialization
      if (_ping is not null) {
        if (_ping.CountProbeGroups == 0 && _ping.CountProbeFailures == 0) {
          SetHostName(_ping.HostName, true);
          MatchedPrefix = _ping.MatchedPrefix;
        } else {
          _hostName = null;
          _hostNameHashDJB2 = null;
          _matchedPrefix = null;
          _matchedPrefixHashDJB2 = 0ul;
        }
      }
    }
  }

  public double? RoundTripTimeMSecAvg { get {
      if (_ping is not null) return _ping.RoundTripTimeMSecAvgDouble;

      double? retVal = null;
      int count = _listRoundTripTimes?.Count ?? 0;

      if (0 < count) {
        int? curRrt;
        int successVal = 0;
        for (int index = 0; index < count; index++) {
          curRrt = _listRoundTripTimes[index];
          if (curRrt is not null) {
            // The first success starts the sum because retVal begins as null; for example 10,
            // null, 20 gives (10+20)/2 = 15, and all lost gives null.
            if (0 < successVal++) retVal += curRrt.Value;
            else retVal = curRrt.Value;
          }
        }

        if (0 < successVal) retVal /= successVal;
      }
      return retVal;
    }
    // The empty setter discards any assigned value; the average is always computed.
    set { } // To make sure the XML serializer doesn't complain
  }

  public short SpanMSec {
    get => (short?)_ping?.SpanMSec ?? _spanMSec;
    set => _spanMSec = value;
  }

  public short? StateId {
    get => _ping is not null ? _ping.StateId : _stateId;
    set => _stateId = value;
  }
  #endregion

  #region Interface IPingProperties Accessors
  /// <summary>
  /// The bucket that matches the bottleneck MTU value of <see cref="BottleneckMtu"/>.
  /// </summary>
  public byte? BottleneckMtuIndex => BottleneckMtu != 0 ? SyntheticNodeTraceRouteRawData.GetTransmissionBucket(BottleneckMtu) : null;
  #endregion

  #region Interface IAddressHostProperties Accessors
  public override byte CurrentVersion => CurrentVersionValue;

  public double? Jitter => _ping is not null ? _ping.Jitter : PingData.ComputeJitter(_listRoundTripTimes);
  #endregion

  /// <see cref="PingData.SetInternetServiceDetailsIds" />
  public HashSet<int>? SetInternetServiceDetailsIds { get => Ping?.SetInternetServiceDetailsIds;
    // Without a ping there is nowhere to store the set, so the assignment is ignored.
    set { if (Ping is not null) Ping.SetInternetServiceDetailsIds = value; }
  }

  #region Constructors
  public SyntheticNodeTraceRouteRawHopData() { }

  /// <summary>
  /// Copy Constructor
  /// </summary>
  /// <param name="copyFrom"></param>
  public SyntheticNodeTraceRouteRawHopData(SyntheticNodeTraceRouteRawHopData copyFrom) : base(copyFrom) {
    var copyFromPi = copyFrom.Ping;
    if (copyFromPi is not null) {
      // The ping is deep-copied through the PingData copy constructor and the private Ping setter,
      // so the copy shares no round trip list with the source.
      Ping = new PingData(copyFromPi);

      // The setter rebuilds or clears the local host name, prefix and hashes, so the source's
      // own values are restored to keep the copy identical.
      _hostName = copyFrom._hostName;
      _hostNameHashDJB2 = copyFrom._hostNameHashDJB2;
      _matchedPrefix = copyFrom._matchedPrefix;
      _matchedPrefixHashDJB2 = copyFrom._matchedPrefixHashDJB2;
    } else {
      // Normal case, not using the PingData so copy things
      _address = copyFrom._address;

      _asnValue = copyFrom._asnValue;

      // Going through the property reads copyFrom's ping value if it had one; on this branch it
      // has none, so the local value is copied.
      BottleneckMtu = copyFrom.BottleneckMtu;

      _cityId = copyFrom._cityId;

      _countryId = copyFrom._countryId;
      
      _failureStatus = copyFrom._failureStatus;
      
      _hostName = copyFrom._hostName;

      _spanMSec = copyFrom._spanMSec;

      _stateId = copyFrom._stateId;

      _matchedPrefix = copyFrom._matchedPrefix;
      NetworkDeviceId = copyFrom.NetworkDeviceId;

      _networkDeviceName = copyFrom._networkDeviceName;

      NetworkDeviceType = copyFrom.NetworkDeviceType;

      // COPY ALL OUR ROUND TRIP TIMES
      ushort count = copyFrom.PacketsSent; // One value per packet sent

      // With count zero no list is made; a list left over from construction would be null here,
      // matching the source.
      if (0 < count) _listRoundTripTimes = new(count);

      for (ushort index = 0; index < count; index++) {
        _listRoundTripTimes.Add(copyFrom._listRoundTripTimes[index]);
      }

      // Do the host naming
      _hostNameHashDJB2 = copyFrom._hostNameHashDJB2;

      _matchedPrefixHashDJB2 = copyFrom._matchedPrefixHashDJB2;
    }
  }

  /// <summary>
  /// preventTruncatedUrls is not used; host name and prefix come from the ping via the Ping setter.
  /// </summary>
  public SyntheticNodeTraceRouteRawHopData(PingData ping, bool preventTruncatedUrls = false) {
    Ping = new(ping);
  }
  #endregion

  public object Clone() { return new SyntheticNodeTraceRouteRawHopData(this); }

  #region Serialization Methods
  #region Write
  public override void Write(BinaryWriter writer) {
    base.Write(writer);

    byte writeVersion = Version;

    // Version 7 and later write only the ping object plus the two hashes; Read must mirror this
    // branch field for field, or every following record is misaligned.
    if (6 < writeVersion) {
      // The ping is written as a whole object and may be null.
      IoUtils.BinaryFileUtility.WriteObject(writer, _ping);

      IoUtils.BinaryFileUtility.WriteNullable(writer, _hostNameHashDJB2);

      writer.Write(_matchedPrefixHashDJB2);
    } else {
      // Do the address
      IoUtils.BinaryFileUtility.WriteVarBinary1(writer, _address?.GetAddressBytes());

      // The host name hash - so I can cleanse the host name without tampering with its original value
      IoUtils.BinaryFileUtility.WriteNullable(writer, _hostNameHashDJB2);

      // Write the failure status
      writer.Write((short)_failureStatus);

      // Write the span
      writer.Write(_spanMSec);

      // Write the ASN Id, and skip the rest if there's no value.
      IoUtils.BinaryFileUtility.WriteNullable(writer, _asnValue);

      // Write the Country ID
      writer.Write(_countryId);
      // State and city are written only when a country is set; Read applies the same 0 <
      // _countryId test, so a zero country means neither field follows.
      if (0 < _countryId) {
        // Write the State ID, and skip the rest if there's no value.
        IoUtils.BinaryFileUtility.WriteNullable(writer, _stateId);

        // Write the City ID, and skip the rest if there's no value.
        IoUtils.BinaryFileUtility.WriteNullable(writer, _cityId);
      }

      // Write the roundTripTimes
      byte bytesCount = (byte)(_listRoundTripTimes?.Count ?? 0);
      writer.Write(bytesCount);
      for (byte index = 0; index < bytesCount; index++) {
        int? rtt = _listRoundTripTimes[index];
        bool hasValue = rtt is not null;
        writer.Write(hasValue); // So we don't accidentally record null values as being 0 when this is deserialized
        // Round trip times are stored as shorts, so values above 32767 ms wrap on write.
        if (hasValue) writer.Write((short)rtt.Value);
      }

      if (1 < writeVersion) {
        // Write the Matched Prefix Hash
        writer.Write(_matchedPrefixHashDJB2);

        // From version 3, a string is written only when its hash is absent (host name) or zero
        // (prefix); Read uses the same hash tests to decide whether a string follows, so the hash
        // must be written before the string.
        if (2 < writeVersion) {
          // Write the host name and matched prefix ONLY if they were not indeed hashed, in which case the full strings are in the string cache
          if (_hostNameHashDJB2 is null) IoUtils.BinaryFileUtility.WriteVarString2(writer, _hostName);
          if (_matchedPrefixHashDJB2 == 0ul) IoUtils.BinaryFileUtility.WriteVarString2(writer, _matchedPrefix);

          if (3 < writeVersion) {
            // Write the network device ID and type.
            writer.Write(NetworkDeviceId);
            writer.Write((byte)NetworkDeviceType);

            if (4 < writeVersion) {
              // Write the network device name
              IoUtils.BinaryFileUtility.WriteVarString1(writer, _networkDeviceName);

              if (5 < writeVersion) {
                // Write the Bottleneck MTU value
                writer.Write(BottleneckMtu);
              }
            }
          }
        }
      }
    }

    // Each record ends with a marker that Read checks, so both sides must stay in the same order.
    IoUtils.BinaryFileUtility.WriteEndOfRecord(writer);
  }
  #endregion

  #region Read
  public override void Read(BinaryReader reader) {
    base.Read(reader);

    byte readVersion = Version;

    // Clear runs after base.Read has set Version, so the version used for the branches below
    // survives while every field starts from its empty state.
    Clear();

    if (6 < readVersion) {
      // The ping is read through the field, not the Ping setter, so the stored hashes read next
      // are kept as written rather than recomputed.
      IoUtils.BinaryFileUtility.ReadObject(reader, ref _ping, false);

      IoUtils.BinaryFileUtility.ReadNullable(reader, out _hostNameHashDJB2);

      _matchedPrefixHashDJB2 = reader.ReadUInt64();
    } else {
      byte[] addressBytes = null;
      IoUtils.BinaryFileUtility.ReadVarBinary1(reader, ref addressBytes, true);
      _address = addressBytes is null ? null : new IPAddressStruct(addressBytes);

      // Read the host name hash - so I can cleanse the host name without tampering with its original value
      IoUtils.BinaryFileUtility.ReadNullable(reader, out _hostNameHashDJB2);

      // Read the failure status
      short? failureStatus = reader.ReadInt16();
      // A zero status is left at Success; any other value goes through the FailureStatus setter,
      // which turns unknown codes into -1.
      if (failureStatus != 0) FailureStatus = (AvailablePingErrorCode)failureStatus;

      // Read the span of time (milliseconds)
      _spanMSec = reader.ReadInt16();

      // Read the ASN Id, and skip the rest if there's no value.
      IoUtils.BinaryFileUtility.ReadNullable(reader, out _asnValue);

      // Read the Country ID
      _countryId = reader.ReadByte();
      if (0 < _countryId) {
        // Read the State ID, and skip the rest if there's no value.
        IoUtils.BinaryFileUtility.ReadNullable(reader, out _stateId);

        // Read the City ID, and skip the rest if there's no value.
        IoUtils.BinaryFileUtility.ReadNullable(reader, out _cityId);
      }

      // Read the roundTripTimes
      byte bytesCount = reader.ReadByte();
      // With zero stored times the list is left as Clear left it, so an earlier list is kept but
      // emptied, and a null list stays null.
      if (0 < bytesCount) {
        _listRoundTripTimes = new(bytesCount);

        for (byte index = 0; index < bytesCount; index++) {
          int? rtt = null;
          if (reader.ReadBoolean()) rtt = reader.ReadInt16();

          _listRoundTripTimes.Add(rtt);
        }
      }

      if (1 < readVersion) {
        // Read the Matched Prefix Hash
        _matchedPrefixHashDJB2 = reader.ReadUInt64();

        if (2 < readVersion) {
          // Read the non-hashed host name and matched prefix
          if (_hostNameHashDJB2 is null) IoUtils.BinaryFileUtility.ReadVarString2(reader, ref _hostName);
          if (_matchedPrefixHashDJB2 == 0ul) IoUtils.BinaryFileUtility.ReadVarString2(reader, ref _matchedPrefix);

          if (3 < readVersion) {
            // Read the network device ID and type.
            NetworkDeviceId = reader.ReadInt32();

            NetworkDeviceType = (AvailableGlimpseSonarNetworkDeviceType)reader.ReadByte();

            if (4 < readVersion) {
              // Read the network device name
              IoUtils.BinaryFileUtility.ReadVarString1(reader, ref _networkDeviceName);

              if (5 < readVersion) {
                BottleneckMtu = reader.ReadUInt16();
              }
            }
          }
        }
      }
    } // If version is 6 or less

    IoUtils.BinaryFileUtility.ReadEndOfRecord(reader);
  }
  #endregion
  #endregion

  #region Report Methods
  public override string? GetMonitorHeader(MonitorFormat format) {
    var html = new HtmlWriter();
    html.Table().Tr().Append(GetMonitorHeaderAdditional(format)).TrEnd();
    return html.ToString();
  }

  public string? GetMonitorHeaderAdditional(MonitorFormat format) {
    var html = new HtmlWriter();
    
    // Prepare the header
    html.Th("Packets")
      .Th("Address")
      .Th("Host")
      .Th("Failure<br/>Status")
      .Th("Span (msec)")
      .Th("Jitter")
      .Th("ASN")
      .Th("Country")
      .Th("State")
      .Th("City")
      .Th("Matched<br/>Prefix")
      .Th("Network<br/>Device")
      .Th("Bottleneck<br/>MTU");

    return html.ToString();
  }

  public override string? GetMonitorContent(MonitorFormat format) {
    var html = new HtmlWriter();
    html.Tr().Append(GetMonitorContentAdditional(format)).TrEnd();
    return html.ToString();
  }

  public string? GetMonitorContentAdditional(MonitorFormat format) {
    var html = new HtmlWriter();

    double? jitter = Jitter;
    html.Td(PacketsSentSuccessInfoDetailed)
        .Td(AddressStruct)
        .Td(HostName ?? (_hostNameHashDJB2.HasValue ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} (DJB2)", _hostNameHashDJB2.Value) : "&nbsp;"))
        .Td(FailureStatus != AvailablePingErrorCode.Success ? FailureStatus.ToString() : "&nbsp;")
        .Td($"{SpanMSec:n0}", "right")
        .Td(jitter.HasValue ? jitter.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "NA", "right")
        .Td(AsnValue)
        .Td(0 < CountryId ? $"{CountryId}" : "&nbsp;")
        .Td(StateId)
        .Td(CityId)
        .Td(!string.IsNullOrEmpty(MatchedPrefix) ? MatchedPrefix : _matchedPrefixHashDJB2 != 0 ? $"DJB2({_matchedPrefixHashDJB2})" : "&nbsp;")
        ;
    if (HasNetworkDeviceInfo) {
      List<string> nwc = new(3);
      if (NetworkDeviceType != 0) nwc.Add($"type: {NetworkDeviceType}");
      if (!string.IsNullOrEmpty(NetworkDeviceName)) nwc.Add("name: " + NetworkDeviceName);
      else if (NetworkDeviceId != 0) nwc.Add("id: " +
        FeederGlimpseSonarNetworkDeviceJob.Instance.GetMonitorAnchor(NetworkDeviceId, null));

      html.Td(string.Join("<br/>", nwc));
    } else {
      html.Td("&nbsp;");
    }

    html.Td(0 < BottleneckMtu ? BottleneckMtu.ToString() : "&nbsp;");

    return html.ToString();
  }
  #endregion

  #region Equals & Operators
  public bool Equals(SyntheticNodeTraceRouteRawHopData? other) {
    byte readVersion = Version;

    bool retVal;

    if (base.Equals(other)) {
      // Up to version 6 the local fields are compared directly; null ASN, state, city and host
      // hash compare equal to zero through GetValueOrDefault.
      if (readVersion <= 6) {
        if (ObjectUtility.Equals(_address, other._address)
          && _asnValue.GetValueOrDefault() == other._asnValue.GetValueOrDefault()
          && BottleneckMtu.Equals(other.BottleneckMtu)
          && _countryId.Equals(other._countryId)
          && _stateId.GetValueOrDefault() == other._stateId.GetValueOrDefault()
          && _cityId.GetValueOrDefault() == other._cityId.GetValueOrDefault()
          && _failureStatus.Equals(other._failureStatus)
          && _hostNameHashDJB2.GetValueOrDefault() == other._hostNameHashDJB2.GetValueOrDefault()
          && _matchedPrefixHashDJB2 == other._matchedPrefixHashDJB2
          && NetworkDeviceId == other.NetworkDeviceId
          && string.Equals(_networkDeviceName, other._networkDeviceName)
          && NetworkDeviceType.Equals(other.NetworkDeviceType)
          && _spanMSec.Equals(other._spanMSec)
          && PacketsSent.Equals(other.PacketsSent)) {
          retVal = true; // So far a winning case
        } else retVal = false;
      } else retVal = // Version 7 and beyond
        ((_ping is null && other._ping is null)
          || (_ping is not null && other._ping is not null && _ping.Equals(other._ping, true)));

      // Only versions 3 to 6 store the plain strings, so they take part in equality just when the
      // matching hash is missing or zero.
      retVal = retVal &&
        (readVersion <= 2 || readVersion > 6
          || ((_hostNameHashDJB2 is not null || string.Equals(_hostName, other._hostName))
          && (_matchedPrefixHashDJB2 != 0 || string.Equals(_matchedPrefix, other._matchedPrefix))));
    }
    else retVal = false;

    // The per-packet comparison runs only for pre-7 records, since version 7 keeps its times
    // inside the ping; PacketsSent already matched above, so both lists have the same length.
    int count = readVersion < 7 ? PacketsSent : 0;

    if (retVal && 0 < count) {
      int? thisVal, otherVal;

      for (int index = 0; index < count; index++) {
        thisVal = _listRoundTripTimes[index];
        otherVal = other._listRoundTripTimes[index];
        // A lost packet (null) matches only another lost packet; two answered packets must have
        // equal times.
        retVal = thisVal.HasValue.Equals(otherVal.HasValue) && (!thisVal.HasValue || thisVal.Value.Equals(otherVal.Value));
        if (retVal is false) break;
      }
    }

    return retVal;
  }
  #endregion Equals & Operators

  #region RANDOM methods and definitions
  private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(
      RandomizeVersionKey, new long[] { CurrentVersionValue }),
    RandomizeAddress = new RandomizeParameter(
      RandomizeAddressKey, new string[] { "192.168.1.1", "203.0.113.56", "127.0.0.1" }),
    RandomizeAsnValue = new RandomizeParameter(
      RandomizeAsnValueKey, 0, 9999),
    RandomizeBottleneckMtu = new RandomizeParameter(
      RandomizeBottlneckMtuKey, 100, 3000),
    RandomizeCityId = new RandomizeParameter(
      RandomizeCityIdKey, 1, 10000),
    RandomizeCountryId = new RandomizeParameter(
      RandomizeCountryIdKey, 1, 255),
    RandomizeFailureStatus = new RandomizeParameter(
      RandomizeFailureStatusKey,
      new long[] { 11002, 11010, -1, 11012 }),
    RandomizeHasCityId = new BooleanRandomizeParameter(
      RandomizeHasCityIdKey),
    RandomizeHasCountryId = new BooleanRandomizeParameter(
      RandomizeHasCountryIdKey),
    RandomizeHasMatchedPrefix = new BooleanRandomizeParameter(
      RandomizeHasMatchedPrefixKey, 50),
    RandomizeHasNetworkDeviceId = new BooleanRandomizeParameter(
      RandomizeHasNetworkDeviceIdKey, 25),
    RandomizeHasNetworkDeviceName = new BooleanRandomizeParameter(
      RandomizeHasNetworkDeviceNameKey, 25),
    RandomizeHasBottleneckMtu = new BooleanRandomizeParameter(
      RandomizeHasBottleneckMtuKey, 50),
    RandomizeHasStateId = new BooleanRandomizeParameter(
      RandomizeHasStateIdKey),
    RandomizeHostName = new EnglishStringRandomizeParameter(
      RandomizeHostNameKey, RandomizeStringCase.Lower, 5, 12),
    RandomizeIsSuccessfulPing = new BooleanRandomizeParameter(
      RandomizeIsSuccessfulPingKey),
    RandomizeMatchedPrefixCidrBits = new RandomizeParameter(
      RandomizeMatchedPrefixCidrBitsKey,
      23, 28),
    RandomizeNetworkDeviceId = new RandomizeParameter(
      RandomizeNetworkDeviceIdKey,
      0, 100),
    RandomizeNetworkDeviceName = new EnglishStringRandomizeParameter(
      RandomizeNetworkDeviceNameKey, 8, 16),
    RandomizeNetworkDeviceType = new RandomizeParameter(
      RandomizeNetworkDeviceTypeKey,
      0, 7),
    RandomizePacketsSent = new RandomizeParameter(
      RandomizePacketsSentKey,
      1, 5),
    RandomizeRoundTripTimeAvg = new RandomizeParameter(
      RandomizeRoundTripTimeMSecKey,
      10, 100),
    RandomizeSpanMSec = new RandomizeParameter(
      RandomizeSpanMSecKey,
      50, 5000),
    RandomizeStateId = new RandomizeParameter(
      RandomizeStateIdKey,
      1, 1000);

  public static IDictionary<string, RandomizeParameter>? GetVersionParameters(byte version, IDictionary<string, RandomizeParameter>? parameters) {
    return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
  }

  public void Randomize(IDictionary<string, RandomizeParameter>? parameters) {
    // The version is picked first so the later branches only fill fields that version can
    // serialize.
    Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
    byte writeVersion = Version;

    Clear();

    if (6 < writeVersion) {
      Ping = RandomizeUtility.RandomizeObject<PingData>(parameters);
    } else {
      _address = IPAddressStruct.TryParse(RandomizeUtility.RandomString(parameters, RandomizeAddress), out IPAddressStruct addr) ?
        addr : (IPAddressStruct?)null;

      byte packets = RandomizeUtility.RandomByte(parameters, RandomizePacketsSent);
      _listRoundTripTimes = new(packets);

      for (byte index = 0; index < packets; index++) {
        if (RandomizeUtility.RandomBoolean(parameters, RandomizeIsSuccessfulPing))
          _listRoundTripTimes.Add(RandomizeUtility.RandomShort(parameters, RandomizeRoundTripTimeAvg));
        else _listRoundTripTimes.Add(null);
      }

      // A failure status is chosen only when some packet was lost or none were sent, so a fully
      // answered hop keeps Success.
      if (0 == packets || 0 < PacketsSentFailure)
        FailureStatus = (AvailablePingErrorCode)RandomizeUtility.RandomShort(parameters, RandomizeFailureStatus);

      SetHostName("www." + RandomizeUtility.RandomString(parameters, RandomizeHostName) + ".com", true);

      _spanMSec = RandomizeUtility.RandomShort(parameters, RandomizeSpanMSec);

      _asnValue = RandomizeUtility.RandomInt(parameters, RandomizeAsnValue);
      // ASN values drawn below 1000 become null, so roughly a tenth of the 0 to 9999 range yields
      // no ASN.
      if (_asnValue.Value < 1000) // ASN is not allowed from 1-999
        _asnValue = null;

      if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasCountryId)) {
        _countryId = RandomizeUtility.RandomByte(parameters, RandomizeCountryId);

        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasStateId))
          _stateId = RandomizeUtility.RandomShort(parameters, RandomizeStateId);

        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasCityId))
          _cityId = RandomizeUtility.RandomInt(parameters, RandomizeCityId);
      }

      if (1 < writeVersion) {
        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasMatchedPrefix))
          MatchedPrefix = $"{RandomizeUtility.RandomIPAddress(false)}/{RandomizeUtility.RandomByte(parameters, RandomizeMatchedPrefixCidrBits)}";

        if (3 < writeVersion) {
          if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNetworkDeviceId))
            NetworkDeviceId = RandomizeUtility.RandomInt(parameters, RandomizeNetworkDeviceId);

          NetworkDeviceType = (AvailableGlimpseSonarNetworkDeviceType)
            RandomizeUtility.RandomByte(parameters, RandomizeNetworkDeviceType);

          if (4 < writeVersion) {
            // A device name is only given when a device ID was set, so a name never appears
            // without an ID in random data.
            if (NetworkDeviceId != 0 && RandomizeUtility.RandomBoolean(parameters, RandomizeHasNetworkDeviceName))
              NetworkDeviceName = RandomizeUtility.RandomString(parameters, RandomizeNetworkDeviceName);

            if (5 < writeVersion) {
              if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasBottleneckMtu))
                BottleneckMtu = RandomizeUtility.RandomUShort(parameters, RandomizeBottleneckMtu);
            }
          }
        }
      }
    }
  }
  #endregion

  #region Britva Methods
  public void Clear() {
    _address = null;

    _asnValue = null;

    BottleneckMtu = 0;

    _cityId = null;

    _countryId = 0;

    _failureStatus = AvailablePingErrorCode.Success;

    _hostName = null;

    _hostNameHashDJB2 = null;

    // The list is emptied rather than dropped, so a later reader or copy may keep using the same
    // instance.
    _listRoundTripTimes?.Clear();

    _matchedPrefix = null;

    _matchedPrefixHashDJB2 = 0;

    NetworkDeviceId = 0;

    _networkDeviceName = null;

    NetworkDeviceType = 0;

    // The field is set directly so the Ping setter does not refill the host name and prefix just
    // cleared.
    _ping = null;

    _spanMSec = 0;

    _stateId = null;
  }

  /// <summary>
  /// This is only here to mirror the PingProbeGroupData class, which makes things easier in the calling code.
  /// </summary>
  /// <returns></returns>
  public List<int?>? GetRoundTripTimes() => ListRoundTripTimes;

  public void PrepareForCache() {
    if (_ping is not null) {
      // A ping with probe data prepares itself; otherwise the ping's plain host name and prefix
      // are dropped when a local hash already stands for them, to keep cached records small.
      if (_ping.HasProbeData) {
        _ping.PrepareForCache();
      } else {
        if (_hostNameHashDJB2 is not null) _ping.HostName = null;
        if (_matchedPrefixHashDJB2 != 0ul) _ping.MatchedPrefix = null;
      }
    } else {
      // Error case, there's no _ping or such. Make sure we store less data in the file
      if (_hostNameHashDJB2 is not null) _hostName = null;
      if (_matchedPrefixHashDJB2 != 0ul) _matchedPrefix = null;
    }
  }

  public int GetAsnValue() {
    int retVal = AsnValue ?? 0;

    var addressStruct = AddressStructFirstNonPrivateNetworkPrioritized;

    // Private or missing addresses always give ASN 0; the geography lookup runs only when no ASN
    // is stored and may still return 0.
    if (addressStruct is null || SyntheticNodeTraceRouteRawHopReportData.IsAddressPrivate(addressStruct.Value)) retVal = 0;
    else if (0 == retVal) {
      retVal = FeederGeographyIpRangeJob.Instance?.Find(addressStruct)?.Asn ?? 0;
    }

    return retVal;
  }

  /// <see cref="PingData.ForceHostNameSerialization" />
  public void ForceHostNameSerialization() {
    // Dropping the hash makes Write store the plain host name again for versions 3 to 6.
    _hostNameHashDJB2 = null;

    Ping?.ProbeContainer?.ForceHostNameSerialization();
  }

  /// <see cref="PingData.ForceBgpPrefixSerialization" />
  public void ForceBgpPrefixSerialization() {
    _matchedPrefixHashDJB2 = 0;

    Ping?.ProbeContainer?.ForceBgpPrefixSerialization();
  }

  /// <see cref="PingData.ForceMplsSerialization" />
  public void ForceMplsSerialization() {
    var container = Ping?.ProbeContainer;
    if (container is null) return;
    var listProbeGroups = container.ListProbeGroups;
    if (listProbeGroups is null) return;

    foreach (var group in listProbeGroups) {
      var listProbes = group.ListProbeData;
      if (listProbes is not null) foreach (var probe in listProbes)
          probe.ForceMplsSerialization();
    }
  }

  /// <summary>
  /// Sets the host name, validating and trimming it, and refreshes the host name hash.
  /// </summary>
  /// <param name="host">The value to update with.</param>
  /// <param name="preventTruncatedUrls">When TRUE, the host name is not validated.</param>
  public void SetHostName(string? host, bool preventTruncatedUrls) {
    HostName = host;

    // Validation runs only when preventTruncatedUrls is false, then the name is capped at 1000
    // characters before hashing.
    if (!preventTruncatedUrls)
      _hostName = BaseSyntheticNodeRawData.ValidateHostName(_hostName);

    if (!string.IsNullOrEmpty(_hostName) && 1000 < _hostName.Length)
      _hostName = _hostName.Substring(0, 1000);

    _hostNameHashDJB2 = HashUtility.DJB2_64(_hostName);

    // A zero hash is treated as no hash, so the plain host name stays in the serialized data.
    if (_hostNameHashDJB2 == 0ul) {
      // A zero hash counts as no hash, so the plain host name is kept
      _hostNameHashDJB2 = null;
    }
  }

  public void AssignGeoValues(AvailableGeoIpLookupOptions geoIpLookupOption, int? clientId, int? divisionId) {
    if (_ping is not null) {
      _ping.AssignGeoIpValues(geoIpLookupOption, clientId, divisionId);
      return;
    }

    int ignored = 0;
    // With no ping, the address must be present; a null address throws here.
    PingData.AssignGeoIpValues(geoIpLookupOption, AddressStruct!.Value, clientId, divisionId, false,
      ref _cityId, ref _stateId, ref _countryId, ref ignored);
  }
  #endregion
}
