using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Net.HostTracking;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Restricted;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.Exceptions;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Represents trace route hop data captured by a synthetic monitoring node.
    /// This class extends <see cref="BaseSyntheticNodeRawData"/> and provides storage and operations
    /// for a single hop in a trace route, including JSON, binary, and XML serialization,
    /// dimension and metric extraction for partition jobs, randomization for testing,
    /// and macro handling for alert processing.
    /// </summary>
    public class SyntheticNodeTraceRouteRawHopReportData : BaseSyntheticNodeRawData, IEquatable<SyntheticNodeTraceRouteRawHopReportData>, IRandomize
    {
        /// <summary>
        /// The file format version for the strongly-versioned binary data written for this class at this time.
        /// </summary>
        public const byte CurrentVersionValueTraceRoute = 1;

        /// <summary>
        /// The class name that will be written to the binary file.
        /// </summary>
        public const string ClassName = nameof(SyntheticNodeTraceRouteRawHopReportData);

        /// <summary>
        /// Randomization parameter key for <see cref="VersionTraceRoute"/>.
        /// </summary>
        public const string RandomizeVersionTraceRouteKey = ClassName + ".VersionTraceRoute";

        /// <summary>
        /// <see cref="RandomizeVersionTraceRouteKey"/>
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionTraceRoute = new RandomizeParameter(RandomizeVersionTraceRouteKey, CurrentVersionValueTraceRoute);

        /// <summary>
        /// Private network address ranges in CIDR notation.
        /// </summary>
        private static readonly string[] PrivateNetworkAddressStrings = new string[]
        {
            "10.0.0.0/8", // Private network
            "100.64.0.0/10", // Shared Address Space for Carrier-Grade NATs (CGN)
            "172.16.0.0/12", // Private network
            "192.0.0.0/24", // IETF protocol assignments
            "192.168.0.0/16", // Private network
            "198.18.0.0/15", // Benchmark Testing
        };

        /// <summary>
        /// Converted from <see cref="PrivateNetworkAddressStrings"/>
        /// </summary>
        private static readonly (byte[], byte)[] PrivateNetworkAddresses;

        /// <summary>
        /// <see cref="RawData"/>
        /// </summary>
        private SyntheticNodeTraceRouteRawData _rawData;

        /// <summary>
        /// <see cref="HopData"/>
        /// </summary>
        private SyntheticNodeTraceRouteRawHopData _hopData;

        /// <summary>
        /// <see cref="VersionTraceRoute"/>
        /// </summary>
        private byte _versionTraceRoute = CurrentVersionValueTraceRoute;

        /// <summary>
        /// Gets or sets the version of the trace route data, used to extend or cull fields from the binary format.
        /// </summary>
        /// <remarks>
        /// Version 1 is the original schema. Verifies and applies older versions for compatibility with saved files.
        /// </remarks>
        public byte VersionTraceRoute
        {
            get => _versionTraceRoute;
            private set => _versionTraceRoute = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueTraceRoute);
        }

        /// <summary>
        /// When true, forces the last hop in the trace route to use the hop's reported metrics instead of the event destination metrics.
        /// </summary>
        public bool ForceLastHopMetrics { get; set; } = false;

        /// <summary>
        /// Hop data for the current record. This can be null for the last hop if it was unreachable.
        /// </summary>
        public SyntheticNodeTraceRouteRawHopData HopData
        {
            get => _hopData;
            set => _hopData = value;
        }

        /// <summary>
        /// The parent trace route data containing the overall trace route measurements and metadata.
        /// </summary>
        public SyntheticNodeTraceRouteRawData RawData
        {
            get => _rawData;
            set => _rawData = value;
        }

        /// <summary>
        /// The IP address for the current hop, or the event destination address for the last hop if there is no valid hop data.
        /// <para>
        /// Returns the destination ping's IP address when <see cref="UseDestinationPing(ReportAggregationHelperData)"/> evaluates to true with null parameters (indicating no helperData was provided,
        /// so PreferLastHop is not considered). Otherwise returns the hop's IP address.
        /// </para>
        /// </summary>
        public override IPAddressStruct? AddressStruct => UseDestinationPing(null) ? _rawData?.DestinationPing?.Ping?.AddressStruct : _hopData?.AddressStruct;

        /// <summary>
        /// The IP address for the current hop that is not from a private network, or the event destination address if all hops are private or not available.
        /// <para>
        /// Returns the destination ping's non-private IP when <see cref="UseDestinationPing(ReportAggregationHelperData)"/> evaluates to true with null parameters. Otherwise returns the hop's non-private IP.
        /// </para>
        /// </summary>
        public override IPAddressStruct? AddressStructFirstNonPrivateNetworkPrioritized => UseDestinationPing(null) ? _rawData.DestinationPing?.Ping?.AddressStructFirstNonPrivateNetworkPrioritized : _hopData?.AddressStructFirstNonPrivateNetworkPrioritized;

        /// <summary>
        /// The destination address of the parent trace route.
        /// </summary>
        public IPAddressStruct? FinalAddress { get; private set; }

        /// <summary>
        /// Determines whether this hop is the last hop in the trace route.
        /// </summary>
        public bool IsLastHop { get; private set; }

        /// <summary>
        /// Determines whether this is the last hop and the parent trace route has destination ping data.
        /// </summary>
        public bool IsLastHopWithRawDestinationPing => IsLastHop && (_rawData?.DestinationPing != null);

        /// <summary>
        /// Gets a value indicating whether this hop is the last record in the trace route.
        /// </summary>
        public override bool IsLastRecord => IsLastHop;

        /// <summary>
        /// Determines whether the last hop is reachable by the event destination.
        /// </summary>
        public bool IsDestinationHopReachable { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the last record is reachable, used by filtering and aggregation layers.
        /// </summary>
        public override bool IsLastRecordReachable => IsDestinationHopReachable;

        /// <summary>
        /// The current JSON version. This is independent of binary file format versioning because
        /// JSON objects are simpler to parse when unordered key value pairs are used.
        /// </summary>
        public override byte JsonVersion => CurrentVersionValueTraceRoute;

        /// <summary>
        /// Helps indicate the data quality by whether the data is from the current hop or is just the parent (trace route global details).
        /// This returns true if previously flagged as such from <see cref="Update(SyntheticNodeTraceRouteRawData, SyntheticNodeTraceRouteRawHopData, ushort, bool, bool, bool, bool)"/>.
        /// </summary>
        public bool PrioritizeDimensionsFromHopData { get; set; }

        /// <summary>
        /// The network type of this hop's address.
        /// </summary>
        public AvailableTraceRouteHopNetworkType HopNetworkType { get; private set; }

        /// <summary>
        /// Step index for transactional datasets.
        /// </summary>
        public ushort TransactionStepIndex { get; set; }

        /// <summary>
        /// Transport layer ECN value taken from the parent trace route.
        /// </summary>
        public byte? TransportLayerEcn { get; private set; }

        /// <summary>
        /// Available options however do not necessarily exist in this record.
        /// </summary>
        public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                List<AvailableLightCustomReportNonDateKey> rv = new List<AvailableLightCustomReportNonDateKey>();
                if (_hopData != null)
                {
                    rv.Add(AvailableLightCustomReportNonDateKey.IPAddress);
                    rv.Add(AvailableLightCustomReportNonDateKey.IPAddressFirstNonPrivateNetworkPrioritized);
                    rv.Add(AvailableLightCustomReportNonDateKey.Asn);
                    rv.Add(AvailableLightCustomReportNonDateKey.Bgp);
                    rv.Add(AvailableLightCustomReportNonDateKey.City);
                    rv.Add(AvailableLightCustomReportNonDateKey.ErrorCode);
                    rv.Add(AvailableLightCustomReportNonDateKey.FinalAddress);
                    rv.Add(AvailableLightCustomReportNonDateKey.Hostname);
                    rv.Add(AvailableLightCustomReportNonDateKey.LastRecord);
                    rv.Add(AvailableLightCustomReportNonDateKey.IPv6FlowLabel);
                    rv.Add(AvailableLightCustomReportNonDateKey.MplsLabels);
                    rv.Add(AvailableLightCustomReportNonDateKey.BottleneckMtu);
                    rv.Add(AvailableLightCustomReportNonDateKey.Url2);
                    rv.Add(AvailableLightCustomReportNonDateKey.TraceRouteHopNetworkType);
                    rv.Add(AvailableLightCustomReportNonDateKey.TransactionStepIndex);
                    rv.Add(AvailableLightCustomReportNonDateKey.TransportLayerEcn);

                    rv.AddRange(base.RegisteredDimensions);

                    // Here ii caches the count and shrinks on each removal, and jj steps back so
                    // the element moved into the removed slot is checked too. Source address
                    // dimensions from the base are dropped, because a hop record reports the hop
                    // address instead.
                    for (int ii = rv.Count, jj = 0; jj < ii; jj++)
                    {
                        AvailableLightCustomReportNonDateKey dimension = rv[jj];
                        if (dimension == AvailableLightCustomReportNonDateKey.SourceIPAddress ||
                            dimension == AvailableLightCustomReportNonDateKey.SourceIPAddressFirstNonPrivateNetworkPrioritized)
                        {
                            rv.RemoveAt(jj);
                            jj--;
                            ii--;
                        }
                    }
                }
                else rv.AddRange((_rawData ?? new SyntheticNodeTraceRouteRawData()).RegisteredDimensions);

                return rv;
            }
        }

        /// <summary>
        /// Available options however do not necessarily exist in this record.
        /// </summary>
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                List<AvailablePartitionTestReportMetricType> rv = new List<AvailablePartitionTestReportMetricType>();
                rv.Add(AvailablePartitionTestReportMetricType.ForCustomReportCountAddressesFromProbes);
                rv.Add(AvailablePartitionTestReportMetricType.ForCustomReportCountProbesReported);
                rv.Add(AvailablePartitionTestReportMetricType.ForCustomReportKeyErrorCode);
                rv.Add(AvailablePartitionTestReportMetricType.ForCustomReportPacketLossPctFromProbes);
                rv.Add(AvailablePartitionTestReportMetricType.ForCustomReportKeyBestPerformingTransportLayerMTU);
                rv.Add(AvailablePartitionTestReportMetricType.ForCustomReportHopPacketLossPctFromProbes);
