/*
 * Holds the ping results for one target as a list of probe groups (successful probes grouped with
 * their responding address, ASN, geo and host data) and a list of probe failures, and derives
 * summary values from them. Most derived properties either read the first group or scan the groups
 * in order for the first non-empty value. Packet and round-trip-time statistics come from one
 * cached list, built lazily under a lock, that merges failures (as null) and successful probes and
 * sorts them by probe Index. Assigning a different list to ListProbeGroups, or calling Clear or
 * ClearRoundTripTimes, discards that cache. The same data can be written and read as binary (the
 * list format depends on Version), as a positional JSON array, as keyed JSON dictionaries and as
 * XML; the class can also render HTML monitor rows and generate random test data.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.Calculations;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {
    [Serializable]
    [CPDataContract(78)]
    [DataContract]
    public class PingProbeContainer
        : BaseVersionedData,
          ICloneable,
          IEquatable<PingProbeContainer>,
          IJsonReaderWriter,
          IJsonReader,
          IJsonWriter,
          IRandomize {
        #region Constants

        /// <summary>
        /// Binary Write and Read pick the WriteList2/ReadList2 list format whenever Version is
        /// above 1, so this value selects the newer list layout; it is also the default version for
        /// Randomize.
        /// </summary>
        public const byte CurrentVersionValue = 2;
        public const string ClassName = "PingProbeContainer";

        public static readonly char[] AsnValueSeparators = new char[] {
                                                                           '|',
                                                                           ' ',
                                                                           ',',
                                                                       };

        public const string RandomizeVersionKey = "PingProbeContainer.Version";
        /// <summary>
        /// Randomize draws Version from this parameter, which defaults to the current version.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        public const string RandomizePacketsSentKey = "PingProbeContainer.PacketsSent";
        /// <summary>
        /// Used by Randomize only when the caller passes no packetsSent value.
        /// </summary>
        private static readonly RandomizeParameter RandomizePacketsSent = new RandomizeParameter(RandomizePacketsSentKey, 3, 5);

        public const string RandomizePacketsSentSuccessKey = "PingProbeContainer.PacketsSentSuccess";
        /// <summary>
        /// This range can exceed the packets-sent range; Randomize then computes a negative failure
        /// count and creates no failures.
        /// </summary>
        private static readonly RandomizeParameter RandomizePacketsSentSuccess = new RandomizeParameter(RandomizePacketsSentSuccessKey, 0, 10);

        // ReSharper disable InconsistentNaming
        private const int JsonSizeV1 = 3;
        /// <summary>
        /// The full names are the keys used by WriteDictionary and ReadDictionary and the element
        /// names used by XML serialization; the "Abbr" forms are the keys used by
        /// WriteWithKeyCasing and ReadWithKeyCasing, and are also named in the CPMember attributes.
        /// </summary>
        private const string JsonKeyProbeGroups = "ProbeGroups";
        private const string JsonKeyProbeGroupsAbbr = "PRG";
        /// <summary>
        /// XML element name for each entry under the ProbeGroups and ProbeFailures list elements.
        /// </summary>
        private const string JsonSubKeyProbeGroup = "ProbeGroup";
        private const string JsonKeyProbeFailures = "ProbeFailures";
        private const string JsonKeyProbeFailuresAbbr = "PRF";
        private const string JsonSubKeyProbeFailure = "ProbeFailure";

        // ReSharper restore InconsistentNaming

        private const byte ByteKeyProbeGroups = 1;
        /// <summary>
        /// Member keys used in the CPMember attributes of the two list properties.
        /// </summary>
        private const byte ByteKeyProbeFailures = 2;

        #endregion Constants

        #region Properties constants

        /// <summary>
        /// Converts the first group's address; null when there are no groups or the first group has
        /// no address.
        /// </summary>
        public IPAddress Address {
            get {
                var addressStruct = AddressStruct;
                return addressStruct.HasValue ? addressStruct.GetValueOrDefault().ToIPAddressObject() : null;
            }
        }

        /// <summary>
        /// Null propagates from Address, so no groups means no byte array.
        /// </summary>
        public byte[] AddressBytes => this.Address?.GetAddressBytes();

        /// <summary>
        /// Reads only the first group; later groups are not considered.
        /// </summary>
        public IPAddressStruct? AddressStruct => CountProbeGroups > 0 ? _listProbeGroups[0].Address : null;

        /// <summary>
        /// Scans the groups in list order and returns the first address that IsAddressPrivate
        /// rejects; when every address is private, it returns the first private one seen. For
        /// example, groups with addresses [A private, B not private] give B, and [A private, C
        /// private] give A. The result is cached in _addressFirstNonPrivatePrioritized until
        /// AddProbeGroupSuccess or Clear resets it; when no group has an address, nothing is cached
        /// and the scan repeats on each read.
        /// </summary>
        public IPAddressStruct? AddressFirstNonPrivateNetworkPrioritzed {
            get {
                if (!_addressFirstNonPrivatePrioritized.HasValue) {
                    var totalGroups = CountProbeGroups;
                    IPAddressStruct? firstValue = null;
                    for (var i = 0; i < totalGroups; i++) {
                        var addressCurrent = _listProbeGroups[i].Address;
                        if (addressCurrent.HasValue) {
                            if (!SyntheticNodeTraceRouteRawHopReportData.IsAddressPrivate(addressCurrent.GetValueOrDefault())) {
                                _addressFirstNonPrivatePrioritized = addressCurrent;
                                break;
                            }
                            if (!firstValue.HasValue) {
                                firstValue = addressCurrent;
                            }
                        }
                    }
                    // Fallback to the first address seen, which is private, when no non-private
                    // one was found.
                    if (!_addressFirstNonPrivatePrioritized.HasValue) {
                        _addressFirstNonPrivatePrioritized = firstValue;
                    }
                }
                return _addressFirstNonPrivatePrioritized;
            }
        }

        /// <summary>
        /// Takes only the leading ASN of each group and returns the first one above zero; a group
        /// whose first ASN is zero or negative is skipped even if its later ASNs are positive. Null
        /// when no group qualifies.
        /// </summary>
        public int? AsnValue {
            get {
                int? retValue = null;
                if (CountProbeGroups > 0) {
                    foreach (var probeGroup in _listProbeGroups) {
                        if (0 < probeGroup.CountAsnValues) {
                            var asnValue = (int)probeGroup.ListAsnValues[0];
                            if (0 < asnValue) {
                                retValue = asnValue;
                                break;
                            }
                        }
                    }
                }
                return retValue;
            }
        }

        /// <summary>
        /// Same test as AsnValue but restricted to the first group; null when that group has no
        /// positive leading ASN.
        /// </summary>
        public int? AsnValueFirstGroup {
            get {
                int? retValue = null;
                if (CountProbeGroups > 0) {
                    var probeGroupData = _listProbeGroups[0];
                    if (probeGroupData.CountAsnValues > 0) {
                        var asnValue = (int)probeGroupData.ListAsnValues[0];
                        if (0 < asnValue) {
                            retValue = asnValue;
                        }
                    }
                }
                return retValue;
            }
        }

        /// <summary>
        /// Joins every ASN of the first group that has any, using PingData.AsnDelimiterString;
        /// unlike AsnValue, zero values are not filtered out. Null when no group has ASNs.
        /// </summary>
        public string AsnValues {
            get {
                string opt = null;
                var count = CountProbeGroups;
                for (var i = 0; i < count; i++) {
                    var curGroup = _listProbeGroups[i];
                    var asnCount = curGroup.CountAsnValues;
                    if (asnCount > 0) {
                        opt = string.Join(PingData.AsnDelimiterString, curGroup.ListAsnValues);
                        break;
                    }
                }
                return opt;
            }
        }

        public string AsnValuesFirstGroup {
            get {
                string opt = null;
                if (CountProbeGroups > 0) {
                    var probeGroup = _listProbeGroups[0];
                    var asnCount = probeGroup.CountAsnValues;
                    if (asnCount > 0) {
                        opt = string.Join(PingData.AsnDelimiterString, probeGroup.ListAsnValues);
                    }
                }
                return opt;
            }
        }

        /// <summary>
        /// A CityId of 0 is reported as null through NullIfZero, as is the absence of groups.
        /// </summary>
        public int? CityId => this.NullIfZero(CountProbeGroups <= 0 ? (int?)null : _listProbeGroups[0].CityId);

        /// <summary>
        /// A null list counts as zero; the count is clamped to the ushort range before the cast.
        /// </summary>
        public ushort CountProbeFailures => (ushort)Math.Min(ushort.MaxValue, _listProbeFailures?.Count ?? 0);

        public ushort CountProbeGroups => (ushort)Math.Min(ushort.MaxValue, _listProbeGroups?.Count ?? 0);

        /// <summary>
        /// Sums CountProbes over all groups in an int, so the total cannot overflow before it is
        /// clamped to ushort.MaxValue.
        /// </summary>
        public ushort CountProbeSuccesses {
            get {
                var countProbes = 0;
                var count = CountProbeGroups;
                for (var i = (ushort)0; i < count; i++) {
                    countProbes += _listProbeGroups[i].CountProbes;
                }
                return (ushort)Math.Min(ushort.MaxValue, countProbes);
            }
        }

        /// <summary>
        /// Total of failed and successful probes, the same count the merged round-trip list should
        /// contain.
        /// </summary>
        public ushort CountProbeTotal => (ushort)(this.CountProbeFailures + this.CountProbeSuccesses);

        /// <summary>
        /// Returns 0 rather than null when there are no groups.
        /// </summary>
        public byte CountryId => CountProbeGroups > 0 ? _listProbeGroups[0].CountryId : (byte)0;

        /// <summary>
        /// Returns the first non-null DSCP value in group order; null when no group has one.
        /// </summary>
        public byte? Dscp {
            get {
                byte? dscpValue = null;
                var count = CountProbeGroups;
                for (var i = (ushort)0; i < count; i++) {
                    var curGroup = _listProbeGroups[i];
                    dscpValue = curGroup.Dscp;
                    if (dscpValue.HasValue) {
                        break;
                    }
                }
                return dscpValue;
            }
        }

        public byte? DscpFirstGroup => CountProbeGroups > 0 ? _listProbeGroups[0].Dscp : null;

        /// <summary>
        /// Returns the first non-null ECN value in group order; null when no group has one.
        /// </summary>
        public byte? Ecn {
            get {
                byte? currentValue = null;
                var count = CountProbeGroups;
                for (var i = (ushort)0; i < count; i++) {
                    var group = _listProbeGroups[i];
                    currentValue = group.Ecn;
                    if (currentValue.HasValue) {
                        break;
                    }
                }
                return currentValue;
            }
        }

        public byte? EcnFirstGroup => CountProbeGroups > 0 ? _listProbeGroups[0].Ecn : null;

        /// <summary>
        /// Success when there are no failures; otherwise it takes the first failure's status and
        /// replaces Success with Error_Probe_Failure, so a container with failures never reports
        /// success.
        /// </summary>
        public AvailablePingErrorCode FailureStatus {
            get {
                var status = AvailablePingErrorCode.Success;
                if (this.CountProbeFailures > 0) {
                    status = _listProbeFailures[0].Status;
                    if (status == AvailablePingErrorCode.Success) {
                        status = AvailablePingErrorCode.Error_Probe_Failure;
                    }
                }
                return status;
            }
        }

        public bool HasProbeData => this.CountProbeFailures > 0 || CountProbeGroups > 0;

        /// <summary>
        /// Returns the first non-empty host name in group order; when none is non-empty, it returns
        /// the last group's value, which may be an empty string rather than null.
        /// </summary>
        public string HostName {
            get {
                string hostName = null;
                var count = CountProbeGroups;
                for (var i = (ushort)0; i < count; i++) {
                    var probeGroup = _listProbeGroups[i];
                    hostName = probeGroup.HostName;
                    if (!string.IsNullOrEmpty(hostName)) {
                        break;
                    }
                }
                return hostName;
            }
        }

        public string HostNameFirstGroup => CountProbeGroups > 0 ? _listProbeGroups[0].HostName : null;

        public string HostNameAddress {
            get {
                string hostName = null;
                var totalGroups = CountProbeGroups;
                for (var i = 0; i < totalGroups; i++) {
                    var probeGroup = _listProbeGroups[i];
                    hostName = probeGroup.HostName;
                    if (!string.IsNullOrEmpty(hostName)) {
                        var address = probeGroup.Address;
                        if (address.HasValue && !address.ToString().Equals(hostName)) {
                            hostName = $"{probeGroup.HostName} [{address.GetValueOrDefault()}]";
                        }
                        break;
                    }
                }
                // With no host name anywhere, it falls back to the first group's address text; a
                // null address yields an empty string here.
                if (string.IsNullOrEmpty(hostName) && totalGroups > 0) {
                    hostName = $"{_listProbeGroups[0].Address}";
                }
                return hostName;
            }
        }

        /// <summary>
        /// The hash comes from the first group only; the "OrComputed" member supplies it when no
        /// stored hash exists.
        /// </summary>
        public ulong? HostNameHashDJB2 => CountProbeGroups > 0 ? _listProbeGroups[0].HostNameHashDJB2OrComputed : (ulong?)null;

        /// <summary>
        /// Assigning replaces the list reference directly, without touching the cached round-trip
        /// list.
        /// </summary>
        [CPMember(ByteKeyProbeFailures, JsonKey = JsonKeyProbeFailuresAbbr, Max = 6000)]
        [DataMember]
        public List<PingProbeFailureData> ListProbeFailures {
            get { return _listProbeFailures; }
            set { _listProbeFailures = value; }
        }

        [CPMember(ByteKeyProbeGroups, JsonKey = JsonKeyProbeGroupsAbbr, Max = 6000)]
        [DataMember]
        public List<PingProbeGroupData> ListProbeGroups {
            get { return _listProbeGroups; }
            // The round-trip cache is cleared only when a different list instance is assigned;
            // reassigning the same list after editing it in place leaves the old cache, so
            // ClearRoundTripTimes must then be called explicitly.
            set {
                if (!ReferenceEquals(value, _listProbeGroups)) {
                    _listProbeGroups = value;
                    ClearRoundTripTimes();
                }
            }
        }

        /// <summary>
        /// Returns the cached list itself, not a copy, so callers share the instance that
        /// ClearRoundTripTimes later discards.
        /// </summary>
        public List<int?> ListRoundTripTimes => GetListRoundTripTimes();

        /// <summary>
        /// First non-empty matched prefix in group order; when there is none, it returns the last
        /// group's value, which may be empty.
        /// </summary>
        public string MatchedPrefix {
            get {
                string prefix = null;
                var totalGroups = CountProbeGroups;
                for (var i = (ushort)0; i < totalGroups; i++) {
                    var probeGroup = _listProbeGroups[i];
                    prefix = probeGroup.MatchedPrefix;
                    if (!string.IsNullOrEmpty(prefix)) {
                        break;
                    }
                }
                return prefix;
            }
        }

        public string MatchedPrefixFirstGroup => CountProbeGroups > 0 ? _listProbeGroups[0].MatchedPrefix : null;

        public ulong? MatchedPrefixHashDJB2 => CountProbeGroups > 0 ? _listProbeGroups[0].MatchedPrefixHashDJB2OrComputed : (ulong?)null;

        /// <summary>
        /// Searches the groups in order, and each group's probes in list order, for the first
        /// non-empty MPLS string. CountProbes serves as the bound on ListProbeData, so the two must
        /// agree.
        /// </summary>
        public string MplsData {
            get {
                string mplsData = null;
                var totalGroups = CountProbeGroups;
                for (var i = (ushort)0; i < totalGroups; i++) {
                    var probeGroup = _listProbeGroups[i];
                    var countProbes = probeGroup.CountProbes;
                    if (countProbes > 0) {
                        var listProbeData = probeGroup.ListProbeData;
                        for (var j = (ushort)0; j < countProbes; j++) {
                            mplsData = (listProbeData[j]).Mpls;
                            if (!string.IsNullOrEmpty(mplsData)) {
                                break;
                            }
                        }
                    }
                    // Stops the outer group loop as soon as the inner loop has found a value.
                    if (!string.IsNullOrEmpty(mplsData)) {
                        break;
                    }
                }
                return mplsData;
            }
        }

        /// <summary>
        /// Same search as MplsData but confined to the first group's probes.
        /// </summary>
        public string MplsDataFirstGroup {
            get {
                string mplsData = null;
                if (CountProbeGroups > 0) {
                    var probeGroup = _listProbeGroups[0];
                    var countProbes = probeGroup.CountProbes;
                    if (countProbes > 0) {
                        var listProbeData = probeGroup.ListProbeData;
                        for (var j = 0; j < countProbes; j++) {
                            mplsData = listProbeData[j].Mpls;
                            if (!string.IsNullOrEmpty(mplsData)) {
                                break;
                            }
                        }
                    }
                }
                return mplsData;
            }
        }

        /// <summary>
        /// Returns either the MPLS string or, when it is null and MplsHashDJB2 is positive, the
        /// boxed hash. An empty string counts as found here, because only null keeps the search
        /// going.
        /// </summary>
        public object MplsDataFirstGroupObject {
            get {
                object mplsData = null;
                if (CountProbeGroups > 0) {
                    var probeGroup = _listProbeGroups[0];
                    var countProbes = probeGroup.CountProbes;
                    if (countProbes > 0) {
                        var listProbeData = probeGroup.ListProbeData;
                        for (var j = 0; j < countProbes; j++) {
                            var probeData = listProbeData[j];
                            mplsData = probeData.Mpls;
                            if (mplsData is null && probeData.MplsHashDJB2 > 0) {
                                mplsData = probeData.MplsHashDJB2;
                            }
                            if (mplsData is not null) {
                                break;
                            }
                        }
                    }
                }
                return mplsData;
            }
        }

        /// <summary>
        /// The merged list holds one entry per failure and per successful probe, so its length is
        /// the number of packets sent.
        /// </summary>
        public ushort PacketsSent => (ushort)this.GetListRoundTripTimes().Count;

        /// <summary>
        /// Counts non-null entries in the merged list, each of which is a probe with a round-trip
        /// time. The GetListRoundTripTimes call also ensures _listRoundTripTimes is built before
        /// the loop reads it.
        /// </summary>
        public ushort PacketsSentSuccess {
            get {
                ushort successes = 0;
                var total = GetListRoundTripTimes().Count;
                if (total > 0) {
                    for (var i = 0; i < total; i++) {
                        if (_listRoundTripTimes[i].HasValue) {
                            successes++;
                        }
                    }
                }
                return successes;
            }
        }

        /// <summary>
        /// Counts null entries in the merged list, each of which is a failure or a probe without a
        /// time.
        /// </summary>
        public ushort PacketsSentFailure {
            get {
                ushort successes = 0;
                var total = GetListRoundTripTimes().Count;
                if (total > 0) {
                    for (var i = 0; i < total; i++) {
                        if (!_listRoundTripTimes[i].HasValue) {
                            successes++;
                        }
                    }
                }
                return successes;
            }
        }

        /// <summary>
        /// For example, two replies out of three packets give "2/3".
        /// </summary>
        public string PacketsSentSuccessInfo => $"{PacketsSentSuccess}/{PacketsSent}";

        /// <summary>
        /// Appends each round-trip time in Index order, with "*" for a missing reply and "&lt;1"
        /// for a zero value. For example, the merged list [12, null, 0] gives "2/3 (12 * &lt;1)".
        /// </summary>
        public string PacketsSentSuccessInfoDetailed {
            get {
                var sb = new StringBuilder();
                sb.Append(PacketsSentSuccessInfo);
                var total = GetListRoundTripTimes().Count;
                if (total > 0) {
                    for (var i = 0; i < total; i++) {
                        if (0 < i) {
                            sb.Append(" ");
                        }
                        else {
                            sb.Append(" (");
                        }
                        var roundTripTime = _listRoundTripTimes[i];
                        if (roundTripTime.HasValue) {
                            sb.Append(roundTripTime.Value != 0 ? $"{roundTripTime.Value}" : "<1");
                        }
                        else {
                            sb.Append("*");
                        }
                    }
                    sb.Append(")");
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// The loss percentage comes from Formulas using the success and sent counts and is rounded
        /// to three decimals.
        /// </summary>
        public double PacketLossPct => Math.Round(Formulas.PacketLossPercentageUShort(this.PacketsSentSuccess, this.PacketsSent), 3);

        /// <summary>
        /// Null instead of a percentage when no packets were sent at all.
        /// </summary>
        public double? PacketLossPctNullable => this.PacketsSent > 0 ? this.PacketLossPct : (double?)null;

        /// <summary>
        /// Jitter is computed over the merged list in Index order, so failures stay in position as
        /// nulls.
        /// </summary>
        public double? Jitter => PingData.ComputeJitter(this.GetListRoundTripTimes());

        /// <summary>
        /// Rounds the double average with Math.Round's default, which rounds to even, so an average
        /// of 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        public int? RoundTripTimeMSecAvg {
            get {
                int? average = null;
                var avgDouble = RoundTripTimeMSecAvgDouble;
                if (avgDouble.HasValue) {
                    average = (int)Math.Round(RoundTripTimeMSecAvgDouble.Value);
                }
                return average;
            }
        }

        /// <summary>
        /// Averages only the non-null entries. For example, [10, null, 21] gives (10 + 21) / 2 =
        /// 15.5. The result is null when no entry has a value.
        /// </summary>
        public double? RoundTripTimeMSecAvgDouble {
            get {
                double? average = null;
                var total = GetListRoundTripTimes().Count;
                if (total > 0) {
                    int? currentValue;
                    var validEntries = 0;
                    for (var i = 0; i < total; i++) {
                        currentValue = _listRoundTripTimes[i];
                        if (currentValue.HasValue) {
                            if (validEntries++ > 0) {
                                average += currentValue.Value;
                            }
                            else {
                                average = currentValue.Value;
                            }
                        }
                    }
                    if (validEntries > 0) {
                        average /= validEntries;
                    }
                }
                return average;
            }
        }

        /// <summary>
        /// The first valid entry seeds max, which is why max.Value is only read once validEntries
        /// is already above zero. For example, [10, null, 21] gives 21, and all-null gives null.
        /// </summary>
        public int? RoundTripTimeMSecMax {
            get {
                int? max = null;
                var total = GetListRoundTripTimes().Count;
                if (total > 0) {
                    var validEntries = 0;
                    for (var i = 0; i < total; i++) {
                        var roundTripTime = _listRoundTripTimes[i];
                        if (roundTripTime.HasValue) {
                            if (validEntries++ == 0 || roundTripTime.Value > max.Value) {
                                max = roundTripTime.Value;
                            }
                        }
                    }
                }
                return max;
            }
        }

        /// <summary>
        /// Mirrors RoundTripTimeMSecMax; for example, [10, null, 21] gives 10.
        /// </summary>
        public int? RoundTripTimeMSecMin {
            get {
                int? min = null;
                var total = GetListRoundTripTimes().Count;
                if (total > 0) {
                    var validEntries = 0;
                    for (var i = 0; i < total; i++) {
                        var roundTripTime = _listRoundTripTimes[i];
                        if (roundTripTime.HasValue) {
                            if (validEntries++ == 0 || roundTripTime.Value < min.Value) {
                                min = roundTripTime.Value;
                            }
                        }
                    }
                }
                return min;
            }
        }

        /// <summary>
        /// Shows "*" when no packet succeeded and "&lt;1" when the rounded average is 0.
        /// </summary>
        public string RoundTripTimeMSecAvgInfo {
            get {
                var info = "*";
                if (this.PacketsSentSuccess > 0) {
                    var avg = RoundTripTimeMSecAvg;
                    if (avg.HasValue) {
                        info = avg.Value != 0 ? $"{avg.Value}" : "<1";
                    }
                }
                return info;
            }
        }

        /// <summary>
        /// Shows "*" without successes and "&lt;1" for a 0 ms maximum.
        /// </summary>
        public string RoundTripTimeMSecMaxInfo {
            get {
                var info = "*";
                if (this.PacketsSentSuccess > 0) {
                    var max = RoundTripTimeMSecMax;
                    if (max.HasValue) {
                        info = max.Value != 0 ? $"{max.Value}" : "<1";
                    }
                }
                return info;
            }
        }

        /// <summary>
        /// Shows "*" without successes and "&lt;1" for a 0 ms minimum.
        /// </summary>
        public string RoundTripTimeMSecMinInfo {
            get {
                var info = "*";
                if (this.PacketsSentSuccess > 0) {
                    var min = RoundTripTimeMSecMin;
                    if (min.HasValue) {
                        info = min.Value != 0 ? $"{min.Value}" : "<1";
                    }
                }
                return info;
            }
        }

        /// <summary>
        /// The short StateId is widened to int for NullIfZero and narrowed back, so 0 or no groups
        /// become null.
        /// </summary>
        public short? StateId => (short?)this.NullIfZero(CountProbeGroups <= 0 ? (short?)null : _listProbeGroups[0].StateId);

        #endregion Properties constants

        #region Properties not derived

        public override byte CurrentVersion => CurrentVersionValue;

        public bool HasError => this.CountProbeFailures > 0;

        /// <summary>
        /// The positional JSON array holds three items: the version, the groups and the failures.
        /// </summary>
        public int JsonSize => JsonSizeV1;

        #endregion Properties not derived

        #region Constructors

        public PingProbeContainer() { }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="copyFrom">Object to copy from</param>
        public PingProbeContainer(PingProbeContainer copyFrom) : base(copyFrom) {
            // The cached address is copied as well; the round-trip cache is not copied and is
            // rebuilt lazily on first use.
            _addressFirstNonPrivatePrioritized = copyFrom._addressFirstNonPrivatePrioritized;
            // Every failure and group is copied through its own copy constructor, so the clone
            // shares no list or element with the source; a null or empty source list leaves the
            // clone's list null.
            var copyFromCount = copyFrom._listProbeFailures?.Count ?? 0;
            if (copyFromCount > 0) {
                _listProbeFailures = new List<PingProbeFailureData>(copyFromCount);
                for (var i = 0; i < copyFromCount; i++) {
                    _listProbeFailures.Add(new PingProbeFailureData(copyFrom._listProbeFailures[i]));
                }
            }
            copyFromCount = copyFrom._listProbeGroups?.Count ?? 0;
            if (copyFromCount > 0) {
                _listProbeGroups = new List<PingProbeGroupData>(copyFromCount);
                for (var i = 0; i < copyFromCount; i++) {
                    _listProbeGroups.Add(new PingProbeGroupData(copyFrom._listProbeGroups[i]));
                }
            }
        }

        #endregion Constructors

        #region Initialize

        /// <summary>
        /// DataContract deserialization does not run constructors or field initializers, so the
        /// lock object would otherwise be null when GetListRoundTripTimes or ClearRoundTripTimes
        /// lock on it.
        /// </summary>
        [OnDeserializing]
        public void InitializeFromWCF(StreamingContext context) {
            if (_lockRoundTripTimes == null) {
                _lockRoundTripTimes = new object();
            }
        }

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion Initialize

        #region Object<->Object conversion methods

        /// <summary>
        /// Deep copy via the copy constructor.
        /// </summary>
        public object Clone() {
            return new PingProbeContainer(this);
        }

        #endregion Object<->Object conversion methods

        #region Binary serialization

        /// <summary>
        /// Groups are written before failures, followed by an end-of-record marker; Read must
        /// consume them in the same order and with the same Version-selected list format.
        /// </summary>
        public override void Write(BinaryWriter writer) {
            base.Write(writer);
            if (Version > 1) {
                writer.WriteList2(_listProbeGroups);
                writer.WriteList2(_listProbeFailures);
            }
            else {
                writer.WriteList1(_listProbeGroups);
                writer.WriteList1(_listProbeFailures);
            }
            writer.WriteEndOfRecord();
        }

        /// <summary>
        /// Marks the object as read from binary, which makes Equals also compare the base-class
        /// data.
        /// </summary>
        public override void Read(BinaryReader reader) {
            _isReadFromBinary = true;
            base.Read(reader);
            if (Version > 1) {
                reader.ReadList2(ref _listProbeGroups);
                reader.ReadList2(ref _listProbeFailures);
            }
            else {
                reader.ReadList1(ref _listProbeGroups);
                reader.ReadList1(ref _listProbeFailures);
            }
            reader.ReadEndOfRecord();
        }

        #endregion Binary serialization

        #region JSON serialization

        /// <summary>
        /// Builds a positional array [version, groups, failures]; Read relies on this exact order.
        /// </summary>
        public void Write(out JsonObject writer) {
            var objects = new List<JsonObject>(JsonSize) {
                                                             new JsonObject(Version),
                                                             (JsonObject.ConvertListToJsonObject(_listProbeGroups)),
                                                             (JsonObject.ConvertListToJsonObject(_listProbeFailures)),
                                                         };
            writer = new JsonObject(objects);
        }

        /// <summary>
        /// Validates the three-item layout, takes Version from item 0 and then reads groups and
        /// failures from items 1 and 2.
        /// </summary>
        public void Read(JsonObject reader) {
            _isReadFromBinary = false;
            reader.ValidateArray(JsonSizeV1);
            var objects = reader.ArrayObject;
            var ixObject = 0;
            Version = (byte)(objects[ixObject++].IntegerObject);
            reader.ValidateArray(JsonSize);
            objects[ixObject++].ConvertJsonObjectToList(ref _listProbeGroups);
            objects[ixObject++].ConvertJsonObjectToList(ref _listProbeFailures);
        }

        /// <summary>
        /// Writes base fields with uppercase keys and the lists under their full names. Groups are
        /// written only when CountProbeSuccesses is above zero, so groups that hold no probes are
        /// dropped here, unlike in WriteWithKeyCasing.
        /// </summary>
        public void WriteDictionary(IDictionary<string, JsonObject> writer) {
            base.WriteWithKeyCasing(writer, true);
            var builder = new JsonSerializationBuilder(writer);
            if (this.CountProbeSuccesses > 0) {
                builder.AddEntry(JsonKeyProbeGroups, JsonObject.ConvertListToJsonObject(_listProbeGroups));
            }
            if (this.CountProbeFailures > 0) {
                builder.AddEntry(JsonKeyProbeFailures, JsonObject.ConvertListToJsonObject(_listProbeFailures));
            }
        }

        /// <summary>
        /// Clears first, so a null reader leaves an empty container; each list is read only when
        /// its value is a dictionary.
        /// </summary>
        public void ReadDictionary(IDictionary<string, JsonObject> reader) {
            Clear();
            _isReadFromBinary = false;
            if (reader == null) {
                return;
            }
            base.ReadWithKeyCasing(reader, true);

            if (reader.TryGetValue(JsonKeyProbeGroups, out var value) && value.IsDictionary) {
                value.ConvertJsonObjectToList(ref _listProbeGroups);
            }

            if (reader.TryGetValue(JsonKeyProbeFailures, out value) && value.IsDictionary) {
                value.ConvertJsonObjectToList(ref _listProbeFailures);
            }
        }

        /// <summary>
        /// Uses the abbreviated keys cased by GetJsonKey and omits empty lists, so
        /// ReadWithKeyCasing must treat a missing key as an empty list.
        /// </summary>
        public override void WriteWithKeyCasing(IDictionary<string, JsonObject> writer, bool upperCase) {
            base.WriteWithKeyCasing(writer, upperCase);
            var builder = new JsonSerializationBuilder(writer);
            if (this.CountProbeGroups > 0) {
                builder.AddEntry(GetJsonKey(JsonKeyProbeGroupsAbbr, upperCase), JsonObject.ConvertListToJsonObject(_listProbeGroups, upperCase));
            }
            if (this.CountProbeFailures > 0) {
                builder.AddEntry(GetJsonKey(JsonKeyProbeFailuresAbbr, upperCase), JsonObject.ConvertListToJsonObject(_listProbeFailures, upperCase));
            }
        }

        /// <summary>
        /// A null reader clears the container. Otherwise the lists are not cleared first, so a list
        /// whose key is absent keeps its previous contents.
        /// </summary>
        public override void ReadWithKeyCasing(IDictionary<string, JsonObject> reader, bool upperCase) {
            _isReadFromBinary = false;
            if (reader == null) {
                Clear();
                return;
            }
            base.ReadWithKeyCasing(reader, upperCase, CurrentVersionValue);

            var deserializer = new JsonDeserializer(reader);

            if (reader.TryGetValue(GetJsonKey(JsonKeyProbeGroupsAbbr, upperCase), out var value)) {
                value.ConvertJsonObjectToList(ref _listProbeGroups, upperCase);
            }

            if (reader.TryGetValue(GetJsonKey(JsonKeyProbeFailuresAbbr, upperCase), out value)) {
                value.ConvertJsonObjectToList(ref _listProbeFailures, upperCase);
            }
        }

        #endregion JSON serialization

        #region XML serialization

        /// <summary>
        /// Each non-empty list is written as a ProbeGroups or ProbeFailures element with one
        /// ProbeGroup or ProbeFailure child per entry; empty lists produce no element.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document) {
            base.Write(parent, document);
            var count = this.CountProbeGroups;
            if (count > 0) {
                var listNode = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyProbeGroups);
                for (var i = 0; i < count; i++) {
                    var entryNode = XmlUtility.GetXmlNodeForWriting(listNode, document, JsonSubKeyProbeGroup, false);
                    _listProbeGroups[i].Write(entryNode, document);
                }
            }

            count = this.CountProbeFailures;
            if (count > 0) {
                var listNode = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyProbeFailures);
                for (var i = 0; i < count; i++) {
                    var entryNode = XmlUtility.GetXmlNodeForWriting(listNode, document, JsonSubKeyProbeFailure, false);
                    _listProbeFailures[i].Write(entryNode, document);
                }
            }
        }

        /// <summary>
        /// Clears first, then rebuilds both lists from the child elements that Write produced.
        /// </summary>
        public override void Read(XmlNode parent) {
            Clear();
            _isReadFromBinary = false;
            base.Read(parent);

            var listProbeGroupNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyProbeGroups);
            if (listProbeGroupNode is not null) {
                PingProbeGroupData probeGroup;
                var probeGroupNodeList = listProbeGroupNode.SelectNodes(JsonSubKeyProbeGroup);
                // The group count is capped at 255 by the byte loop, so for example 300 ProbeGroup
                // nodes yield 255 groups and the rest are ignored.
                var countProbeGroups = (byte)Math.Min(255, probeGroupNodeList.Count);
                if (countProbeGroups > 0) {
                    _listProbeGroups = new List<PingProbeGroupData>(countProbeGroups);
                    for (byte i = 0; i < countProbeGroups; i++) {
                        probeGroup = new PingProbeGroupData();
                        probeGroup.Read(probeGroupNodeList[i]);
                        _listProbeGroups.Add(probeGroup);
                    }
                }
            }

            var listProbeFailureNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyProbeFailures);
            if (listProbeFailureNode is not null) {
                PingProbeFailureData probeFailure;
                var probeFailureNodeList = listProbeFailureNode.SelectNodes(JsonSubKeyProbeFailure);
                // Failures are capped at short.MaxValue entries, the same limit AddProbeFailure
                // enforces.
                var countProbeFailures = (short)Math.Min(short.MaxValue, probeFailureNodeList.Count);
                if (countProbeFailures > 0) {
                    _listProbeFailures = new List<PingProbeFailureData>(countProbeFailures);
                    for (short i = 0; i < countProbeFailures; i++) {
                        probeFailure = new PingProbeFailureData();
                        probeFailure.Read(probeFailureNodeList[i]);
                        _listProbeFailures.Add(probeFailure);
                    }
                }
            }
        }

        #endregion XML serialization

        #region Monitor

        /// <summary>
        /// The header opens a table with one column for the groups and one for the failures;
        /// GetMonitorContent supplies the matching row.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format) {
            var sb = new HtmlWriter();
            sb.Table().Tr().Th("Probe-Groups").Th("Probe-Failures").TrEnd();
            return sb.ToString();
        }

        /// <summary>
        /// Each cell holds a nested pivoted table of the list's entries, or a non-breaking space
        /// when the list is empty.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format) {
            var sb = new HtmlWriter();
            sb.Tr();
            sb.Td((this.CountProbeGroups > 0) ? MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listProbeGroups) : "&nbsp;");
            sb.Td((this.CountProbeFailures > 0) ? MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listProbeFailures) : "&nbsp;");
            sb.TrEnd();
            return sb.ToString();
        }

        #endregion Monitor

        #region Comparison

        public bool Equals(PingProbeContainer other) {
            return this.Equals(other, false);
        }

        /// <summary>
        /// The base data is compared only when either side was read from binary. The lists are
        /// compared by count and then element by element with SequenceEqual, so a null list and an
        /// empty list are equal, and element order matters.
        /// </summary>
        public bool Equals(PingProbeContainer other, bool ignoreHashableData) {
            var compareVersion = Version;
            var compareBinary = _isReadFromBinary || other._isReadFromBinary;
            return (!compareBinary
                    || base.Equals(other))
                   && CountProbeFailures.Equals(other.CountProbeFailures)
                   && (CountProbeFailures == 0
                       || _listProbeFailures.SequenceEqual(other._listProbeFailures))
                   && CountProbeGroups.Equals(other.CountProbeGroups)
                   && (CountProbeGroups == 0
                       || _listProbeGroups.SequenceEqual(other._listProbeGroups));
        }

        #endregion Comparison

        #region Randomize

        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            this.Randomize(parameters, null, null);
        }

        /// <summary>
        /// Example: packetsSent 5 and packetsSentSuccess 3 create 2 random failures and one random
        /// group holding 3 random probes. With no successes no group is created, and when successes
        /// exceed sent packets no failures are created.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters, short? packetsSent, short? packetsSentSuccess) {
            Clear();
            Version = parameters.RandomByte(RandomizeVersion);
            // Explicit arguments win, so tests can fix the packet counts while the other values
            // stay random.
            packetsSent = packetsSent ?? parameters.RandomShort(RandomizePacketsSent);
            packetsSentSuccess = packetsSentSuccess ?? parameters.RandomShort(RandomizePacketsSentSuccess);
            var createSuccesses = 0 < packetsSentSuccess;
            var packetsSentFailures = packetsSent.Value - packetsSentSuccess.Value;
            if (packetsSentFailures > 0) {
                // Bounded by short.MaxValue, the same ceiling AddProbeFailure enforces.
                RandomizeUtility.RandomizeList(ref _listProbeFailures, parameters, Math.Min(short.MaxValue, packetsSentFailures), true);
            }
            if (createSuccesses) {
                var probeGroup = parameters.RandomizeObject<PingProbeGroupData>();
                _listProbeGroups = new List<PingProbeGroupData> {
                                                                    probeGroup,
                                                                };
                List<PingProbeData> listProbeData = null;
                RandomizeUtility.RandomizeList(ref listProbeData, parameters, packetsSentSuccess.Value, true);
                probeGroup.ListProbeData = listProbeData;
            }
        }

        #endregion Randomize

        #region Private

        #region Methods

        /// <summary>
        /// Lists are emptied in place rather than replaced, so any other holder of the same list
        /// instances sees them emptied too; both caches are reset so derived values are recomputed.
        /// </summary>
        public void Clear() {
            ClearRoundTripTimes();
            _addressFirstNonPrivatePrioritized = null;
            _listProbeGroups?.Clear();
            _listProbeFailures?.Clear();
        }

        /// <summary>
        /// Takes the same lock as GetListRoundTripTimes, so a rebuild in progress finishes before
        /// the cache is dropped.
        /// </summary>
        public void ClearRoundTripTimes() {
            lock (_lockRoundTripTimes) {
                _listRoundTripTimes = null;
            }
        }

        /// <summary>
        /// Splits the first group's joined ASN text on '|' and records each positive number as a
        /// key set to true. Unparsable or non-positive pieces are skipped, and repeated ASNs simply
        /// overwrite the same key.
        /// </summary>
        public void GetAsnValues(IDictionary<int, bool> dictionaryAsnValues) {
            var asnValuesGroupFirst = this.AsnValuesFirstGroup;
            if (string.IsNullOrEmpty(asnValuesGroupFirst)) {
                return;
            }
            var collection = asnValuesGroupFirst.Split('|');
            var max = collection.Length;
            int value;
            for (var i = 0; i < max; i++) {
                if (int.TryParse(collection[i], out value) && 0 < value) {
                    dictionaryAsnValues[value] = true;
                }
            }
        }

        /// <summary>
        /// Under the lock, it builds a list of (Index, time) pairs with null times for failures and
        /// each probe's RoundTripTimeMSec for successes, sorts the pairs by Index and keeps only
        /// the times. For example, a failure at Index 1 and probes at Index 0 (12 ms) and 2 (15 ms)
        /// give [12, null, 15]. List.Sort is not stable, so entries sharing an Index have no
        /// guaranteed order.
        /// </summary>
        private List<int?> GetListRoundTripTimes() {
            lock (_lockRoundTripTimes) {
                if (_listRoundTripTimes is null) {
                    var totalFailures = this.CountProbeFailures;
                    var totalGroups = this.CountProbeGroups;
                    if (totalFailures > 0 || totalGroups > 0) {
                        var unsortedList = new List<(short, int?)>(totalFailures + this.CountProbeSuccesses);
                        for (var i = 0; i < totalFailures; i++) {
                            var probeFailure = _listProbeFailures[i];
                            unsortedList.Add((probeFailure.Index, null));
                        }
                        for (var i = 0; i < totalGroups; i++) {
                            var probeGroup = _listProbeGroups[i];
                            var listProbes = probeGroup.ListProbeData;
                            // A group with a null probe list contributes nothing instead of
                            // failing.
                            var countProbes = listProbes?.Count ?? 0;
                            for (var j = 0; j < countProbes; j++) {
                                var probeData = listProbes[j];
                                unsortedList.Add((probeData.Index, probeData.RoundTripTimeMSec));
                            }
                        }
                        unsortedList.Sort((a, b) => a.Item1.CompareTo(b.Item1));

                        var totalCombined = unsortedList.Count;
                        _listRoundTripTimes = new List<int?>(totalCombined);
                        for (var i = 0; i < totalCombined; i++) {
                            _listRoundTripTimes.Add(unsortedList[i].Item2);
                        }
                    }
                    else {
                        // An empty list is cached too, so later reads do not retry the build while
                        // the container stays empty.
                        _listRoundTripTimes = new List<int?>();
                    }
                }
                return _listRoundTripTimes;
            }
        }

        #endregion Methods

        #region List processing

        /// <summary>
        /// Returns false for null data or once short.MaxValue failures are stored; "maxed" is true
        /// while there is still room, and true means the entry was added.
        /// </summary>
        public bool AddProbeFailure(PingProbeFailureData data) {
            if (data is null) {
                return false;
            }
            if (_listProbeFailures is null) {
                _listProbeFailures = new List<PingProbeFailureData>();
            }
            var maxed = this.CountProbeFailures < short.MaxValue;
            if (maxed) {
                _listProbeFailures.Add(data);
            }
            return maxed;
        }

        /// <summary>
        /// Same null rule and short.MaxValue ceiling as AddProbeFailure; the address cache is reset
        /// because a new group may supply a better non-private address.
        /// </summary>
        public bool AddProbeGroupSuccess(PingProbeGroupData data) {
            if (data is null) {
                return false;
            }
            if (_listProbeGroups is null) {
                _listProbeGroups = new List<PingProbeGroupData>();
            }
            var maxed = this.CountProbeGroups < short.MaxValue;
            if (maxed) {
                _addressFirstNonPrivatePrioritized = null;
                _listProbeGroups.Add(data);
            }
            return maxed;
        }

        /// <summary>
        /// Applies every geo-IP lookup option to each group, passing true as the last argument,
        /// whereas AssignGeoIpValues passes false.
        /// </summary>
        public void AssignAsnAndGeoValues(int? clientId, int? divisionId) {
            var totalGroups = this.CountProbeGroups;
            if (totalGroups > 0) {
                for (var i = (ushort)0; i < totalGroups; i++) {
                    _listProbeGroups[i].AssignGeoIpValues(AvailableGeoIpLookupOptions.All, clientId, divisionId, true);
                }
            }
        }

        /// <summary>
        /// Looks up the address only for groups whose PrepareAsnForAssignment returns true; a
        /// missing range or an ASN of 0 adds nothing.
        /// </summary>
        internal void AssignAsnValues(FeederGeographyIpRangeJob geoIpRangeJob, DateTime utcNow) {
            var totalGroups = this.CountProbeGroups;
            if (totalGroups > 0) {
                foreach (var group in _listProbeGroups) {
                    if (group.PrepareAsnForAssignment()) {
                        var geographyData = geoIpRangeJob.Find(group.Address, utcNow, true);
                        var asn = geographyData?.Asn ?? 0;
                        if (asn != 0) {
                            group.AddAsn((uint)asn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same walk as AssignAsnAndGeoValues, but with the caller's lookup option and false as the
        /// last argument.
        /// </summary>
        internal void AssignGeoIpValues(AvailableGeoIpLookupOptions geoIpLookupOption, int? clientId, int? divisionId) {
            var totalGroups = this.CountProbeGroups;
            if (totalGroups > 0) {
                for (var i = (ushort)0; i < totalGroups; i++) {
                    _listProbeGroups[i].AssignGeoIpValues(geoIpLookupOption, clientId, divisionId, false);
                }
            }
        }

        /// <summary>
        /// Only the first group receives the router host's location; missing state or city ids are
        /// stored as 0, which StateId and CityId then report as null.
        /// </summary>
        internal void AssignRouterHostData(FeederRouterHost routerHost) {
            if (routerHost is null) {
                return;
            }
            if (this.CountProbeGroups > 0) {
                var probeGroup = _listProbeGroups[0];
                probeGroup.CountryId = routerHost.CountryId;
                probeGroup.StateId = routerHost.StateId ?? 0;
                probeGroup.CityId = routerHost.CityId ?? 0;
            }
        }

        /// <summary>
        /// Forwards the request to every group.
        /// </summary>
        public void ForceBgpPrefixSerialization() {
            if (this.CountProbeGroups > 0) {
                foreach (var group in _listProbeGroups) {
                    group.ForceBgpPrefixSerialization();
                }
            }
        }

        /// <summary>
        /// Forwards the request to every group.
        /// </summary>
        internal void ForceHostNameSerialization() {
            if (this.CountProbeGroups > 0) {
                foreach (var group in _listProbeGroups) {
                    group.ForceHostNameSerialization();
                }
            }
        }
        /// <summary>
        /// Both null and 0 map to null; every other value passes through unchanged.
        /// </summary>
        internal int? NullIfZero(int? value) => value.GetValueOrDefault() == 0 ? (int?)null : value;

        /// <summary>
        /// Forwards the request to every group; failures are not touched.
        /// </summary>
        public void PrepareForCache() {
            if (this.CountProbeGroups > 0) {
                foreach (var group in _listProbeGroups) {
                    group.PrepareForCache();
                }
            }
        }

        #endregion List processing

        #region Fields

        /// <summary>
        /// Guards _listRoundTripTimes; it is not readonly because InitializeFromWCF has to recreate
        /// it after DataContract deserialization.
        /// </summary>
        private Object _lockRoundTripTimes = new Object();
        /// <summary>
        /// Set by binary Read and cleared by the JSON and XML readers; Equals uses it to decide
        /// whether base data takes part in the comparison.
        /// </summary>
        private bool _isReadFromBinary;

        /// <summary>
        /// Cached result of AddressFirstNonPrivateNetworkPrioritzed; null means not yet computed,
        /// or that no group had an address.
        /// </summary>
        private IPAddressStruct? _addressFirstNonPrivatePrioritized;

        private List<PingProbeGroupData> _listProbeGroups;
        private List<PingProbeFailureData> _listProbeFailures;

        /// <summary>
        /// Merged round-trip times in Index order; null means the list must be rebuilt by
        /// GetListRoundTripTimes.
        /// </summary>
        private List<int?> _listRoundTripTimes;

        #endregion Fields

        #endregion Private
    }
}
