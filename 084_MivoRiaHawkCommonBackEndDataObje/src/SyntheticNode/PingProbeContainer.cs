using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.Calculations;
using MivoRia.Hawk.Common.Interfaces.DataObjects;




namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{


  /// <summary>
	/// Data container to store ping probe group and probe failure objects.
	/// </summary>
	[Serializable]
  [CPDataContract(78)]
  [DataContract]
  public class PingProbeContainer : BaseVersionedData, ICloneable, IEquatable<PingProbeContainer>, IJsonReaderWriter, IRandomize
  {
    #region Attributes
    /// <summary>
    /// Current version for this container.
    /// </summary>
    public const byte CurrentVersionValue = 2;

    /// <summary>
    /// Class name for diagnostic purposes.
    /// </summary>
    public const string ClassName = nameof(PingProbeContainer);

    /// <summary>
    /// Randomize version key.
    /// </summary>
    public const string RandomizeVersionKey = ClassName + "." + nameof(Version);

    /// <summary>
    /// Randomize PacketsSent key.
    /// </summary>
    public const string RandomizePacketsSentKey = nameof(PingProbeContainer) + "." + nameof(PacketsSent);

    /// <summary>
    /// Randomize #PacketsSentSuccess key.
    /// </summary>
    public const string RandomizePacketsSentSuccessKey = nameof(PingProbeContainer) + "." + nameof(PacketsSentSuccess);

    /// <summary>
    /// Separators supported for ASN strings for input.
    /// </summary>
    public static readonly char[] AsnValueSeparators = new[] { '|', ' ', ',', };

    /// <summary>
    /// Randomize parameter for the version.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });

    /// <summary>
    /// Randomize parameter for the number of packets sent.
    /// </summary>
    private static readonly RandomizeParameter RandomizePacketsSent = new RandomizeParameter(RandomizePacketsSentKey, new long[] { 3L, 5L });

    /// <summary>
    /// Randomize parameter for the number of packets sent successfully.
    /// </summary>
    private static readonly RandomizeParameter RandomizePacketsSentSuccess = new RandomizeParameter(RandomizePacketsSentSuccessKey, 0L, 10L);

    /// <summary>
    /// JSON v1 abbreviated size.
    /// </summary>
    private const int JsonSizeV1 = 3;

    /// <summary>
    /// JSON tag for the ProbeGroup list.
    /// </summary>
    private const string JsonKeyProbeGroups = "ProbeGroups";

    /// <summary>
    /// Abbreviated JSON key for the ProbeGroup list.
    /// </summary>
    private const string JsonKeyProbeGroupsAbbr = "PRG";

    /// <summary>
    /// JSON subkey for the probe group.
    /// </summary>
    private const string JsonSubKeyProbeGroup = "ProbeGroup";

    /// <summary>
    /// JSON tag for the ProbeFailure list.
    /// </summary>
    private const string JsonKeyProbeFailures = "ProbeFailures";

    /// <summary>
    /// Abbreviated JSON key for the ProbeFailure list.
    /// </summary>
    private const string JsonKeyProbeFailuresAbbr = "PRF";

    /// <summary>
    /// JSON subkey for the probe failure.
    /// </summary>
    private const string JsonSubKeyProbeFailure = "ProbeFailure";

    /// <summary>
    /// Binary data key for the ProbeGroup list.
    /// </summary>
    private const byte ByteKeyProbeGroups = 1;

    /// <summary>
    /// Binary data key for the ProbeFailure list.
    /// </summary>
    private const byte ByteKeyProbeFailures = 2;

    /// <summary>
    /// List of probe groups (successful attempts).
    /// </summary>
    private List<PingProbeGroupData> _listProbeGroups;

    /// <summary>
    /// List of probe failures.
    /// </summary>
    private List<PingProbeFailureData> _listProbeFailures;

    /// <summary>
    /// Checking to see whether the serialization was from binary or JSON.
    /// </summary>
    private bool _isReadFromBinary;

    /// <summary>
    /// Computed first non-private address - preferred method.
    /// </summary>
    private IPAddressStruct? _addressFirstNonPrivatePrioritized;

    /// <summary>
    /// Round Trip Time list across all groups and failures.
    /// </summary>
    private List<int?> _listRoundTripTimes;

    /// <summary>
    /// Lock object for round trip times.
    /// </summary>
    private object _lockRoundTripTimes = new object();
    #endregion

    #region Properties
    /// <summary>
    /// Gets the target IP address used.
    /// </summary>
    /// <value>
    /// The address instance or null.
    /// </value>
    public IPAddress Address
    {
      get
      {
        var structu = AddressStruct;
        return structu?.ToIPAddressObject();
      }
    }

    /// <summary>
    /// Gets the address bytes for the target IP address used.
    /// </summary>
    /// <value>
    /// The byte array with the address bytes.
    /// </value>
    public byte[] AddressBytes
    {
      get { return Address?.GetAddressBytes(); }
    }

    /// <summary>
    /// Gets the target IP address used.
    /// </summary>
    /// <value>
    /// The address instance in <see cref="IPAddressStruct"/> structure or null.
    /// </value>
    public IPAddressStruct? AddressStruct
    {
      get
      {
        return 0 < CountProbeGroups ? _listProbeGroups[0].Address : null;
      }
    }

    /// <summary>
    /// Gets the computed first non-private address - preferred method.  Prioritized first non-private address, otherwise the first private address.
    /// </summary>
    /// <value>
    /// The address instance in <see cref="IPAddressStruct"/> structure or null.
    /// </value>
    public IPAddressStruct? AddressFirstNonPrivateNetworkPrioritzed
    {
      get
      {
        // The result is cached; only AddProbeGroupSuccess resets it, so assigning ListProbeGroups
        // keeps the old value.
        if (!_addressFirstNonPrivatePrioritized.HasValue)
        {
          var count = CountProbeGroups;
          IPAddressStruct? firstNonZero = null;
          for (var i = 0; i < count; i++)
          {
            var address = _listProbeGroups[i].Address;

            if (address == null)
              continue;

            // The first public address wins; a private address is kept only as a fallback for when
            // no public one follows.
            if (!SyntheticNodeTraceRouteRawHopReportData.IsAddressPrivate(address.Value))
            {
              _addressFirstNonPrivatePrioritized = address;
              break;
            }
            else if (!firstNonZero.HasValue)
              firstNonZero = address;
          }

          // Otherwise assume it's private and use the first non-NULL value
          if (!_addressFirstNonPrivatePrioritized.HasValue)
            _addressFirstNonPrivatePrioritized = firstNonZero;
        }

        return _addressFirstNonPrivatePrioritized;
      }
    }

    /// <summary>
    /// Gets the ASN value for the remote address (destination IP address);
    /// </summary>
    /// <value>
    /// The nullable unsigned <see cref="Asn"/>.
    /// </value>
    public int? AsnValue
    {
      get
      {
        int? asn = null;

        if (0 < CountProbeGroups)
        {
          foreach (var data in _listProbeGroups)
          {
            if (0 < data.CountAsnValues)
            {
              // Only the first ASN of each group is checked; a group whose first ASN is zero or
              // negative is skipped in favor of the next group.
              var asnTemp = (int)data.ListAsnValues[0];

              if (0 < asnTemp)
              {
                asn = asnTemp;
                break; // don't bubble any further
              }
            }
          }
        }
        return asn;
      }
    }

    /// <summary>
    /// Gets the ASN value for the remote address (destination IP address).
    /// </summary>
    /// <value>
    /// The nullable unsigned <see cref="Asn"/> for the first group only.
    /// </value>
    public int? AsnValueFirstGroup
    {
      get
      {
        int? asn = null;

        if (0 < CountProbeGroups)
        {
          var data = _listProbeGroups[0];

          if (0 < data.CountAsnValues)
          {
            var asnTemp = (int)data.ListAsnValues[0];

            if (0 < asnTemp)
              asn = asnTemp;
          }
        }

        return asn;
      }
    }

    /// <summary>
    /// Gets the ASN values, one integer or as few as 2, usually not more than 10.
    /// </summary>
    /// <value>
    /// The string representing a list of ASN values, determined centrally from the probe group data.
    /// </value>
    public string AsnValues
    {
      get
      {
        string asnValues = null;

        for (int i = 0, count = CountProbeGroups; i < count; i++)
        {
          var data = _listProbeGroups[i];
          var countAsnValues = data.CountAsnValues;

          if (0 < countAsnValues)
          {
            // Taken from the first group that has any ASN values, even if they are zero.
            asnValues = string.Join(PingData.AsnDelimiterString, data.ListAsnValues);
            break;
          }
        }

        return asnValues;
      }
    }

    /// <summary>
    /// Gets the ASN values, one integer or as few as 2, usually not more than 10.
    /// </summary>
    /// <value>
    /// The string representing a list of ASN values, determined centrally from the probe group data in the first group only.
    /// </value>
    public string AsnValuesFirstGroup
    {
      get
      {
        string asnValues = null;

        if (0 < CountProbeGroups)
        {
          var data = _listProbeGroups[0];
          var countAsnValues = data.CountAsnValues;

          if (0 < countAsnValues)
            asnValues = string.Join(PingData.AsnDelimiterString, data.ListAsnValues);
        }

        return asnValues;
      }
    }

    /// <summary>
    /// Gets the city ID associated with the geo ip lookup.
    /// </summary>
    /// <value>
    /// City id as integer of remote IP address (destination IP address) from the first PingProbeGroupData in the list.
    /// </value>
    public int? CityId
    {
      get
      {
        // A zero city id is treated as unknown and returned as null.
        return NullIfZero(0 < CountProbeGroups ? new int?(_listProbeGroups[0].CityId) : null);
      }
    }

    /// <summary>
    /// Gets the number of probe failures.
    /// </summary>
    public ushort CountProbeFailures
    {
      // Counts are clamped at ushort.MaxValue so the cast cannot wrap.
      get { return (ushort)Math.Min(ushort.MaxValue, _listProbeFailures?.Count ?? 0); }
    }

    /// <summary>
    /// Gets the probe group count (number of successful attempts).
    /// </summary>
    public ushort CountProbeGroups
    {
      get { return (ushort)Math.Min(ushort.MaxValue, _listProbeGroups?.Count ?? 0); }
    }

    /// <summary>
    /// Gets the count of all successful probes.
    /// </summary>
    public ushort CountProbeSuccesses
    {
      get
      {
        var count = 0;
        var countGroups = CountProbeGroups;

        for (ushort i = 0; i < countGroups; i++)
          count += _listProbeGroups[i].CountProbes;

        // The sum is kept in an int and clamped afterwards, so many large groups cannot wrap below
        // the limit.
        return (ushort)Math.Min(ushort.MaxValue, count);
      }
    }

    /// <summary>
    /// Gets the total number of failures and successes combined. Equivalent to <see cref="PacketsSent"/>.
    /// </summary>
    public ushort CountProbeTotal
    {
      // The sum of two ushorts can exceed 65535 and wraps on the cast.
      get { return (ushort)(CountProbeFailures + CountProbeSuccesses); }
    }

    /// <summary>
    /// Gets the country identifier associated with the geo lookup.
    /// </summary>
    /// <value>
    /// The 3B country identifier from the first PingProbeGroupData record.
    /// </value>
    public byte CountryId
    {
      get { return 0 < CountProbeGroups ? _listProbeGroups[0].CountryId : (byte)0; }
    }

    /// <summary>
    /// Gets the first <see cref="PingProbeGroupData.Dscp"/> value.
    /// </summary>
    /// <value>
    /// The first available value or NULL.
    /// </value>
    public byte? Dscp
    {
      get
      {
        byte? value = null;

        for (int i = 0, count = CountProbeGroups; i < count; i++)
        {
          var data = _listProbeGroups[i];
          value = data.Dscp;

          if (value != null)
            break;
        }

        return value;
      }
    }

    /// <summary>
    /// Gets the first Dscp value from the first group.
    /// </summary>
    /// <value>
    /// The first available value or NULL.
    /// </value>
    public byte? DscpFirstGroup
    {
      get { return 0 < CountProbeGroups ? _listProbeGroups[0].Dscp : null; }
    }


    /// <summary>
    /// Gets the first <see cref="PingProbeGroupData.Ecn"/> value.
    /// </summary>
    /// <value>
    /// The first available value or NULL.
    /// </value>
    public byte? Ecn
    {
      get
      {
        byte? value = null;

        for (int i = 0, count = CountProbeGroups; i < count; i++)
        {
          var data = _listProbeGroups[i];
          value = data.Ecn;

          if (value != null)
            break;
        }

        return value;
      }
    }

    /// <summary>
    /// Gets the first Ecn value from the first group.
    /// </summary>
    /// <value>
    /// The first available value or NULL.
    /// </value>
    public byte? EcnFirstGroup
    {
      get { return 0 < CountProbeGroups ? _listProbeGroups[0].Ecn : null; }
    }

    /// <summary>
    /// Gets the failure status.
    /// </summary>
    /// <value>
    /// The status of a single failure, the first one found.
    /// </value>
    public AvailablePingErrorCode FailureStatus
    {
      get
      {
        AvailablePingErrorCode value = 0;

        if (0 < CountProbeFailures)
        {
          value = _listProbeFailures[0].Status;

          // We need to know if the status was none and we got here, this was due to a default available error code for failures only.
          if (value == 0)
            value = AvailablePingErrorCode.ErrorFailureSocket;
        }

        return value;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance has probe data.
    /// </summary>
    public bool HasProbeData
    {
      get { return 0 < CountProbeFailures || 0 < CountProbeGroups; }
    }

    /// <summary>
    /// Gets the name of the host from DNS.
    /// </summary>
    /// <value>
    /// Host name as a string from the first PingProbeGroupData in the list.
    /// </value>
    public string HostName
    {
      get
      {
        string hostName = null;

        for (int i = 0, count = CountProbeGroups; i < count; i++)
        {
          var data = _listProbeGroups[i];
          hostName = data.HostName;

          if (!string.IsNullOrEmpty(hostName))
            break;
        }

        return hostName;
      }
    }

    /// <summary>
    /// Gets the name of the host from DNS, first group only.
    /// </summary>
    /// <value>
    /// Host name as a string from the first PingProbeGroupData in the list.
    /// </value>
    public string HostNameFirstGroup
    {
      get { return 0 < CountProbeGroups ? _listProbeGroups[0].HostName : null; }
    }

    /// <summary>
    /// Gets the host name and address. Formatted as 'HostName [Address]'.
    /// </summary>
    public string HostNameAddress
    {
      get
      {
        string hostName = null;

        var countGroups = CountProbeGroups;
        for (int i = 0; i < countGroups; i++)
        {
          var data = _listProbeGroups[i];
          hostName = data.HostName;

          if (!string.IsNullOrEmpty(hostName))
          {
            var address = data.Address;

            if (address.HasValue && !address.ToString().Equals(hostName))
              hostName = $"{data.HostName} [{address.Value}]";
          }
        }

        // Falls back to the first group's address text when no group has a host name.
        if (string.IsNullOrEmpty(hostName) && 0 < countGroups)
          hostName = _listProbeGroups[0].Address.ToString();

        return hostName;
      }
    }

    /// <summary>
    /// Indicates the DNS returned host name's DJB2 hash value.
    /// </summary>
    /// <value>
    /// The DJB2 64 bit hash value.
    /// </value>
    public ulong? HostNameHashDJB2
    {
      get { return 0 < CountProbeGroups ? new ulong?(_listProbeGroups[0].HostNameHashDJB2OrComputed) : null; }
    }

    /// <summary>
    /// Gets or sets the list of failures in streaming order.
    /// </summary>
    /// <remarks>
    /// Max 6000 could be feasible there is no form of 255 maximum anymore.
    /// </remarks>
    [CPMember(ByteKeyProbeFailures, Max = 6000u, JsonKey = JsonKeyProbeFailuresAbbr)]
    [DataMember]
    public List<PingProbeFailureData> ListProbeFailures
    {
      get { return _listProbeFailures; }
      set { _listProbeFailures = value; }
    }

    /// <summary>
    /// Gets or sets the list of probe group container objects.
    /// </summary>
    [CPMember(ByteKeyProbeGroups, Max = 6000u, JsonKey = JsonKeyProbeGroupsAbbr)]
    [DataMember]
    public List<PingProbeGroupData> ListProbeGroups
    {
      get { return _listProbeGroups; }
      set
      {
        // Only a new list instance clears the cached round trip times; assigning the same instance
        // keeps the old cache.
        if (value != _listProbeGroups)
        {
          _listProbeGroups = value;
          ClearRoundTripTimes();
        }
      }
    }

    /// <summary>
    /// Enumerable list of response time from all groups.
    /// </summary>
    public List<int?> ListRoundTripTimes
    {
      get { return GetListRoundTripTimes(); }
    }

    /// <summary>
    /// Gets the matched prefix, matched against the destination address (remote IP address).
    /// </summary>
    /// <value>
    /// Matched prefix value as a string from the first PingProbeGroupData in the list.
    /// </value>
    public string MatchedPrefix
    {
      get
      {
        string matchedPrefix = null;
        for (int i = 0, count = CountProbeGroups; i < count; i++)
        {
          var data = _listProbeGroups[i];
          matchedPrefix = data.MatchedPrefix;

          if (!string.IsNullOrEmpty(matchedPrefix))
            break;
        }

        return matchedPrefix;
      }
    }


    /// <summary>
    /// Gets the matched prefix, matched against the destination address (remote IP address) for the first group only.
    /// </summary>
    /// <value>
    /// Matched prefix value as a string from the first PingProbeGroupData in the list.
    /// </value>
    public string MatchedPrefixFirstGroup
    {
      get { return 0 < CountProbeGroups ? _listProbeGroups[0].MatchedPrefix : null; }
    }

    /// <summary>
    /// Gets the matched prefix value hash computed in DJB2 format, from the bgp prefix in the first group if not zero, otherwise
    /// computed at runtime.
    /// </summary>
    /// <value>
    /// The DJB2 format hash value of the bgp prefix from the remote ip address, showing the locked in range for this location.
    /// </value>
    public ulong? MatchedPrefixHashDJB2
    {
      get { return 0 < CountProbeGroups ? new ulong?(_listProbeGroups[0].MatchedPrefixHashDJB2OrComputed) : null; }
    }

    /// <summary>
    /// Gets the MPLS data from the first available ProbeData entry within the ProbeGroups container.
    /// </summary>
    public string MplsData
    {
      get
      {
        string mplsData = null;

        // Find the first non-empty Mpls data across all groups
        for (int i = 0, countGroups = CountProbeGroups; i < countGroups; i++)
        {
          var data = _listProbeGroups[i];
          var countProbes = data.CountProbes;

          if (0 < countProbes)
          {
            var listProbeData = data.ListProbeData;

            for (int j = 0; j < countProbes; j++)
            {
              mplsData = listProbeData[j].Mpls;

              if (!string.IsNullOrEmpty(mplsData))
                break;
            }
          }

          if (!string.IsNullOrEmpty(mplsData))
            break;
        }

        return mplsData;
      }
    }

    /// <summary>
    /// Gets the MPLS data from the first available ProbeData entry within the first ping container.
    /// </summary>
    public string MplsDataFirstGroup
    {
      get
      {
        string mplsData = null;

        // Find the first non-empty Mpls data in the first group.
        if (0 < CountProbeGroups)
        {
          var data = _listProbeGroups[0];
          var countProbes = data.CountProbes;

          if (0 < countProbes)
          {
            var listProbeData = data.ListProbeData;

            for (int j = 0; j < countProbes; j++)
            {
              mplsData = listProbeData[j].Mpls;

              if (!string.IsNullOrEmpty(mplsData))
                break;
            }
          }
        }

        return mplsData;
      }
    }

    /// <summary>
    /// Gets the MPLS data from the first available ProbeData entry within the container, prioritized by hash name first and then by ID. Returned objects should be of
    /// type <see cref="string"/> or <see cref="ulong"/> per data member assignment.
    /// </summary>
    /// <value>
    /// If no values are present, will return null, otherwise the object type will be of string or ulong.
    /// </value>
    public object MplsDataFirstGroupObject
    {
      get
      {
        object mpls = null;

        // Find the first non-zero Mpls data.
        if (0 < CountProbeGroups)
        {
          var data = _listProbeGroups[0];
          var countProbes = data.CountProbes;

          if (0 < countProbes)
          {
            var listProbeData = data.ListProbeData;

            for (int i = 0; i < countProbes; i++)
            {
              var mplsData = listProbeData[i];

              mpls = mplsData.Mpls;

              // Falls back to the MPLS hash when the text is null; a zero hash counts as absent.
              if (mpls == null)
              {
                if (0UL < mplsData.MplsHashDJB2)
                  mpls = mplsData.MplsHashDJB2;
              }

              if (mpls != null)
                break;
            }
          }
        }

        return mpls;
      }
    }

    /// <summary>
    /// Gets the total number of ping packets attempted. Equal to <see cref="CountProbeTotal"/>.
    /// </summary>
    /// <value>
    /// The sent count (number of successful packets + number of failed packets).
    /// </value>
    public ushort PacketsSent
    {
      // Counts failures plus every probe entry, taken from the round trip list and not from
      // CountProbeTotal.
      get { return (ushort)GetListRoundTripTimes().Count; }
    }

    /// <summary>
    /// Gets the number of ping packets successfully sent.
    /// </summary>
    /// <value>
    /// The sent success count.
    /// </value>
    public ushort PacketsSentSuccess
    {
      get
      {
        ushort count = 0;

        var rtts = GetListRoundTripTimes();
        var total = rtts.Count;

        if (0 < total)
        {
          // Increments for every non-NULL data point
          for (int i = 0; i < total; i++)
          {
            // Indexing the cached field after GetListRoundTripTimes relies on that call having
            // filled it; rtts and the field are the same list.
            if (_listRoundTripTimes[i] != null)
              count++;
          }
        }

        return count;
      }
    }

    /// <summary>
    /// Gets the number of ping packets that failed to send.
    /// </summary>
    /// <value>
    /// The sent failure count.
    /// </value>
    public ushort PacketsSentFailure
    {
      get
      {
        ushort count = 0;

        var rtts = GetListRoundTripTimes();
        var total = rtts.Count;

        if (0 < total)
        {
          // Increments for every NULL data point
          for (int i = 0; i < total; i++)
          {
            if (_listRoundTripTimes[i] == null)
              count++;
          }
        }

        return count;
      }
    }

    /// <summary>
    /// Gets the number of ping packets successfully sent formatted as Successful/Total sent.
    /// </summary>
    /// <value>
    /// Packet sent success in the form of two numbers, Successful / TotalSent.
    /// </value>
    public string PacketsSentSuccessInfo
    {
      get { return $"{PacketsSentSuccess}/{PacketsSent}"; }
    }

    /// <summary>
    /// Gets the number of ping packets successfully sent formatted detailed information with round trip time values.
    /// </summary>
    /// <value>
    /// Successful / TotalSent with space separated RoundTripTimeMSec data e.g. '3/3 (8 8 8)' or '2/3 (* 5 6)'.
    /// </value>
    public string PacketsSentSuccessInfoDetailed
    {
      get
      {
        var sb = new StringBuilder();
        sb.Append(PacketsSentSuccessInfo);

        var rtts = GetListRoundTripTimes();
        var total = rtts.Count;

        if (0 < total)
        {
          int? value;

          for (int i = 0; i < total; i++)
          {
            if (0 < i)
              sb.Append(' ');
            else
              sb.Append(" (");

            value = _listRoundTripTimes[i];
            if (value != null)
              sb.Append(value.Value != 0 ? $"{value.Value}" : "<1");
            else
              sb.Append('*');
          }

          sb.Append(')');
        }

        return sb.ToString();
      }
    }

    /// <summary>
    /// Gets the packet loss pct.
    /// </summary>
    /// <value>
    /// The packet loss pct.
    /// </value>
    public double PacketLossPct
    {
      get
      {
        return Math.Round(Formulas.PacketLossPercentageUShort(PacketsSentSuccess, PacketsSent), 3);
      }
    }

    /// <summary>
    /// Gets the packet loss pct nullable if at least one packet sent.
    /// </summary>
    /// <value>
    /// The packet loss pct nullable.
    /// </value>
    public double? PacketLossPctNullable
    {
      // Null when nothing was sent, so a zero percent loss is never reported for an empty test.
      get { return PacketsSent <= 0 ? null : new double?(PacketLossPct); }
    }


    /// <summary>
    /// Gets the network jitter for the ping.
    /// </summary>
    /// <value>
    /// The network jitter for the request in milliseconds.
    /// </value>
    public double? Jitter
    {
      get { return PingData.ComputeJitter<int>(GetListRoundTripTimes()); }
    }

    /// <summary>
    /// Gets the average response time.
    /// </summary>
    /// <value>
    /// The average value.
    /// </value>
    public int? RoundTripTimeMSecAvg
    {
      get
      {
        int? value = null;

        if (RoundTripTimeMSecAvgDouble != null)
          value = (int)Math.Round(RoundTripTimeMSecAvgDouble.Value);

        return value;
      }
    }


    /// <summary>
    /// Gets the average response time as a double.
    /// </summary>
    /// <value>
    /// The average value.
    /// </value>
    public double? RoundTripTimeMSecAvgDouble
    {
      get
      {
        double? accumulatedValue = null;

        var rtts = GetListRoundTripTimes();
        var count = rtts.Count;
        if (0 < count)
        {
          int? value;
          int averageCount = 0;

          for (int i = 0; i < count; i++)
          {
            value = _listRoundTripTimes[i];

            if (value != null)
            {
              // The first non-null sample seeds the sum because a null double plus a value stays
              // null.
              if (0 < averageCount++)
                accumulatedValue += value.Value;
              else
                accumulatedValue = (double)value.Value;
            }
          }

          // Average counts only non-null samples. Example: [null, 4, 8] gives 12 / 2 = 6.0, not 12
          // / 3.
          if (0 < averageCount)
            accumulatedValue = accumulatedValue.Value / averageCount;
        }

        return accumulatedValue;
      }
    }

    /// <summary>
    /// Gets the maximum response time.
    /// </summary>
    /// <value>
    /// The maximum value.
    /// </value>
    public int? RoundTripTimeMSecMax
    {
      get
      {
        int? max = null;

        var rtts = GetListRoundTripTimes();
        var count = rtts.Count;
        if (0 < count)
        {
          int? value;
          int maxCount = 0;

          for (int i = 0; i < count; i++)
          {
            value = _listRoundTripTimes[i];

            if (value != null)
            {
              // The first non-null sample always becomes the max, so max.Value is never read while
              // still null.
              if (maxCount++ == 0 || value.Value > max.Value)
                max = value.Value;
            }
          }
        }

        return max;
      }
    }


    /// <summary>
    /// Gets the minimum response time.
    /// </summary>
    /// <value>
    /// The minimum value.
    /// </value>
    public int? RoundTripTimeMSecMin
    {
      get
      {
        int? min = null;

        var rtts = GetListRoundTripTimes();
        var count = rtts.Count;
        if (0 < count)
        {
          int? value;
          int minCount = 0;

          for (int i = 0; i < count; i++)
          {
            value = _listRoundTripTimes[i];

            if (value != null)
            {
              // The first non-null sample always becomes the min, so min.Value is never read while
              // still null.
              if (minCount++ == 0 || value.Value < min.Value)
                min = value.Value;
            }
          }
        }

        return min;
      }
    }

    /// <summary>
    /// Gets the average round trip time formatted as display information as a string.
    /// </summary>
    /// <value>
    /// The average round trip time.
    /// </value>
    public string RoundTripTimeMSecAvgInfo
    {
      get
      {
        string info = "*";

        // Without a successful packet the average is shown as "*" even if a value could be
        // computed.
        if (0 < PacketsSentSuccess)
        {
          var value = RoundTripTimeMSecAvg;
          if (value.HasValue)
            info = value.Value != 0 ? $"{value.Value}" : "<1";
        }

        return info;
      }
    }

    /// <summary>
    /// Gets the maximum round trip time formatted as display information as a string.
    /// </summary>
    /// <value>
    /// The maximum round trip time.
    /// </value>
    public string RoundTripTimeMSecMaxInfo
    {
      get
      {
        string info = "*";

        if (0 < PacketsSentSuccess)
        {
          var value = RoundTripTimeMSecMax;
          if (value.HasValue)
            info = value.Value != 0 ? $"{value.Value}" : "<1";
        }

        return info;
      }
    }

    /// <summary>
    /// Gets the minimum round trip time formatted as display information as a string.
    /// </summary>
    /// <value>
    /// The minimum round trip time.
    /// </value>
    public string RoundTripTimeMSecMinInfo
    {
      get
      {
        string info = "*";

        if (0 < PacketsSentSuccess)
        {
          var value = RoundTripTimeMSecMin;
          if (value.HasValue)
            info = value.Value != 0 ? $"{value.Value}" : "<1";
        }

        return info;
      }
    }

    /// <summary>
    /// Gets the state identifier associated with the geo ip lookup.
    /// </summary>
    /// <value>
    /// The 2b state identifier from the first probe group, or null if none is found.
    /// </value>
    public short? StateId
    {
      get
      {
        var stateId = NullIfZero(0 < CountProbeGroups ? new short?(_listProbeGroups[0].StateId) : null);
        // A zero state id is treated as unknown and returned as null.
        return stateId != null ? new short?((short)stateId.GetValueOrDefault()) : null;
      }
    }

    #region Overrides
    /// <summary>
    /// Gets the current version of the class.
    /// </summary>
    /// <value>
    /// The current version.
    /// </value>
    public override byte CurrentVersion
    {
      get { return CurrentVersionValue; }
    }

    /// <summary>
    /// Gets a value indicating whether [current view has error].
    /// </summary>
    /// <value>
    /// <c>true</c> if [has error]; otherwise, <c>false</c>.
    /// </value>
    public bool HasError
    {
      get { return 0 < CountProbeFailures; }
    }

    /// <summary>
    /// Gets the JSON size expected.
    /// </summary>
    /// <value>
    /// The size of the JSON.
    /// </value>
    public int JsonSize
    {
      // Must stay equal to the three array slots written by Write(out JsonObject): version, groups
      // and failures.
      get { return JsonSizeV1; } // Don't compute (CPDataContractAttribute.JsonAttributeCount + 1); be explicit.
    }
    #endregion
    #endregion

    #region Constructors
    #region Public
    /// <summary>
    /// public default constructor.
    /// </summary>
    public PingProbeContainer()
		{
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="copyFrom"></param>
		public PingProbeContainer(PingProbeContainer copyFrom)
			: base(copyFrom)
		{
			// The cached address is copied as is; the cached round trip times are not copied and
			// are rebuilt on first use.
			_addressFirstNonPrivatePrioritized = copyFrom._addressFirstNonPrivatePrioritized;

      // Clone probe failures
      var count = copyFrom._listProbeFailures?.Count ?? 0;
      if (0 < count)
      {
        _listProbeFailures = new List<PingProbeFailureData>(count);
        for (var i = 0; i < count; i++)
          _listProbeFailures.Add(new PingProbeFailureData(copyFrom._listProbeFailures[i]));
      }

      // Clone probe groups
      count = copyFrom._listProbeGroups?.Count ?? 0;
      if (0 < count)
			{
				_listProbeGroups = new List<PingProbeGroupData>(count);
				for (var i = 0; i < count; i++)
					_listProbeGroups.Add(new PingProbeGroupData(copyFrom._listProbeGroups[i]));
			}
		}
		#endregion
    #endregion

    #region Static Methods
    /// <summary>
    /// Initializes, ie. constructor logic.
    /// </summary>
    /// <param name="context">The streaming context.</param>
    [OnDeserializing]
    public void InitializeFromWCF(StreamingContext context)
    {
      // The lock object is recreated because deserialization skips field initializers, and a null
      // lock would make the round trip methods throw.
      if (_lockRoundTripTimes == null)
        _lockRoundTripTimes = new object();
    }
    #endregion

    #region Methods
    /// <summary>
    /// Gets the randomize parameters for the given version.
    /// </summary>
    /// <param name="version">The version.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns>
    /// The dictionary
    /// </returns>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }
    #endregion

    #region ICloneable Methods
    /// <summary>
    /// Clones the object instance.
    /// </summary>
    /// <returns>Deep copy of this instance.</returns>
    public object Clone()
    {
      return new PingProbeContainer(this);
    }
    #endregion
    #region IFileReaderWriter Methods
    /// <summary>
		/// FileWrite
		/// </summary>
		/// <param name="writer"></param>
    public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

      // Versions above 1 use the second list format; Read must choose the same format for the same
      // version.
      if (1 < Version)
      {
        BinaryFileUtility.WriteList2(writer, _listProbeGroups);
        BinaryFileUtility.WriteList2(writer, _listProbeFailures);
      }
      else
      {
        BinaryFileUtility.WriteList1(writer, _listProbeGroups);
        BinaryFileUtility.WriteList1(writer, _listProbeFailures);
      }

			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// <summary>
		/// FileRead
		/// </summary>
		/// <param name="reader"></param>
    public override void Read(BinaryReader reader)
		{
			// Marks binary origin so Equals also compares the base data.
			_isReadFromBinary = true;

			base.Read(reader);

      if (1 < Version)
      {
        BinaryFileUtility.ReadList2(reader, ref _listProbeGroups);
        BinaryFileUtility.ReadList2(reader, ref _listProbeFailures);
      }
      else
      {
        BinaryFileUtility.ReadList1(reader, ref _listProbeGroups);
        BinaryFileUtility.ReadList1(reader, ref _listProbeFailures);
      }

			BinaryFileUtility.ReadEndOfRecord(reader);
		}
		#endregion

		#region IStandardJsonReaderWriter Members
		/// <summary>
		/// Serialize it For WriteJson
		/// </summary>
		/// <param name="writer"></param>
		#region writeJson Abbreviated Implied
		public void Write(out JsonObject writer)
		{
			var listJObjects = new List<JsonObject>(JsonSize);

			// Store version
			listJObjects.Add(new JsonObject(Version));

			// Store list
			listJObjects.Add(JsonObject.ConvertListToJsonObject(_listProbeGroups));
			listJObjects.Add(JsonObject.ConvertListToJsonObject(_listProbeFailures));

			// Finish!
			writer = new JsonObject(listJObjects);
		}
		#endregion

		/// <summary>
		/// Deserialize It From WrititeJson
		/// </summary>
		/// <param name="reader"></param>
		#region readJson Abbreviated Implied
		public void Read(JsonObject reader)
		{
			// Legacy data to NULL out
			_isReadFromBinary = false;

			// Checked against the v1 size before the version is read, because the array layout is
			// needed to read the version at all.
			reader.ValidateArray(JsonSizeV1); // Return v1 - no pre v1 was ever returned here; there are objects in cache with this value.
			var listObjects = reader.ArrayObject;

			// Store version
			var index = 0;
			Version = (byte)listObjects[index++].IntegerObject;
      // Checked again once the version is known.
      reader.ValidateArray(JsonSize);

      // Get list
			JsonObject.ConvertJsonObjectToList(listObjects[index++], ref _listProbeGroups);
			JsonObject.ConvertJsonObjectToList(listObjects[index++], ref _listProbeFailures);
		}
		#endregion

		/// <summary>
		/// Write It To Dictionary
		/// </summary>
		/// <param name="writer"></param>
		#region writeDictionary
		public void WriteDictionary(IDictionary<string, JsonObject> writer)
		{
			// Version real is, of course, the default
			base.WriteWithKeyCasing(writer, true);

			var jsonBuilder = new JsonSerializationBuilder(writer);

			// Checks successes rather than group count, so groups that hold no probes are left out
			// of this dictionary.
			if (0 < CountProbeSuccesses)
				jsonBuilder.AddEntry(JsonKeyProbeGroups, JsonObject.ConvertListToJsonObject(_listProbeGroups));

			if (0 < CountProbeFailures)
				jsonBuilder.AddEntry(JsonKeyProbeFailures, JsonObject.ConvertListToJsonObject(_listProbeFailures));
		}
		#endregion

		/// <summary>
		/// Read It From Dictionary
		/// </summary>
		/// <param name="reader"></param>
		#region readDictionary
		public void ReadDictionary(IDictionary<string, JsonObject> reader)
		{
			// Clear empties the lists in place, so a list shared with another object is emptied
			// there too.
			Clear();

			_isReadFromBinary = false;

			if (reader == null)
				return;

      // Version will be forced upwards if not present, to Default, if present newest format will be observed.
      base.ReadWithKeyCasing(reader, true);

      JsonObject jsonObject;

      // Find list, newer
      if (reader.TryGetValue(JsonKeyProbeGroups, out jsonObject) && jsonObject.IsDictionary)
        JsonObject.ConvertJsonObjectToList(jsonObject, ref _listProbeGroups);

      // Find list, newer
      if (reader.TryGetValue(JsonKeyProbeFailures, out jsonObject) && jsonObject.IsDictionary)
        JsonObject.ConvertJsonObjectToList(jsonObject, ref _listProbeFailures);
		}
		#endregion

    /// <summary>
    /// Write It To Dictionary With Key casing and Version management, <see cref="IDictionary{TKey, TValue}" /> version of <see cref="WriteWithKeyCasing(JsonObject, bool)" />.
    /// </summary>
    /// <param name="writer">
    /// Parameters where to store the properties and fields of the class.
    /// </param>
    /// <param name="upperCase"></param>
    #region writeDictionary
    public override void WriteWithKeyCasing(IDictionary<string, JsonObject> writer, bool upperCase)
    {
      base.WriteWithKeyCasing(writer, upperCase);

      var jsonBuilder = new JsonSerializationBuilder(writer);

      if (0 < CountProbeGroups)
        jsonBuilder.AddEntry(GetJsonKey(JsonKeyProbeGroupsAbbr, upperCase), JsonObject.ConvertListToJsonObject(_listProbeGroups, upperCase));
      if (0 < CountProbeFailures)
        jsonBuilder.AddEntry(GetJsonKey(JsonKeyProbeFailuresAbbr, upperCase), JsonObject.ConvertListToJsonObject(_listProbeFailures, upperCase));
    }
    #endregion

    /// <summary>
    /// Read It From Dictionary With Key casing management, <see cref="IDictionary{TKey, TValue}" /> version of <see cref="ReadWithKeyCasing(JsonObject, bool)" />.
    /// </summary>
    /// <param name="reader">
    /// Parameters to read from.
    /// </param>
    /// <param name="upperCase"></param>
    #region readDictionary
    public override void ReadWithKeyCasing(IDictionary<string, JsonObject> reader, bool upperCase)
    {
      _isReadFromBinary = false;

      if (reader == null)
      {
        Clear();
        return;
      }

      // This will take care of default-ing down (no callback for defaults!)
      base.ReadWithKeyCasing(reader, upperCase, CurrentVersionValue);
      var jsonReader = new JsonDeserializer(reader);

      JsonObject jsonObject;

      // Find list, new
      var jsonKey = GetJsonKey(JsonKeyProbeGroupsAbbr, upperCase);
      if (reader.TryGetValue(jsonKey, out jsonObject))
        JsonObject.ConvertJsonObjectToList(jsonObject, ref _listProbeGroups, upperCase);

      // Find list, newer
      jsonKey = GetJsonKey(JsonKeyProbeFailuresAbbr, upperCase);
      if (reader.TryGetValue(jsonKey, out jsonObject))
        JsonObject.ConvertJsonObjectToList(jsonObject, ref _listProbeFailures, upperCase);
    }
    #endregion
    #endregion

    #region IStandardXmlReaderWriter Members
    /// <summary>
    /// Serialize it for WriteXml
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="document"></param>
    #region writeXML Abbreviated Implied
    public override void Write(XmlNode parent, XmlDocument document)
		{
			base.Write(parent, document);

			// Write list 1
			var count = CountProbeGroups;
			if (0 < count)
			{
				var nodeList = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyProbeGroups);

				XmlNode node;
				for (var i = 0; i < count; i++)
				{
					node = XmlUtility.GetXmlNodeForWriting(nodeList, document, JsonSubKeyProbeGroup, false);
					_listProbeGroups[i].Write(node, document);
				}
			}

      // Write list 2
      count = CountProbeFailures;
      if (0 < count)
      {
        var nodeList = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyProbeFailures);

        XmlNode node;
        for (var i = 0; i < count; i++)
        {
          node = XmlUtility.GetXmlNodeForWriting(nodeList, document, JsonSubKeyProbeFailure, false);
          _listProbeFailures[i].Write(node, document);
        }
      }
    }
    #endregion

    /// <summary>
    /// Deserialize it for ReadXml
    /// </summary>
    /// <param name="parent"></param>
    #region readXML
    public override void Read(XmlNode parent)
    {
      // Make sure any old stuff is cleaned up
      Clear();

      // Not reading from binary
      _isReadFromBinary = false;

      base.Read(parent);

      // Read list 1
			var node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyProbeGroups);
			if (node != null)
			{
        PingProbeGroupData data;
				var nodeList = node.SelectNodes(JsonSubKeyProbeGroup);
				// Probe groups read from XML are capped at 255, below the short limit used when
				// adding groups.
				var count = (byte)Math.Min(byte.MaxValue, nodeList.Count);
				if (0 < count)
				{
					_listProbeGroups = new List<PingProbeGroupData>(count);

					for (byte i = 0; i < count; i++)
					{
						data = new PingProbeGroupData();
						data.Read(nodeList[i]);

						_listProbeGroups.Add(data);
					}
				}
			}

      // Read list 2
      node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyProbeFailures);
      if (node != null)
      {
        PingProbeFailureData data;
        var nodeList = node.SelectNodes(JsonSubKeyProbeFailure);
        // Failures read from XML are capped at short.MaxValue, matching AddProbeFailure.
        var count = (short)Math.Min(short.MaxValue, nodeList.Count);
        if (0 < count)
        {
          _listProbeFailures = new List<PingProbeFailureData>(count);

          for (short i = 0; i < count; i++)
          {
            data = new PingProbeFailureData();
            data.Read(nodeList[i]);

            _listProbeFailures.Add(data);
          }
        }
      }
		}
		#endregion
		#endregion

		#region Monitor Query Members
		public override string GetMonitorHeader(MonitorFormat format)
		{
			var writer = new HtmlWriter();

			writer.Table()
				.Tr().Th("Probe-Groups").Th("Probe-Failures")
				.TrEnd();

			return writer.ToString();
		}

    public override string GetMonitorContent(MonitorFormat format)
    {
      var writer = new HtmlWriter();

      writer.Tr()
        .Td(0 < CountProbeGroups ? MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listProbeGroups) : "&nbsp;")
        .Td(0 < CountProbeFailures ? MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listProbeFailures) : "&nbsp;")
        .TrEnd();

      return writer.ToString();
    }
    #endregion

    #region IEquatable interface implementation
    /// <summary>
    /// Equals the specified other.
    /// </summary>
    /// <param name="other">The other object.</param>
    /// <returns>True if all counts are equal, and if counts are non-zero the contents are also equal.</returns>
    public bool Equals(PingProbeContainer other)
    {
      return Equals(other, false);
    }

    /// <summary>
    /// Other overload that may or may not ignore Hashable elements.
    /// </summary>
    /// <param name="other">The other object.</param>
    /// <param name="ignoreHashableData">Unused here, at top tier.</param>
    /// <returns>True if all counts are equal, and if counts are non-zero the contents are also equal.</returns>
    public bool Equals(PingProbeContainer other, bool ignoreHashableData)
    {
      var version = Version;

			// When either side was read from binary the base data must match as well; the list contents are always compared.
			bool ret = (!(_isReadFromBinary || other._isReadFromBinary) || base.Equals(other))
				&& CountProbeFailures.Equals(other.CountProbeFailures) && (CountProbeFailures == 0 || _listProbeFailures.SequenceEqual(other._listProbeFailures))
				&& CountProbeGroups.Equals(other.CountProbeGroups) && (CountProbeGroups == 0 || _listProbeGroups.SequenceEqual(other._listProbeGroups));

      return ret;
    }
    #endregion

    #region IRandomize interface implementation
    /// <summary>
    /// Randomized version of the class with default presets.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
			Randomize(parameters, null, null); // no packetsSent or packetsSentSuccess will be assigned.
    }

		/// <summary>
		/// Randomized version of the class.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
    /// <param name="packetsSent">Pass in the number of packets sent; if null will randomize.</param>
    /// <param name="packetsSentSuccess">The packets sent success; if null will randomize.</param>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters, short? packetsSent, short? packetsSentSuccess)
		{
			// Clear runs first so leftover lists and cached round trip times do not mix with the
			// random data.
			Clear();

			// Set version and do not bubble unless you write it out if you wish for proper version writing
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

      // Use the values passed in, otherwise randomize them.
      packetsSent = packetsSent ?? RandomizeUtility.RandomShort(parameters, RandomizePacketsSent);
      packetsSentSuccess = packetsSentSuccess ?? RandomizeUtility.RandomShort(parameters, RandomizePacketsSentSuccess);

      // A probe group is only created when at least one packet succeeded.
      var isTransaction = 0 < packetsSentSuccess.GetValueOrDefault();

      // Example: 5 sent and 3 successes give 2 failures; if successes exceed sent, the count is
      // negative and no failures are made.
      int failureCount = packetsSent.Value - packetsSentSuccess.Value;
      if (0 < failureCount)
        RandomizeUtility.RandomizeList(ref _listProbeFailures, parameters, Math.Min((int)short.MaxValue, failureCount), true);

      // All successful probes go into a single group.
      if (isTransaction)
      {
        var group = RandomizeUtility.RandomizeObject<PingProbeGroupData>(parameters);
        _listProbeGroups = new List<PingProbeGroupData>() { group };

        List<PingProbeData> probes = null;
        RandomizeUtility.RandomizeList(ref probes, parameters, packetsSentSuccess.Value, true);

        group.ListProbeData = probes;
      }
    }
    #endregion

    #region ICacheManager Methods
    /// <summary>
    /// Clears this instance for initialization and/or assignment.
    /// </summary>
    public void Clear()
    {
      ClearRoundTripTimes();
      _addressFirstNonPrivatePrioritized = null;

      _listProbeGroups?.Clear();
      _listProbeFailures?.Clear();
    }

    /// <summary>
    /// Clears out round trip time data for randomized reset.
    /// </summary>
    public void ClearRoundTripTimes()
    {
      lock (_lockRoundTripTimes)
      {
        _listRoundTripTimes = null;
      }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Gets the ASN values as an enumerable object. Potentially zero length is no values present.
    /// </summary>
    /// <param name="dictionaryAsnValues">The dictionary of ASN numbers seen or not seen (supporting repeated 3b filtering), should be initialized by caller.</param>
    public void GetAsnValues(IDictionary<int, bool> dictionaryAsnValues)
    {
      var asnValue = AsnValuesFirstGroup;

      if (string.IsNullOrEmpty(asnValue))
        return;

      // Splits on '|' only, although AsnValueSeparators also lists space and comma; non-numeric
      // and non-positive parts are skipped.
      var strings = asnValue.Split('|', StringSplitOptions.None);

      var length = strings.Length;
      int value;
      for (var i = 0; i < length; i++)
      {
        if (int.TryParse(strings[i], out value) && 0 < value)
          dictionaryAsnValues[value] = true;
      }
    }

    /// <summary>
    /// Gets round trip time from simple failure or success from the probe group and its probe entries.
    /// </summary>
    /// <returns>Conjoined list of all probe failures (null) and probe successes in a single list, ordered by probe index.</returns>
    private List<int?> GetListRoundTripTimes()
    {
      // The list is built once under the lock and cached until ClearRoundTripTimes nulls it;
      // callers get the cached instance itself, so mutating groups or failures directly leaves
      // stale values until a clear.
      lock (_lockRoundTripTimes)
      {
        if (null == _listRoundTripTimes)
        {
          var countFailures = CountProbeFailures;
          var countGroups = CountProbeGroups;

          if (0 < countFailures || 0 < countGroups)
          {
            // Sized for all failures and successes.
            var listRoundTripTimes = new List<(short Index, int? RoundTripTimeMSec)>(countFailures + CountProbeSuccesses);

            PingProbeFailureData data;
            for (var i = 0; i < countFailures; i++)
            {
              data = _listProbeFailures[i];
              listRoundTripTimes.Add((data.Index, null));
            }

            PingProbeGroupData groupData;
            List<PingProbeData> listProbeData;
            int countProbes;

            for (var i = 0; i < countGroups; i++)
            {
              groupData = _listProbeGroups[i];
              listProbeData = groupData.ListProbeData;
              countProbes = listProbeData?.Count ?? 0;

              for (var j = 0; j < countProbes; j++)
              {
                var probeData = listProbeData[j];

                listRoundTripTimes.Add((probeData.Index, probeData.RoundTripTimeMSec));
              }
            }

            // Build response time list in same order as sent
            listRoundTripTimes.Sort((a, b) => a.Index.CompareTo(b.Index));

            var totalCount = listRoundTripTimes.Count;
            _listRoundTripTimes = new List<int?>(totalCount);

            for (var i = 0; i < totalCount; i++)
              _listRoundTripTimes.Add(listRoundTripTimes[i].RoundTripTimeMSec);
          }
          else
          {
            // A ping that did nothing is just a failed ping, no assertions are made here. This is in context of Ping tests.
            _listRoundTripTimes = new List<int?>();
          }
        }
      }

      return _listRoundTripTimes;
    }
		#endregion

		#region Assignors
    /// <summary>
    /// Adds the probe failure data, if the count is less than the max count supported.
    /// </summary>
    /// <param name="data">The data to add, if not null and max count not reached.</param>
    /// <returns>True if the probe was added, false if not due to count.</returns>
    public bool AddProbeFailure(PingProbeFailureData data)
    {
      if (null == data)
        return false;

      if (null == _listProbeFailures)
        _listProbeFailures = new List<PingProbeFailureData>();

      // Capped at short.MaxValue so the count fits the short range used when XML is read.
      var addSuccess = CountProbeFailures < short.MaxValue;

      if (addSuccess)
        _listProbeFailures.Add(data);

      return addSuccess;
    }

    /// <summary>
    /// Adds the probe group data, if the count is less than the max count supported.
    /// </summary>
    /// <param name="data">The data to add, if not null and max count not reached.</param>
    /// <returns>True if the probes were added, or false if not null or count exceeded.</returns>
    public bool AddProbeGroupSuccess(PingProbeGroupData data)
    {
      if (data == null)
        return false;

      if (_listProbeGroups == null)
        _listProbeGroups = new List<PingProbeGroupData>();

      var addSuccess = CountProbeGroups < short.MaxValue;

      if (addSuccess)
      {
        // The cached address is reset because the new group may hold an earlier public address.
        _addressFirstNonPrivatePrioritized = null; // This needs recalculation
        _listProbeGroups.Add(data);
      }

      return addSuccess;
    }

    /// <summary>
    /// Assigns the ASN and geo ip values from the legacy API per containers.
    /// </summary>
    /// <param name="clientId">The client id.</param>
		/// <param name="divisionId">The division id.</param>
    public void AssignAsnAndGeoValues(int? clientId, int? divisionId)
    {
      ushort countGroups = CountProbeGroups;
      if (0 < countGroups)
      {
        for (ushort i = 0; i < countGroups; i++)
          _listProbeGroups[i].AssignGeoIpValues(AvailableGeoIpLookupOptions.Off, clientId, divisionId, true); // We populate via the standard call.
      }
    }

    /// <summary>
    /// Assign ASN values to the probe groups within the probe container.
    /// </summary>
    /// <param name="geoIpRangeJob">The geo ip range job.</param>
    /// <param name="utcNow">The time stamp to lookup (mandated).</param>
    internal void AssignAsnValues(FeederGeographyIpRangeJob geoIpRangeJob, DateTime utcNow)
    {
      if (0 < CountProbeGroups)
      {
        foreach (var data in _listProbeGroups)
        {
          if (data.PrepareAsnForAssignment())
          {
            // Use standard find w/ protected index.
            var geoIpRange = geoIpRangeJob.Find(data.Address, utcNow, true);
            var asn = geoIpRange?.Asn;

            if (asn.GetValueOrDefault() != 0)
              data.AddAsn((uint)asn);
          }
        }
      }
    }

    /// <summary>
    /// Assigns the geo ip values given the options passed in.
    /// </summary>
    /// <param name="geoIpLookupOption">The geo ip lookup option.</param>
    /// <param name="clientId">The client id value to choose the setting by. Default is null.</param>
    /// <param name="divisionId">The division ID to choose the setting by. Default is null.</param>
    internal void AssignGeoIpValues(AvailableGeoIpLookupOptions geoIpLookupOption, int? clientId, int? divisionId)
    {
      ushort count = CountProbeGroups;
      if (0 < count)
      {
        for (ushort i = 0; i < count; i++)
          _listProbeGroups[i].AssignGeoIpValues(geoIpLookupOption, clientId, divisionId, false);
      }
    }

    /// <summary>
    /// Assigns the router host data.
    /// </summary>
    /// <param name="routerHost">The router host.</param>
    internal void AssignRouterHostData(FeederRouterHost routerHost)
    {
      if (routerHost == null)
        return;

      if (0 < CountProbeGroups)
      {
        var group = _listProbeGroups[0];
        group.CountryId = routerHost.CountryId;
        // A missing state or city id is stored as zero, which the StateId and CityId properties
        // report as null.
        group.StateId = routerHost.StateId ?? 0;
        group.CityId = routerHost.CityId ?? 0;
      }
    }

    /// <summary>
    /// Call to locked in BGP prefix on error to force this field to output as a serialized value.
    /// </summary>
    public void ForceBgpPrefixSerialization()
		{
			if (0 < CountProbeGroups)
			{
				foreach (var probeGroup in _listProbeGroups)
					probeGroup.ForceBgpPrefixSerialization();
			}
		}

		/// <summary>
		/// Call to force this container to serialize the <see cref="PingProbeGroupData.CountProbes"/> and <see cref="PingProbeGroupData.HostName"/>.
		/// </summary>
		internal void ForceHostNameSerialization()
		{
			if (0 < CountProbeGroups)
			{
				foreach (var probeGroup in _listProbeGroups)
					probeGroup.ForceHostNameSerialization();
			}
		}

    /// <summary>
    /// Gets the int value.
    /// </summary>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <returns>
    /// Null if the value is zero, otherwise the value.
    /// </returns>
    internal int? NullIfZero(int? value)
		{
			// Treats null and zero the same, so both return null.
			return value.GetValueOrDefault() == 0 ? null : value;
		}

		/// <summary>
		/// Call to purge the data that doesn't need to be serialized to cache as the cached item will come from DB. This only officially supports the ping at this time.
		/// </summary>
		public void PrepareForCache()
		{
			if (0 < CountProbeGroups)
			{
				foreach (var probeGroup in _listProbeGroups)
					probeGroup.PrepareForCache();
			}
		}
    #endregion
  }
}