#pragma warning disable CS0618
                rv.Add(AvailablePartitionTestReportMetricType.ForCustomReportHopPacketLossPctFromProbesCoarsePre20221221);
#pragma warning restore CS0618
                rv.Add(AvailablePartitionTestReportMetricType.ForCustomReportRoundTripTimeFromProbes);
                rv.Add(AvailablePartitionTestReportMetricType.ForCustomReportCountASNsFromProbes);
                rv.Add(AvailablePartitionTestReportMetricType.ForCustomReportCountCitiesFromProbes);
                rv.Add(AvailablePartitionTestReportMetricType.ForCustomReportCountCountriesFromProbes);
                rv.Add(AvailablePartitionTestReportMetricType.ForCustomReportCountHopAddressesFromProbes);
                rv.AddRange(base.RegisteredMetrics);
                return rv;
            }
        }

        /// <summary>
        /// Static initializer to normalize network address strings into raw byte network addresses.
        /// </summary>
        static SyntheticNodeTraceRouteRawHopReportData()
        {
            int count = PrivateNetworkAddressStrings.Length;
            List<(byte[] address, byte cidrBits)> addresses = new List<(byte[] address, byte cidrBits)>(count);
            RestrictedIPData ipData;
            for (int ii = 0; ii < count; ii++)
            {
                ipData = new RestrictedIPData();
                // Entries that fail to parse are skipped without error, so the private range table
                // may hold fewer ranges than the string list.
                if (ipData.Parse(PrivateNetworkAddressStrings[ii], true) &&
                    ipData.Address != null)
                    addresses.Add(new(ipData.Address.GetAddressBytes(), ipData.CidrBits));
            }
            PrivateNetworkAddresses = addresses.ToArray();
        }

        /// <summary>
        /// Initializes a new empty instance of the <see cref="SyntheticNodeTraceRouteRawHopReportData"/> class.
        /// </summary>
        public SyntheticNodeTraceRouteRawHopReportData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntheticNodeTraceRouteRawHopReportData"/> class with all core references.
        /// </summary>
        /// <param name="rawData">Parent trace route data.</param>
        /// <param name="hopData">Hop data for this record.</param>
        /// <param name="transactionStepIndex">Step index for transactional datasets.</param>
        /// <param name="prioritizeDimensionsFromHopData">Indicates whether to prefer hop-level metrics over parent data.</param>
        /// <param name="isTransactionalQuery">Indicates whether the trace route is aggregated in a transactional context.</param>
        /// <param name="isLastHop">True if this hop is the final hop.</param>
        /// <param name="isDestinationHopReachable">True if the final hop is reachable from the destination.</param>
        public SyntheticNodeTraceRouteRawHopReportData(SyntheticNodeTraceRouteRawData rawData, SyntheticNodeTraceRouteRawHopData hopData, ushort transactionStepIndex, bool prioritizeDimensionsFromHopData = false, bool isTransactionalQuery = true, bool isLastHop = false, bool isDestinationHopReachable = false)
        {
            Update(rawData, hopData, transactionStepIndex, prioritizeDimensionsFromHopData, isTransactionalQuery, isLastHop, isDestinationHopReachable);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntheticNodeTraceRouteRawHopReportData"/> class as a copy of another instance.
        /// </summary>
        /// <param name="copyFrom">The source instance to copy from.</param>
        public SyntheticNodeTraceRouteRawHopReportData(SyntheticNodeTraceRouteRawHopReportData copyFrom) : base(copyFrom)
        {
            // This is a shallow copy: the hop data and parent trace route are shared references,
            // not duplicated.
            _versionTraceRoute = copyFrom._versionTraceRoute;
            _hopData = copyFrom._hopData;
            HopNetworkType = copyFrom.HopNetworkType;
            _rawData = copyFrom._rawData;
            TransportLayerEcn = copyFrom.TransportLayerEcn;
            FinalAddress = copyFrom.FinalAddress;
            IsLastHop = copyFrom.IsLastHop;
            IsDestinationHopReachable = copyFrom.IsDestinationHopReachable;
            PrioritizeDimensionsFromHopData = copyFrom.PrioritizeDimensionsFromHopData;
            TransactionStepIndex = copyFrom.TransactionStepIndex;
        }

        /// <summary>
        /// Builds a dictionary of <see cref="RandomizeParameter"/> objects that control how the trace route hop
        /// data is randomized at the hop-specific version level, on top of the base synthetic node data version.
        /// </summary>
        /// <param name="version">Trace route hop version requested for randomization.</param>
        /// <param name="parameters">Existing randomization parameters to associate with the trace route hop.</param>
        /// <returns>A dictionary of configured randomization parameters for the trace route hop version.</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Base randomization parameters are always built for base version 0x10, and only the
            // trace route version follows the requested version.
            IDictionary<string, RandomizeParameter> rv = BaseSyntheticNodeRawData.GetVersionParameters(0x10, parameters);
            return RandomizeUtility.GetVersionParameters(version, rv, CurrentVersionValueTraceRoute, RandomizeVersionTraceRouteKey);
        }

        /// <summary>
        /// Returns the hop network type by whether this IP is the event destination, a private network address, or an external address.
        /// </summary>
        /// <param name="address">IP address of hop.</param>
        /// <param name="addressDestination">IP address of destination.</param>
        /// <returns>A network type.</returns>
        public static AvailableTraceRouteHopNetworkType GetHopNetworkType(IPAddressStruct? address, IPAddressStruct? addressDestination)
        {
            AvailableTraceRouteHopNetworkType rv = AvailableTraceRouteHopNetworkType.Unknown;
            if (address != null)
            {
                // An address equal to the destination is classified as EventDestination before any
                // private range check, even when the destination itself is private.
                if (addressDestination != null && address.Value.Equals(addressDestination.Value))
                    rv = AvailableTraceRouteHopNetworkType.EventDestination;
                else if (IsAddressPrivate(address.Value))
                    rv = AvailableTraceRouteHopNetworkType.PrivateNetwork;
                else rv = AvailableTraceRouteHopNetworkType.External;
            }
            return rv;
        }

        /// <summary>
        /// Returns whether this IP address is within a private network range.
        /// </summary>
        /// <param name="address">IP address of hop.</param>
        /// <returns>Whether this IP address is a private network or not.</returns>
        public static bool IsAddressPrivate(IPAddressStruct address)
        {
            byte[] addressBytes = address.GetAddressBytes(null);
            foreach ((byte[] subnet, byte cidrLength) in PrivateNetworkAddresses)
            {
                if (IPAddressUtility.IsMatch(subnet, cidrLength, addressBytes))
                    return true;
            }
            return false;
        }

        /// <inheritdoc />
        public override object Clone()
        {
            return new SyntheticNodeTraceRouteRawHopReportData(this);
        }

        /// <inheritdoc />
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // The base record is written first, then the trace route version byte, then the hop
            // data. ReadNoEndOfRecord must read them in exactly this order.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionTraceRoute, CurrentVersionValueTraceRoute));
            BinaryFileUtility.WriteObject(writer, _hopData);
        }

        /// <inheritdoc />
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // The version is assigned directly, without the property's validation, so any stored
            // byte is accepted as it is.
            _versionTraceRoute = reader.ReadByte();
            BinaryFileUtility.ReadObject(reader, ref _hopData);
        }

        /// <inheritdoc />
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            base.Write(dictionary);
        }

        /// <inheritdoc />
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            base.Read(dictionary);
        }

        /// <inheritdoc />
        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);
        }

        /// <inheritdoc />
        public override void Read(XmlNode parent)
        {
            base.Read(parent);
        }

        /// <inheritdoc />
        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            return other is SyntheticNodeTraceRouteRawHopReportData syntheticNodeDnsRawData && Equals(syntheticNodeDnsRawData);
        }

        /// <summary>
        /// Determines whether the specified <see cref="SyntheticNodeTraceRouteRawHopReportData"/> is equal to this instance.
        /// <para>
        /// Compares the base synthetic data, and when both were read from binary also <see cref="VersionTraceRoute"/> and <see cref="HopData"/>.
        /// </para>
        /// </summary>
        /// <param name="other">The other instance to compare.</param>
        /// <returns><c>true</c> when both objects are equal; otherwise, <c>false</c>.</returns>
        public bool Equals(SyntheticNodeTraceRouteRawHopReportData other)
        {
            // Version and hop data are compared only when both sides came from binary. Otherwise
            // only the base fields decide equality.
            bool isReadFromBinary = IsReadFromBinary && other.IsReadFromBinary;
            bool rv = base.Equals(other);
            if (rv && isReadFromBinary)
            {
                rv = _versionTraceRoute.Equals(other._versionTraceRoute) &&
                    ObjectUtility.Equals(_hopData, other._hopData);
            }
            return rv;
        }

        /// <inheritdoc />
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            VersionTraceRoute = RandomizeUtility.RandomByte(parameters, RandomizeVersionTraceRoute);
            _hopData = RandomizeUtility.RandomizeObject<SyntheticNodeTraceRouteRawHopData>(parameters);
        }

        /// <inheritdoc />
        public override void Clear()
        {
            base.Clear();
            // This clears the shared parent and hop objects in place, which also affects any copy
            // or other hop record that references them.
            _rawData?.Clear();
            _hopData?.Clear();
        }

        /// <inheritdoc />
        public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object rv = null;

            // Hop-specific dimensions apply only when hop data exists. Otherwise every dimension
            // is delegated to the parent trace route below.
            if (_hopData != null)
            {
                switch (filter.FilterType)
                {
                    case AvailableLightCustomReportNonDateKey.IPAddress:
                        if (UseDestinationPing(null)) // Not aggregate method based
                            rv = _rawData.DestinationPing?.AddressStruct;
                        else rv = _hopData.AddressStruct;
                        break;
                    case AvailableLightCustomReportNonDateKey.IPAddressFirstNonPrivateNetworkPrioritized:
                        if (UseDestinationPing(null)) // Not aggregate method based
                            rv = _rawData.DestinationPing?.AddressStructFirstNonPrivateNetworkPrioritized;
                        else rv = _hopData.AddressStructFirstNonPrivateNetworkPrioritized;
                        break;
                    case AvailableLightCustomReportNonDateKey.Asn:
                        if (UseDestinationPing(null)) // Not aggregate method based
                            rv = _rawData.DestinationPing?.Ping?.GetAsnValue() ?? 0;
                        else rv = GetAsnValue();
                        break;
                    case AvailableLightCustomReportNonDateKey.Bgp:
                        if (UseDestinationPing(null)) // Not aggregate method based
                            rv = _rawData.DestinationPing?.Ping?.MatchedPrefix ?? delGenerateObject(_rawData.DestinationPing, filter);
                        else rv = _hopData.MatchedPrefix ?? delGenerateObject(this, filter);
                        break;
                    case AvailableLightCustomReportNonDateKey.City:
                    case AvailableLightCustomReportNonDateKey.Error:
                    case AvailableLightCustomReportNonDateKey.NodeCountry:
                    case AvailableLightCustomReportNonDateKey.Url:
                        rv = delGenerateObject(this, filter);
                        break;
                    case AvailableLightCustomReportNonDateKey.IPQOSDSCPPhb:
                        // With hop priority, DSCP and ECN belong to the overall trace, not to this
                        // hop, so they report null to avoid attributing them to the hop.
                        rv = PrioritizeDimensionsFromHopData ? null : _rawData?.DscpValue;
                        break;
                    case AvailableLightCustomReportNonDateKey.IPQOSECN:
                        rv = PrioritizeDimensionsFromHopData ? null : _rawData?.EcnValue;
                        break;
                    case AvailableLightCustomReportNonDateKey.ErrorCode:
                    case AvailableLightCustomReportNonDateKey.Error2:
                        // Without hop priority, the error code comes from the parent so every hop
                        // of one trace shares the trace's error. With priority, it comes from the
                        // destination ping or the hop.
                        if (_rawData != null && !PrioritizeDimensionsFromHopData)
                            rv = _rawData.GetDimensionKey(filter, delGenerateObject);
                        else if (UseDestinationPing(null)) // Not aggregate method based
                            rv = _rawData.DestinationPing?.ErrorCode ?? (object)delGenerateObject(this, filter);
                        else rv = base.GetDimensionKey(filter, delGenerateObject);
                        break;
                    case AvailableLightCustomReportNonDateKey.FinalAddress:
                        rv = FinalAddress;
                        break;
                    case AvailableLightCustomReportNonDateKey.Hostname:
                        if (UseDestinationPing(null)) // Not aggregate method based
                            rv = _rawData.DestinationPing?.Ping?.HostName ?? delGenerateObject(this, filter);
                        else rv = _hopData.HostName ?? delGenerateObject(this, filter);
                        break;
                    case AvailableLightCustomReportNonDateKey.LastRecord:
                        rv = IsLastRecord ? 1 : 0;
                        break;
                    case AvailableLightCustomReportNonDateKey.MplsLabels:
                        if (UseDestinationPing(null)) // Not aggregate method based
                        {
                            rv = _rawData?.DestinationPing?.Ping?.MplsDataFirstObject;
                            // Only string MPLS values are used directly. Any other non-null object
                            // is turned into a key through the generator delegate.
                            if (rv != null && rv is not string)
                                rv = delGenerateObject(_rawData.DestinationPing, filter);
                        }
                        else
                        {
                            rv = _hopData.Ping?.MplsDataFirstObject;
                            if (rv != null && rv is not string)
                                rv = delGenerateObject(this, filter);
                        }
                        break;
                    case AvailableLightCustomReportNonDateKey.NodeAddress:
                        rv = NodeAddress;
                        break;
                    case AvailableLightCustomReportNonDateKey.BottleneckMtu:
                        if (_rawData != null && !PrioritizeDimensionsFromHopData)
                            rv = _rawData.GetDimensionKey(filter, delGenerateObject);
                        else if (UseDestinationPing(null)) // Not aggregate method based
                            rv = _rawData.DestinationPing?.Ping?.BottleneckMtuIndex;
                        else rv = _hopData.BottleneckMtuIndex;
                        break;
                    case AvailableLightCustomReportNonDateKey.Mode:
                    case AvailableLightCustomReportNonDateKey.MonitorVersion:
                    case AvailableLightCustomReportNonDateKey.Url2:
                        rv = delGenerateObject(this, filter);
                        break;
                    case AvailableLightCustomReportNonDateKey.SSLCertificateIssuer:
                        rv = SslCertificateIssuer ?? delGenerateObject(this, filter);
                        break;
                    case AvailableLightCustomReportNonDateKey.TraceRouteHopNetworkType:
                        rv = (byte)HopNetworkType;
                        break;
                    case AvailableLightCustomReportNonDateKey.TransactionStepIndex:
                        rv = TransactionStepIndex;
                        break;
                    case AvailableLightCustomReportNonDateKey.TransportLayerEcn:
                        rv = TransportLayerEcn;
                        break;
                    default:
                        rv = _rawData?.GetDimensionKey(filter, delGenerateObject);
                        break;
                }
            }
            else if (_rawData != null) // Not aggregate method based
            {
                rv = _rawData.GetDimensionKey(filter, delGenerateObject);
            }

            return rv;
        }

        /// <inheritdoc />
        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? rv = default;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.ForCustomReportKeyFileSize:
                case AvailablePartitionTestReportMetricType.ForCustomReportKeyServerTimeToFirstByte:
                    rv = MonitorRawData?.RawData?.GetMetricValue(metricType, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportCountAddressesFromProbes:
                    if (UseDestinationPing(helperData))
                    {
                        int? rawDataValue = _rawData.DestinationPing.Ping?.CountAddresses;
                        rv = rawDataValue.HasValue ? (double)rawDataValue.GetValueOrDefault() : null;
                    }
                    else
                    {
                        int? hopDataValue = _hopData?.Ping?.CountAddresses;
                        rv = hopDataValue.HasValue ? (double)hopDataValue.GetValueOrDefault() : null;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportInsightsCountFromProbes:
                    // Insight counts are attributed only to the last hop, so that each trace route
                    // counts one time and not once per hop.
                    if (IsLastHop && _rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                        rv = ((_rawData.DictionaryTriggeredAlertGroupItemIds?.ContainsKey(helperData.InsightIndicatorId) ?? false) ? 1 : 0);
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportCountProbesReported:
                    if (_rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                        rv = _rawData.GetMetricValue(metricType, helperData);
                    else if (HopData != null)
                        rv = 1;
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportJitterFromProbes:
                    if (_rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                        rv = _rawData.GetMetricValue(metricType, helperData);
                    else if (UseDestinationPing(helperData))
                        rv = _rawData.DestinationPing?.Ping.Jitter;
                    else if (_hopData != null)
                        rv = _hopData.Jitter;
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportKeyErrorCode:
                    if (_rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                        rv = _rawData.GetMetricValue(metricType, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportPacketLossPctFromProbes:
                    if (_rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                        rv = _rawData.GetMetricValue(metricType, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportKeyBestPerformingTransportLayerMTU:
                    if (_rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                        rv = _rawData.GetMetricValue(metricType, helperData);
                    else if (UseDestinationPing(helperData))
                    {
                        int? value = _rawData.DestinationPing?.Ping.BottleneckMtu;
                        rv = value.HasValue ? (double)value.GetValueOrDefault() : null;
                    }
                    else if (_hopData != null && _hopData.BottleneckMtu > 0)
                        rv = _hopData.BottleneckMtu;
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportHopPacketLossPctFromProbes:
#pragma warning disable CS0618
                case AvailablePartitionTestReportMetricType.ForCustomReportHopPacketLossPctFromProbesCoarsePre20221221:
#pragma warning restore CS0618
                    if (UseDestinationPing(helperData))
                        rv = _rawData.DestinationPing.PacketLossPct;
                    else if (_hopData != null)
                        rv = _hopData.PacketLossPctNullable;
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportPacketsSentFromProbes:
                case AvailablePartitionTestReportMetricType.ForCustomReportHopCountPacketsSentFromProbes:
                    if (UseDestinationPing(helperData))
                    {
                        int? value = _rawData?.DestinationPing.CountPacketsSent;
                        rv = value.HasValue ? (double)value.GetValueOrDefault() : null;
                    }
                    else if (_hopData != null)
                        rv = _hopData.PacketsSent;
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportHopCountPacketsSentSuccessFromProbes:
                    if (UseDestinationPing(helperData)) // Not aggregate method based
                        rv = _rawData.DestinationPing.CountPacketsSentSuccess;
                    else if (_hopData != null)
                        rv = _hopData.PacketsSentSuccess;
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportCountFromProbes:
                case AvailablePartitionTestReportMetricType.ForCustomReportRoundTripTimeFromProbes:
#pragma warning disable CS0618
                case AvailablePartitionTestReportMetricType.ForCustomReportRoundTripTimeFromProbesCoarsePre20221221:
#pragma warning restore CS0618
                case AvailablePartitionTestReportMetricType.ForCustomReportRoundTripTimeFromProbesOriginal:
                    // Read as: use the destination ping only for the plain round trip metric when
                    // hop priority is off and a destination ping exists, or, under hop priority,
                    // when UseDestinationPing agrees. Every other round trip or count metric falls
                    // through to the hop's own round trip list.
                    if (!(metricType != AvailablePartitionTestReportMetricType.ForCustomReportRoundTripTimeFromProbes || PrioritizeDimensionsFromHopData || _rawData?.DestinationPing == null) ||
                        (PrioritizeDimensionsFromHopData && UseDestinationPing(helperData)))
                    {
                        int? value = _rawData?.DestinationPing.Ping.RoundTripTimeMSecAvg;
                        rv = value.HasValue ? (double)value.GetValueOrDefault() : null;
                    }
                    else if (_hopData != null)
                        rv = _hopData.RoundTripTimeMSecAvg;
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportExperienceScoreByProbes:
                    if (_rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                    {
                        rv = _rawData.GetMetricValue(metricType, helperData);
                    }
                    else if (UseDestinationPing(helperData))
                    {
                        int? hopCountPacketsSent = _rawData?.DestinationPing?.CountPacketsSent;
                        // A destination ping with no packets sent gives no score (null here). In
                        // AggregateMeasurement the same case aggregates 0 instead.
                        rv = hopCountPacketsSent <= 0 ? default : SyntheticUtility.CalculateSyntheticExperienceScoreForNetworkTests(_rawData.DestinationPing.PacketLossPct, _rawData.DestinationPing.RoundTripTimeMSecAvg);
                    }
                    else if (_hopData != null)
                    {
                        rv = _hopData.PacketsSent <= 0 ? default : SyntheticUtility.CalculateSyntheticExperienceScoreForNetworkTests(_hopData.PacketLossPctNullable, _hopData.RoundTripTimeMSecAvg);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportCountASNsFromProbes:
                    if (!PrioritizeDimensionsFromHopData && _rawData != null) // not aggregate method based
                        rv = _rawData.CountASNs;
                    else if (UseDestinationPing(helperData))
                        rv = _rawData.DestinationPing.Ping.GetAsnValue() > 0 ? 1 : 0;
                    else if (_hopData != null)
                        rv = GetAsnValue() > 0 ? 1 : 0;
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportCountCitiesFromProbes:
                    if (_rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                        rv = _rawData.CountCities;
                    else if (UseDestinationPing(helperData))
                        rv = (_rawData.DestinationPing.Ping.CityId != null) ? 1 : 0;
                    else if (_hopData != null)
                        rv = (_hopData.CityId != null) ? 1 : 0;
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportCountCountriesFromProbes:
                    if (_rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                        rv = _rawData.CountCountries;
                    else if (UseDestinationPing(helperData))
                        rv = _rawData.DestinationPing.Ping.CountryId > 0 ? 1 : 0;
                    else if (_hopData != null)
                        rv = _hopData.CountryId > 0 ? 1 : 0;
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportCountHopAddressesFromProbes:
                    if (_rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                        rv = _rawData.CountHopAddresses;
                    else if (UseDestinationPing(helperData))
                        rv = _rawData.DestinationPing.Ping.AddressStruct != null ? 1 : 0;
                    else if (_hopData != null)
                        rv = _hopData.AddressStruct != null ? 1 : 0;
                    break;
                default:
                    rv = base.GetMetricValue(metricType, helperData);
                    break;
            }
            return rv;
        }

        /// <inheritdoc />
        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // Graph measurements take the whole parent trace no matter which metric type is asked
            // for. The current time is the fallback when no helper data gives one.
            if (measurement is TraceRouteGraphData trace)
            {
                trace.Aggregate(_rawData, helperData?.UtcNow ?? DateTime.UtcNow, helperData);
                return true;
            }

            bool rv = false;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.ForCustomReportKeyFileSize:
                case AvailablePartitionTestReportMetricType.ForCustomReportKeyServerTimeToFirstByte:
                    rv = MonitorRawData?.RawData?.AggregateMeasurement(measurement, metricType, helperData) ?? false;
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportCountAddressesFromProbes:
                    if (UseDestinationPing(helperData))
                        rv = AggregateMeasurement(measurement, (int?)_rawData.DestinationPing.Ping?.CountAddresses);
                    else rv = AggregateMeasurement(measurement, (int?)_hopData?.Ping?.CountAddresses);
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportInsightsCountFromProbes:
                    if (IsLastHop && _rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                        rv = IncrementMeasurement(measurement, _rawData.DictionaryTriggeredAlertGroupItemIds?.ContainsKey(helperData.InsightIndicatorId) ?? false);
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportCountProbesReported:
                    if (_rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                    {
                        rv = _rawData.AggregateMeasurement(measurement, metricType, helperData);
                    }
                    else if (_hopData != null)
                    {
                        // Counting goes through helperData, so helperData must be non-null on this
                        // path.
                        helperData.AggregateHops(measurement, 1);
                        rv = true;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportJitterFromProbes:
                    if (_rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                    {
                        rv = _rawData.AggregateMeasurement(measurement, metricType, helperData);
                    }
                    else if (UseDestinationPing(helperData))
                    {
                        rv = AggregateMeasurement(measurement, _rawData?.DestinationPing?.Ping?.Jitter);
                    }
                    else if (_hopData != null)
                    {
                        double? value = _hopData.Jitter;
                        rv = AggregateMeasurement(measurement, value);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportKeyErrorCode:
                    if (_rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                        rv = _rawData.AggregateMeasurement(measurement, metricType, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportPacketLossPctFromProbes:
                    if (_rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                        rv = _rawData.AggregateMeasurement(measurement, metricType, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportKeyBestPerformingTransportLayerMTU:
                    if (_rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                        rv = _rawData.AggregateMeasurement(measurement, metricType, helperData);
                    else if (UseDestinationPing(helperData))
                        rv = AggregateMeasurement(measurement, (int?)_rawData?.DestinationPing?.Ping?.BottleneckMtu);
                    else if (_hopData != null && _hopData.BottleneckMtu > 0)
                        rv = AggregateMeasurement(measurement, _hopData.BottleneckMtu);
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportHopPacketLossPctFromProbes:
#pragma warning disable CS0618
                case AvailablePartitionTestReportMetricType.ForCustomReportHopPacketLossPctFromProbesCoarsePre20221221:
#pragma warning restore CS0618
                    if (UseDestinationPing(helperData)) // Not aggregate method based
                    {
                        rv = _rawData.DestinationPing.AggregateMeasurement(measurement, metricType, helperData);
                    }
                    else if (_hopData != null && _hopData.PacketsSent > 0)
                    {
                        // Only the fine-grained percentage metric counts individual probes.
                        // Example: round trip list [12, null, 15, null] adds 4 to the denominator
                        // and 2 to the numerator, which is 50% loss. The coarse metric aggregates
                        // the stored percentage instead.
                        if (metricType == AvailablePartitionTestReportMetricType.ForCustomReportHopPacketLossPctFromProbes && measurement is PercentageMeasurement percentages)
                        {
                            if (percentages != null && _hopData != null)
                            {
                                List<int?> rttList = _hopData.ListRoundTripTimes;
                                if (rttList != null)
                                {
                                    foreach (int? rtt in rttList)
                                    {
                                        ++percentages.Denominator;
                                        if (!rtt.HasValue) ++percentages.Numerator;
                                    }
                                    rv = true;
                                }
                            }
                        }
                        else
                        {
                            rv = AggregateMeasurement(measurement, _hopData.PacketLossPct);
                        }
                    }
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportPacketsSentFromProbes:
                case AvailablePartitionTestReportMetricType.ForCustomReportHopCountPacketsSentFromProbes:
                    if (UseDestinationPing(helperData)) // Not aggregate method based
                        rv = IncrementMeasurement(measurement, (int?)_rawData?.DestinationPing.CountPacketsSent);
                    else rv = IncrementMeasurement(measurement, (int?)_hopData?.PacketsSent);
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportHopCountPacketsSentSuccessFromProbes:
                    if (UseDestinationPing(helperData)) // Not aggregate method based
                        rv = IncrementMeasurement(measurement, (int?)_rawData.DestinationPing.CountPacketsSentSuccess);
                    else rv = IncrementMeasurement(measurement, (int?)_hopData?.PacketsSentSuccess);
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportCountFromProbes:
                case AvailablePartitionTestReportMetricType.ForCustomReportRoundTripTimeFromProbes:
#pragma warning disable CS0618
                case AvailablePartitionTestReportMetricType.ForCustomReportRoundTripTimeFromProbesCoarsePre20221221:
#pragma warning restore CS0618
                case AvailablePartitionTestReportMetricType.ForCustomReportRoundTripTimeFromProbesOriginal:
                    // This is the same gate as in GetMetricValue for these metrics. Keep the two
                    // in step, or a metric's scalar value and its aggregated value will come from
                    // different sources.
                    if (!(metricType != AvailablePartitionTestReportMetricType.ForCustomReportRoundTripTimeFromProbes || PrioritizeDimensionsFromHopData || _rawData?.DestinationPing == null) ||
                        (PrioritizeDimensionsFromHopData && UseDestinationPing(helperData)))
                    {
                        PingData ping = _rawData.DestinationPing.Ping;
                        bool apdex = helperData.IsApdexBasedField;
                        if (ping != null)
                        {
                            List<int?> allResults = ping.ListRoundTripTimes;
                            int resultsLength = allResults?.Count ?? 0;
                            for (int result = 0; result < resultsLength; result++)
                            {
                                int? value = allResults[result];
                                if (value != null)
                                    measurement.Aggregate(value.Value);
                                else if (apdex) measurement.Aggregate(long.MaxValue);
                            }
                            rv = 0 < resultsLength;
                        }
                        else if (_rawData.DestinationPing.CountPacketsSent > 0) // Not aggregate method based
                        {
                            ushort success = _rawData.DestinationPing.CountPacketsSentSuccess;
                            ushort total = _rawData.DestinationPing.CountPacketsSent;
                            // Apdex aggregates every sent packet, padding failures with
                            // long.MaxValue. Without apdex only the successful round trip times
                            // count. Example: 5 sent and 3 succeeded gives 5 samples with apdex (3
                            // real, 2 max) and 3 samples without it.
                            int length = apdex ? total : success;
                            rv = 0 < length;
                            if (rv)
                            {
                                // The loop index is a byte. This is bounded only because the
                                // counts are expected to stay below 256 packets.
                                for (byte jj = 0; jj < length; jj++)
                                {
                                    if (jj < success)
                                        measurement.Aggregate(_rawData.DestinationPing.ArrayRoundTripTimesMSecSuccess[(int)jj]);
                                    else measurement.Aggregate(long.MaxValue);
                                }
                            }
                        }
                        else // Not aggregate method based
                        {
                            int? avg = _rawData.DestinationPing.RoundTripTimeMSecAvg;
                            // A non-short-circuit OR is used on purpose: with apdex the branch
                            // runs even with no average, so lost packets still add samples. Without
                            // apdex it runs only when an average exists.
                            if (avg.HasValue | apdex) // apdex ? avg != null : avg > 0
                            {
                                // The stored loss percentage is turned back into whole packet
                                // counts. The average is aggregated once per successful packet,
                                // and for apdex each lost packet adds long.MaxValue as a worst
                                // case sample.
                                rv = SyntheticNodePingRawData.ConvertPacketLossPctToPackets(_rawData.DestinationPing.PacketLossPct, out byte totalPackets, out byte successfulPackets);
                                if (rv)
                                {
                                    int avgx = avg.GetValueOrDefault();
                                    for (byte jj = 0; jj < successfulPackets; jj++)
                                        measurement.Aggregate(avgx);
                                    if (apdex)
                                    {
                                        for (byte jj = successfulPackets; jj < totalPackets; jj++)
                                            measurement.Aggregate(long.MaxValue);
                                    }
                                }
                            }
                        }
                    }
                    else if (_hopData != null) // Not aggregate method based
                    {
                        List<int?> rttList = _hopData.ListRoundTripTimes;
                        if (rttList != null)
                        {
                            foreach (int? rtt in rttList)
                            {
                                if (rtt != null)
                                    rv = AggregateMeasurement(measurement, rtt.Value);
                                else if (helperData.IsApdexBasedField)
                                    rv = AggregateMeasurement(measurement, long.MaxValue);
                            }
                        }
                    }
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportExperienceScoreByProbes:
                    // This starts at 0, so a hop that sent no packets still aggregates a score of
                    // 0. Only a null score from the parent or the calculation is skipped.
                    double? experienceScore = 0;
                    if (_rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                    {
                        experienceScore = _rawData.GetMetricValue(metricType, helperData);
                    }
                    else if (UseDestinationPing(helperData))
                    {
                        int? hopCountPacketsSent = _rawData?.DestinationPing?.CountPacketsSent;
                        experienceScore = (hopCountPacketsSent <= 0) ? 0 : SyntheticUtility.CalculateSyntheticExperienceScoreForNetworkTests(_rawData.DestinationPing.PacketLossPct, _rawData.DestinationPing.RoundTripTimeMSecAvg);
                    }
                    else if (_hopData != null) // Not aggregate method based
                    {
                        int? hopCountPacketsSent = _hopData.PacketsSent;
                        if (hopCountPacketsSent > 0)
                            experienceScore = SyntheticUtility.CalculateSyntheticExperienceScoreForNetworkTests(_hopData.PacketLossPctNullable, _hopData.RoundTripTimeMSecAvg);
                    }
                    if (experienceScore != null)
                    {
                        measurement.Aggregate(experienceScore.Value);
                        rv = true;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportCountASNsFromProbes:
                    if (_rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                    {
                        rv = _rawData.AggregateMeasurement(measurement, metricType, helperData);
                    }
                    else if (UseDestinationPing(helperData)) // Not aggregate method based
                    {
                        // ASN 0 means unknown and is never aggregated, so it does not inflate the
                        // distinct ASN count.
                        int asn = _rawData?.DestinationPing?.Ping?.GetAsnValue() ?? 0;
                        if (asn > 0)
                            rv = AggregateMeasurement(measurement, asn);
                    }
                    else // Not aggregate method based
                    {
                        int asn = GetAsnValue();
                        if (asn > 0)
                            rv = AggregateMeasurement(measurement, asn);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportCountCitiesFromProbes:
                    if (_rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                        rv = _rawData.AggregateMeasurement(measurement, metricType, helperData);
                    else if (UseDestinationPing(helperData))
                        rv = AggregateMeasurement(measurement, _rawData?.DestinationPing?.Ping?.CityId);
                    else if (_hopData != null)
                        rv = AggregateMeasurement(measurement, _hopData.CityId);
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportCountCountriesFromProbes:
                    if (_rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                    {
                        rv = _rawData.AggregateMeasurement(measurement, metricType, helperData);
                    }
                    else if (UseDestinationPing(helperData)) // Not aggregate method based
                    {
                        int value = _rawData.DestinationPing.Ping.CountryId;
                        if (value > 0)
                            rv = AggregateMeasurement(measurement, value);
                    }
                    else if (_hopData != null)
                    {
                        int value = _hopData.CountryId;
                        if (value > 0)
                            rv = AggregateMeasurement(measurement, value);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.ForCustomReportCountHopAddressesFromProbes:
                    if (_rawData != null && !PrioritizeDimensionsFromHopData) // not aggregate method based
                    {
                        rv = _rawData.AggregateMeasurement(measurement, metricType, helperData);
                    }
                    else if (UseDestinationPing(helperData))
                    {
                        PingData destinationPing = _rawData?.DestinationPing?.Ping;
                        if (destinationPing?.AddressStruct != null)
                            rv = AggregateMeasurement(measurement, (long?)destinationPing.AddressStruct.Value.GetIPAddressAsHash64());
                    }
                    else if (_hopData?.AddressStruct != null)
                    {
                        rv = AggregateMeasurement(measurement, (long?)_hopData.AddressStruct.Value.GetIPAddressAsHash64());
                    }
                    break;
                default:
                    rv = base.AggregateMeasurement(measurement, metricType, helperData);
                    break;
            }

            return rv;
        }

        /// <inheritdoc />
        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;
            keyword = keyword.ToLowerInvariant();

            switch (keyword)
            {
                case "matchedprefix":
                    result = _hopData?.MatchedPrefix ?? string.Empty;
                    break;
                case "pingpacketlosspct":
                    result = _hopData?.PacketLossPctNullable?.ToString() ?? string.Empty;
                    break;
                case "pingroundtriptime":
                    // This stays empty when no average round trip time exists, so alert text shows
                    // nothing rather than a zero.
                    result = _hopData?.RoundTripTimeMSecAvg != null ? _hopData.RoundTripTimeMSecAvg?.ToString() : string.Empty;
                    break;
                default:
                    base.HandleMacros(keyword, parameters, out result);
                    break;
            }

            // Any handled keyword gives a non-null result, so it reports success even when the
            // value is empty.
            return result != null;
        }

        /// <inheritdoc />
        public override IEnumerable<StackMapServiceData> GetStackMapServiceData()
        {
            // When no stack map services are set, this returns null rather than an empty sequence.
            return (SetStackMapServicesUsed?.Count ?? 0) == 0
                ? null
                : SetStackMapServicesUsed.Select(c => new StackMapServiceData
                {
                    CountRecords = 1,
                    CountRecordFailures = (short)(HasErrorAny ? 1 : 0),
                    StackMapServiceId = c,
                    RawData = this,
                    StartToEndTimeMsec = TotalTimeMSec,
                    AdditionalMonitorRawData = this
                });
        }

        /// <inheritdoc />
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            HtmlWriter writer = new();
            writer.Th("Hop-Data");
            return writer.ToString();
        }

        /// <inheritdoc />
        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            HtmlWriter writer = new();
            writer.Td(_hopData != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _hopData) : "&nbsp;");
            return writer.ToString();
        }

        /// <summary>
        /// Get the ASN from current hop data.
        /// </summary>
        /// <returns>ASN number.</returns>
        public int GetAsnValue()
        {
            return _hopData?.GetAsnValue() ?? 0;
        }

        /// <summary>
        /// Whether to use the event destination (from a watcher/synthetic monitor) or the hop data (from the attendant path to the event destination).
        /// </summary>
        /// <param name="helperData">If null, then not factoring-in whether it's last hop.</param>
        /// <returns>Whether using the event destination true, or the hop data false.</returns>
        public bool UseDestinationPing(ReportAggregationHelperData helperData)
        {
            // This is true only for the last hop when the parent has a destination ping, and the
            // caller has not asked to prefer the last hop, and hop metrics are not forced. With a
            // null helperData, PreferLastHop counts as not requested.
            return IsLastHopWithRawDestinationPing && helperData?.PreferLastHop != true && !ForceLastHopMetrics;
        }

        /// <summary>
        /// Update all properties based on new data.
        /// </summary>
        /// <param name="rawData">Parent trace route data instance.</param>
        /// <param name="hopData">Hop data for this hop.</param>
        /// <param name="transactionStepIndex">Step index in the transactional query.</param>
        /// <param name="prioritizeDimensionsFromHopData">Favors metrics and dimensions from this hop instead of extrapolating from the global context of the trace route (e.g. event destination network fields for Address, Asn, Bgp, Country etc.).</param>
        /// <param name="isTransactionalQuery">Indicates whether the query is transactional.</param>
        /// <param name="isLastHop">Whether this hop is the last.</param>
        /// <param name="isDestinationHopReachable">Whether the last hop can communicate with the destination.</param>
        public void Update(SyntheticNodeTraceRouteRawData rawData, SyntheticNodeTraceRouteRawHopData hopData, ushort transactionStepIndex, bool prioritizeDimensionsFromHopData = false, bool isTransactionalQuery = true, bool isLastHop = false, bool isDestinationHopReachable = false)
        {
            _rawData = rawData;
            FinalAddress = rawData?.AddressStruct;
            TransactionStepIndex = transactionStepIndex;
            PrioritizeDimensionsFromHopData = prioritizeDimensionsFromHopData;

#pragma warning disable RCS1010 // Access of static member through instance.
            if (_rawData != null)
            {
                MonitorRawData = _rawData.MonitorRawData;
                ActualRuntimeUtc = _rawData.ActualRuntimeUtc;
                HasDestinationPing = _rawData.HasDestinationPing;
                NodeAddress = _rawData.NodeAddress;
                SslCertificateIssuer = _rawData.SslCertificateIssuer;
                SetInternetServicesUsed = _rawData.SetInternetServicesUsed;
                SetStackMapServicesUsed = _rawData.SetStackMapServicesUsed;
            }
#pragma warning restore RCS1010 // Access of static member through instance.

            // The last hop flags are set before Update(hopData), because SetErrorCode inside it
            // picks the error source from IsLastHop.
            IsDestinationHopReachable = isDestinationHopReachable;
            IsLastHop = isLastHop;

            // The parent must be assigned before this call, because the hop network type, URL and
            // ECN are derived from _rawData.
            Update(hopData);
        }

        /// <summary>
        /// Update this record's hop data independently. The parent trace route data should be updated externally.
        /// </summary>
        /// <param name="hopData">Hop data to use, or null. If null, over time use of <see cref="UseDestinationPing(ReportAggregationHelperData)"/> to prefer the event destination data over the last hop information, as if switching to use the parent trace route data.</param>
        private void Update(SyntheticNodeTraceRouteRawHopData hopData)
        {
            IPAddressStruct? address = hopData?.AddressStruct;
            _hopData = hopData;
#pragma warning disable RCS1010 // Access of static member through instance.
            if (_rawData != null)
            {
                HopNetworkType = GetHopNetworkType(address, _rawData.AddressStruct);
                MonitorVersion = _rawData.MonitorVersion;
                SetUrlAndHash(_rawData.Url, _rawData.UrlHashDJB2);
                TransportLayerEcn = _rawData.TransportLayerEcnId;
            }
            else
            {
                HopNetworkType = AvailableTraceRouteHopNetworkType.Unknown;
                MonitorVersion = default;
                SetUrlAndHash(default, default);
                TransportLayerEcn = default;
            }
#pragma warning restore RCS1010 // Access of static member through instance.

            // With null hop data, the address and total time keep their previous values and are
            // not reset.
            if (_hopData != null)
            {
                AddressStruct = address;
                TotalTimeMSec = _hopData.SpanMSec;
            }

            SetErrorCode();
        }

        /// <summary>
        /// Update the error code and error code flags, usually for <see cref="ErrorCode"/> and <see cref="HasErrorAny"/>.
        /// Favors use of the event destination data rather than the last hop data (<see cref="IsLastHopWithRawDestinationPing"/> and if <see cref="ForceLastHopMetrics"/> is not true).
        /// </summary>
        public void SetErrorCode()
        {
            if (_rawData != null && !PrioritizeDimensionsFromHopData)
            {
                int statusCode = _rawData.ErrorCode;
                ErrorCode = statusCode;
                // Parent trace errors never flag a connection error. Only ping failure codes set
                // HasErrorConnection.
                HasErrorConnection = false;
                if (statusCode != 0)
                {
                    HasErrorAny = true;
                    HasErrorDns = TraceRouteData.IsErrorDns(statusCode);
                    HasErrorObjectContentSystem = TraceRouteData.IsErrorObjectContentSystem(statusCode);
                    HasErrorPageContent = TraceRouteData.IsErrorPageContent(statusCode);
                    HasErrorTimeout = TraceRouteData.IsErrorTimeout(statusCode);
                }
                else
                {
                    HasErrorAny = false;
                    HasErrorDns = false;
                    HasErrorObjectContentSystem = false;
                    HasErrorPageContent = false;
                    HasErrorTimeout = false;
                }
            }
            else
            {
                // The error comes from the destination ping's failure status when UseDestinationPing
                // agrees, otherwise from the hop; missing data gives code 0.
                int statusCode = UseDestinationPing(null) ? (int?)_rawData?.DestinationPing?.Ping?.FailureStatus ?? 0 : (int?)_hopData?.FailureStatus ?? 0;
                ErrorCode = statusCode;
                HasErrorObjectContentSystem = false;
                HasErrorPageContent = false;
                if (statusCode != 0)
                {
                    HasErrorAny = true;
                    HasErrorConnection = PingData.IsErrorConnection(statusCode);
                    HasErrorDns = PingData.IsErrorDns(statusCode);
                    HasErrorTimeout = PingData.IsErrorTimeout(statusCode);
                }
                else
                {
                    HasErrorAny = false;
                    HasErrorConnection = false;
                    HasErrorDns = false;
                    HasErrorTimeout = false;
                }
            }
        }
    }
}
