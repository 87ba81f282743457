/*
 * Turns one hop of a trace-route into a report record that can answer dimension keys, metric
 * values, measurement aggregation, macros and stack map rows. Each record holds the hop object and
 * the trace-route object it came from. Update stores the trace-route first, then the hop, and from
 * them derives the network type, URL, ECN and error flags. Most metrics read the trace-route as a
 * whole unless PrioritizeDimensionsFromHopData is set. Otherwise UseDestinationPing decides
 * whether the last hop reads the destination ping or the hop's own values. Binary serialization
 * stores only the version byte and the hop object. JSON and XML are passed through to the base
 * record.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Restricted;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// Implements IEquatable so that Equals(BaseSyntheticNodeRawData) can route typed comparisons
	/// here. Implements IRandomize so that Randomize and GetVersionParameters can build test
	/// records of this type.
	/// </summary>
	public class SyntheticNodeTraceRouteRawHopReportData : BaseSyntheticNodeRawData, IEquatable<SyntheticNodeTraceRouteRawHopReportData>, IRandomize
	{
		/// <summary>
		/// Version byte written after the base record in binary output. The VersionTraceRoute
		/// setter checks values against it, and JsonVersion reports it.
		/// </summary>
		public const byte CurrentVersionValueTraceRoute = 1;
		public new const string ClassName = nameof(SyntheticNodeTraceRouteRawHopReportData);
		/// <summary>
		/// Built from ClassName, so the key is the class name followed by ".VersionTraceRoute".
		/// Randomize and GetVersionParameters both use this key.
		/// </summary>
		public const string RandomizeVersionTraceRouteKey = ClassName + ".VersionTraceRoute";

		/// <summary>
		/// Passed to RandomizeUtility.RandomByte in Randomize, and looked up under
		/// RandomizeVersionTraceRouteKey.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersionTraceRoute = new RandomizeParameter(RandomizeVersionTraceRouteKey, 1);
		/// <summary>
		/// CIDR ranges that IsAddressPrivate treats as private. They are parsed once in the static
		/// constructor, so a range added here is picked up there without further changes.
		/// </summary>
		private static readonly string[] PrivateNetworkAddressStrings = new string[] { "10.0.0.0/8", "100.64.0.0/10", "172.16.0.0/12", "192.0.0.0/24", "192.168.0.0/16", "198.18.0.0/15" };
		/// <summary>
		/// Pairs of network address bytes and prefix bit count, one per string that parsed.
		/// </summary>
		private static readonly (byte[], byte)[] PrivateNetworkAddresses;

		/// <summary>
		/// Parses each CIDR string once into address bytes and prefix length; entries that fail to
		/// parse or yield no address are skipped, so the array may be shorter than the string list.
		/// </summary>
		static SyntheticNodeTraceRouteRawHopReportData()
		{
			int number = PrivateNetworkAddressStrings.Length;
			List<(byte[], byte)> list = new List<(byte[], byte)>(number);
			for (int i = 0; i < number; i++)
			{
				RestrictedIPData restrictedIPData = new RestrictedIPData();

				if (restrictedIPData.Parse(PrivateNetworkAddressStrings[i], true))
				{
					if (restrictedIPData.Address != null)
					{
						list.Add((restrictedIPData.Address.GetAddressBytes(), restrictedIPData.CidrBits));
					}
				}
			}
			// After this point the array is only read, by IsAddressPrivate.
			PrivateNetworkAddresses = list.ToArray();
		}

		/// <summary>
		/// Starts at the current version, so a new record writes the current version.
		/// ReadNoEndOfRecord overwrites it with the stored byte.
		/// </summary>
		private byte _versionTraceRoute = CurrentVersionValueTraceRoute;
		/// <summary>
		/// The trace-route this hop belongs to. It is set by Update or the RawData setter and is
		/// not part of the binary form.
		/// </summary>
		private SyntheticNodeTraceRouteRawData _rawData;
		/// <summary>
		/// The hop itself. When it is null, dimension keys and registered dimensions come from the
		/// trace-route instead.
		/// </summary>
		private SyntheticNodeTraceRouteRawHopData _hopData;

		public byte VersionTraceRoute
		{
			get { return _versionTraceRoute; }
			// Used by Randomize. ReadNoEndOfRecord assigns the field directly and does not go
			// through this check.
			private set { _versionTraceRoute = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueTraceRoute); }
		}

		/// <summary>
		/// The setter only stores the object. The network type, address, total time and error flags
		/// are derived in Update, so they do not change here.
		/// </summary>
		public SyntheticNodeTraceRouteRawHopData HopData
		{
			get { return _hopData; }
			set { _hopData = value; }
		}

		/// <summary>
		/// Like HopData, this setter stores the object without refreshing FinalAddress, copied base
		/// fields or error flags; Update does that.
		/// </summary>
		public SyntheticNodeTraceRouteRawData RawData
		{
			get { return _rawData; }
			set { _rawData = value; }
		}

		/// <summary>
		/// On a last hop whose trace-route has a destination ping, this reports the destination
		/// ping's address; otherwise it reports the hop's address. It is null when the chosen
		/// source is missing.
		/// </summary>
		public override IPAddressStruct? AddressStruct
		{
			get { return UseDestinationPing(null) ? _rawData?.DestinationPing?.Ping?.AddressStruct : _hopData?.AddressStruct; }
		}

		public override IPAddressStruct? AddressStructFirstNonPrivateNetworkPrioritized
		{
			// UseDestinationPing is only true when _rawData.DestinationPing is non-null, which is
			// why _rawData is dereferenced without a null check here.
			get { return UseDestinationPing(null) ? _rawData.DestinationPing?.Ping?.AddressStructFirstNonPrivateNetworkPrioritized : _hopData?.AddressStructFirstNonPrivateNetworkPrioritized; }
		}

		/// <summary>
		/// The trace-route's target address, taken from rawData.AddressStruct in Update. It is
		/// reported as the FinalAddress dimension.
		/// </summary>
		public IPAddressStruct? FinalAddress
		{
			get;
			private set;
		}

		/// <summary>
		/// When true, UseDestinationPing returns false, so even the last hop reports its own hop
		/// values instead of the destination ping's.
		/// </summary>
		public bool ForceLastHopMetrics
		{
			get;
			set;
		}

		/// <summary>
		/// Passed in by the caller of Update and exposed as IsLastRecordReachable. The class itself
		/// does not compute it.
		/// </summary>
		public bool IsDestinationHopReachable
		{
			get;
			private set;
		}

		/// <summary>
		/// Set through Update or the copy constructor. It gates destination ping use and the
		/// CountAlertGroupsMatched metric.
		/// </summary>
		public bool IsLastHop
		{
			get;
			private set;
		}

		/// <summary>
		/// For example, if IsLastHop is true but the trace-route has no DestinationPing, this is
		/// false and the hop's own values are used.
		/// </summary>
		public bool IsLastHopWithRawDestinationPing
		{
			get { return IsLastHop ? _rawData?.DestinationPing != null : false; }
		}

		public override bool IsLastRecord
		{
			get { return IsLastHop; }
		}

		public override bool IsLastRecordReachable
		{
			get { return IsDestinationHopReachable; }
		}

		/// <summary>
		/// Reports the class constant, not the stored _versionTraceRoute, so a record read with an
		/// older version still reports the current one here.
		/// </summary>
		public override byte JsonVersion
		{
			get { return CurrentVersionValueTraceRoute; }
		}

		/// <summary>
		/// When false and raw data is set, most dimensions, metrics and the error code describe the
		/// whole trace-route. When true, they come from the hop or, on the last hop, from the
		/// destination ping.
		/// </summary>
		public bool PrioritizeDimensionsFromHopData
		{
			get;
			set;
		}

		/// <summary>
		/// Computed in Update by comparing the hop address with the trace-route's target address.
		/// It is Undefined when there is no raw data or no hop address.
		/// </summary>
		public AvailableTraceRouteHopNetworkType HopNetworkType
		{
			get;
			private set;
		}

		/// <summary>
		/// Reported as the TransactionStepIndex dimension. It is copied by the copy constructor but
		/// not stored in binary.
		/// </summary>
		public ushort TransactionStepIndex
		{
			get;
			set;
		}

		/// <summary>
		/// ECN id copied from the trace-route in Update, and null when there is no raw data.
		/// </summary>
		public byte? TransportLayerEcn
		{
			get;
			private set;
		}

		/// <summary>
		/// Builds a new list on each call, so callers may change the result without touching this
		/// record.
		/// </summary>
		public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
		{
			get
			{
				List<AvailableLightCustomReportNonDateKey> dimensions = new List<AvailableLightCustomReportNonDateKey>();

				if (_hopData != null)
				{
					dimensions.Add(AvailableLightCustomReportNonDateKey.HopHostAddress);
					dimensions.Add(AvailableLightCustomReportNonDateKey.HopHostAddressFirstNonPrivateNetworkPrioritized);
					dimensions.Add(AvailableLightCustomReportNonDateKey.HopHostAsn);
					dimensions.Add(AvailableLightCustomReportNonDateKey.HopHostMatchedPrefix);
					dimensions.Add(AvailableLightCustomReportNonDateKey.HopMonitorName);
					dimensions.Add(AvailableLightCustomReportNonDateKey.HttpStatusCode);
					dimensions.Add(AvailableLightCustomReportNonDateKey.FinalAddress);
					dimensions.Add(AvailableLightCustomReportNonDateKey.HopHostHopName);
					dimensions.Add(AvailableLightCustomReportNonDateKey.IsLastRecordTraceRoute);
					dimensions.Add(AvailableLightCustomReportNonDateKey.PingBottleneckMtuIndex);
					dimensions.Add(AvailableLightCustomReportNonDateKey.MplsLabel);
					dimensions.Add(AvailableLightCustomReportNonDateKey.PingBottleneckMtuBounded);
					dimensions.Add(AvailableLightCustomReportNonDateKey.OutboundTimeForEachHopTraceRoute);
					dimensions.Add(AvailableLightCustomReportNonDateKey.HopNetworkType);
					dimensions.Add(AvailableLightCustomReportNonDateKey.TransactionStepIndex);
					dimensions.Add(AvailableLightCustomReportNonDateKey.TransportLayerECN);

					// Base keys are appended after the hop keys, so hop-specific keys come first
					// in the list.
					dimensions.AddRange(base.RegisteredDimensions);

					// The bound i is captured once and decremented on each removal, and j steps
					// back so the element shifted into slot j is examined too; removing while
					// iterating forward this way keeps every remaining entry checked exactly once.
					for (int i = dimensions.Count, j = 0; j < i; j++)
					{
						// For example, with 20 entries and ParentVersionTestID at index 5:
						// RemoveAt(5) runs, j goes back to 4 and then forward to 5 again, and i
						// drops to 19.
						AvailableLightCustomReportNonDateKey dimensionType = dimensions[j];

						switch (dimensionType)
						{
							// These two dimensions come in from the base list but are dropped for
							// hop records, so they never appear as dimensions of a single hop.
							case AvailableLightCustomReportNonDateKey.ParentVersionTestID:
							case AvailableLightCustomReportNonDateKey.TransactionFailureObjectUrl:
								dimensions.RemoveAt(j);
								j--;
								i--;
								break;
						}
					}
				}
				else
				{
					// Without hop data the record reports the trace-route's own dimensions; a
					// fresh empty trace-route object stands in when no raw data is set, so the
					// list is never empty just because the raw data is null.
					dimensions.AddRange((_rawData ?? new SyntheticNodeTraceRouteRawData()).RegisteredDimensions);
				}
				return dimensions;
			}
		}

		/// <summary>
		/// Unlike RegisteredDimensions, this list does not depend on hop data. The hop metrics come
		/// first, then the base metrics.
		/// </summary>
		public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
		{
			get
			{
				List<AvailablePartitionTestReportMetricType> metrics = new List<AvailablePartitionTestReportMetricType>();

				metrics.Add(AvailablePartitionTestReportMetricType.CountAddressesPingTraceRoute);
				metrics.Add(AvailablePartitionTestReportMetricType.CountHopAddresses);
				metrics.Add(AvailablePartitionTestReportMetricType.CountHopAttempts);
				metrics.Add(AvailablePartitionTestReportMetricType.CountHopFailures);
				metrics.Add(AvailablePartitionTestReportMetricType.BottleneckMtu);
				metrics.Add(AvailablePartitionTestReportMetricType.PacketLossPct);
				metrics.Add(AvailablePartitionTestReportMetricType.PacketLossPercent);
				metrics.Add(AvailablePartitionTestReportMetricType.RoundTripTimeMSec);
				metrics.Add(AvailablePartitionTestReportMetricType.CountASNs);
				metrics.Add(AvailablePartitionTestReportMetricType.CountCities);
				metrics.Add(AvailablePartitionTestReportMetricType.CountCountries);
				metrics.Add(AvailablePartitionTestReportMetricType.CountUniqueHopsReached);

				metrics.AddRange(base.RegisteredMetrics);

				return metrics;
			}
		}

		/// <summary>
		/// Leaves raw and hop data null. Until Update is called, GetDimensionKey returns null for
		/// every filter.
		/// </summary>
		public SyntheticNodeTraceRouteRawHopReportData()
		{
		}

		/// <summary>
		/// Does the same as calling Update on an empty record, with the same defaults for the
		/// optional flags.
		/// </summary>
		public SyntheticNodeTraceRouteRawHopReportData(SyntheticNodeTraceRouteRawData rawData, SyntheticNodeTraceRouteRawHopData hopData, ushort transactionStepIndex, bool prioritizeDimensionsFromHopData = false, bool isTransactionalQuery = true, bool isLastHop = false, bool isDestinationHopReachable = false)
		{
			Update(rawData, hopData, transactionStepIndex, prioritizeDimensionsFromHopData, isTransactionalQuery, isLastHop, isDestinationHopReachable);
		}

		/// <summary>
		/// The copy shares the raw and hop data objects with the source rather than cloning them.
		/// </summary>
		public SyntheticNodeTraceRouteRawHopReportData(SyntheticNodeTraceRouteRawHopReportData copyFrom) : base(copyFrom)
		{
			this._versionTraceRoute = copyFrom._versionTraceRoute;
			this._hopData = copyFrom._hopData;
			this.HopNetworkType = copyFrom.HopNetworkType;
			this._rawData = copyFrom._rawData;
			this.TransportLayerEcn = copyFrom.TransportLayerEcn;
			this.FinalAddress = copyFrom.FinalAddress;
			this.IsLastHop = copyFrom.IsLastHop;
			this.IsDestinationHopReachable = copyFrom.IsDestinationHopReachable;
			this.PrioritizeDimensionsFromHopData = copyFrom.PrioritizeDimensionsFromHopData;
			this.TransactionStepIndex = copyFrom.TransactionStepIndex;
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// The base record's parameters are taken at its version 16 before this class's own
			// version key is applied.
			IDictionary<string, RandomizeParameter> versionParameters = BaseSyntheticNodeRawData.GetVersionParameters(16, parameters);
			// The requested version is resolved against CurrentVersionValueTraceRoute, under
			// RandomizeVersionTraceRouteKey, on top of the base parameters.
			return RandomizeUtility.GetVersionParameters(version, versionParameters, CurrentVersionValueTraceRoute, RandomizeVersionTraceRouteKey);
		}

		/// <summary>
		/// The destination check runs before the private check, so a target inside a private range
		/// is reported as Destination, not Private. A null address gives Undefined.
		/// </summary>
		public static AvailableTraceRouteHopNetworkType GetHopNetworkType(IPAddressStruct? address, IPAddressStruct? addressDestination = null)
		{
			// Stays Undefined only when address is null. Any non-null address ends up as
			// Destination, Private or Public.
			AvailableTraceRouteHopNetworkType networkType = AvailableTraceRouteHopNetworkType.Undefined;

			if (address != null)
			{
				// Equality is checked on the struct values. A hop that equals the target is
				// Destination even if it also lies inside one of the private ranges.
				if (addressDestination != null && address.Value.Equals(addressDestination.Value))
				{
					networkType = AvailableTraceRouteHopNetworkType.Destination;
				}
				else if (IsAddressPrivate(address.Value))
				{
					networkType = AvailableTraceRouteHopNetworkType.Private;
				}
				else
				{
					networkType = AvailableTraceRouteHopNetworkType.Public;
				}
			}
			return networkType;
		}

		/// <summary>
		/// Returns true when the address falls in any prefix of the parsed private ranges; an
		/// address in none of them is treated as public by GetHopNetworkType.
		/// </summary>
		public static bool IsAddressPrivate(IPAddressStruct address)
		{
			// The address is turned into bytes once and then tested against each parsed range in
			// order. The first match returns true.
			byte[] addressAsBytes = address.GetAddressBytes(null);

			foreach ((byte[], byte) tuple in PrivateNetworkAddresses)
			{
				if (IPAddressUtility.IsMatch(tuple.Item1, tuple.Item2, addressAsBytes))
				{
					return true;
				}
			}
			return false;
		}

		public override object Clone()
		{
			// Goes through the copy constructor, so the clone's flags and derived fields equal
			// this record's without another Update.
			return new SyntheticNodeTraceRouteRawHopReportData(this);
		}

		/// <summary>
		/// After the base record, the binary layout is one version byte followed by the hop object.
		/// Any field added here must be read back at the same position in ReadNoEndOfRecord.
		/// </summary>
		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);

			// This should be the same order as in "ReadNoEndOfRecord".
			writer.Write(BaseVersionedData.ValidateVersionForWriting(ref this._versionTraceRoute, CurrentVersionValueTraceRoute));

			// The hop object is written through BinaryFileUtility, and ReadNoEndOfRecord reads it
			// back into _hopData with ReadObject.
			BinaryFileUtility.WriteObject(writer, _hopData);
		}

		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			// The base record comes first, as in WriteNoEndOfRecord, because its bytes come before
			// this class's bytes in the stream.
			base.ReadNoEndOfRecord(reader);

			// This should be the same order as in "WriteNoEndOfRecord".
			_versionTraceRoute = reader.ReadByte();

			// Only the version and hop data are stored in binary; raw data, network type and ECN
			// are not, and come back only through Update.
			BinaryFileUtility.ReadObject<SyntheticNodeTraceRouteRawHopData>(reader, ref _hopData, false);
		}

		/// <summary>
		/// JSON and XML output hold only the base record's fields. The version, hop data and raw
		/// data appear only in the binary form.
		/// </summary>
		public override void Write(IDictionary<string, JsonObject> dictionary)
		{
			base.Write(dictionary);
		}

		public override void Read(IDictionary<string, JsonObject> dictionary)
		{
			base.Read(dictionary);
		}

		public override void Write(XmlNode parent, XmlDocument document)
		{
			base.Write(parent, document);
		}

		public override void Read(XmlNode parent)
		{
			base.Read(parent);
		}

		public override bool Equals(BaseSyntheticNodeRawData other)
		{
			// A null value or a record of another subclass fails the pattern match and gives
			// false.
			return other is SyntheticNodeTraceRouteRawHopReportData otherData && Equals(otherData);
		}

		public bool Equals(SyntheticNodeTraceRouteRawHopReportData other)
		{
			// Version and hop data are only compared when both sides were read from binary;
			// otherwise only the base fields decide equality.
			bool isReadFromBinary = this.IsReadFromBinary && other.IsReadFromBinary;
			// The base comparison runs first, and the extra fields are checked only if it already
			// holds.
			bool equals = base.Equals(other);

			if (equals && isReadFromBinary)
			{
				// Raw data is not compared in this method, in line with its absence from the
				// binary form.
				equals = this._versionTraceRoute.Equals(other._versionTraceRoute) && ObjectUtility.Equals(this._hopData, other._hopData);
			}

			return equals;
		}

		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// The base fields are randomized first, then this class's version byte, then a new
			// random hop object.
			base.Randomize(parameters);

			// Goes through the VersionTraceRoute setter, so the random byte is checked like a read
			// version.
			this.VersionTraceRoute = RandomizeUtility.RandomByte(parameters, RandomizeVersionTraceRoute);

			// _rawData is left as it is, so a freshly randomized record has hop data but no
			// trace-route. Its dimension keys then take the hop-only paths.
			this._hopData = RandomizeUtility.RandomizeObject<SyntheticNodeTraceRouteRawHopData>(parameters);
		}

		public override void Clear()
		{
			base.Clear();

			// Clearing also clears the shared raw and hop objects, which affects every record
			// copied from this one.
			this._rawData?.Clear();
			this._hopData?.Clear();
		}

		/// <summary>
		/// With hop data, each filter type picks its own source. delGenerateObject supplies a value
		/// when the direct one is missing or not usable. Without hop data, the trace-route answers.
		/// With neither, the result is null.
		/// </summary>
		public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
		{
			object dimensionKey = null;

			if (_hopData != null)
			{
				switch (filter.FilterType)
				{
					case AvailableLightCustomReportNonDateKey.HopHostAddress:
						// On the destination ping path this reads the address from DestinationPing
						// itself, not from its Ping object as AddressStruct does.
						dimensionKey = UseDestinationPing(null) ? _rawData.DestinationPing?.AddressStruct : _hopData.AddressStruct;
						break;
					case AvailableLightCustomReportNonDateKey.HopHostAddressFirstNonPrivateNetworkPrioritized:
						dimensionKey = UseDestinationPing(null) ? _rawData.DestinationPing?.AddressStructFirstNonPrivateNetworkPrioritized : _hopData.AddressStructFirstNonPrivateNetworkPrioritized;
						break;
					case AvailableLightCustomReportNonDateKey.HopHostAsn:
						// Gives 0 when the destination ping or its Ping has no ASN. The hop path
						// uses GetAsnValue, which also gives 0 without hop data.
						dimensionKey = UseDestinationPing(null) ? _rawData.DestinationPing?.Ping?.GetAsnValue() ?? 0 : GetAsnValue();
						break;
					case AvailableLightCustomReportNonDateKey.HopHostMatchedPrefix:
						// When the prefix is missing, the generator gets the destination ping
						// object as its source on the last hop, and this record otherwise.
						dimensionKey = UseDestinationPing(null) ? _rawData.DestinationPing?.Ping?.MatchedPrefix ?? delGenerateObject(_rawData.DestinationPing, filter) : _hopData.MatchedPrefix ?? delGenerateObject(this, filter);
						break;
					case AvailableLightCustomReportNonDateKey.HopMonitorName:
					case AvailableLightCustomReportNonDateKey.HopHostIsLastRecord:
					case AvailableLightCustomReportNonDateKey.IsErrorResult:
					case AvailableLightCustomReportNonDateKey.IsLastResult:
						// These keys are never read directly here; the generator always builds
						// them from this record.
						dimensionKey = delGenerateObject(this, filter);
						break;
					case AvailableLightCustomReportNonDateKey.DscpValue:
						// With hop priority the key is null. Otherwise it is the trace-route's
						// value, or null when raw data is absent.
						dimensionKey = this.PrioritizeDimensionsFromHopData ? (byte?) null : _rawData?.DscpValue;
						break;
					case AvailableLightCustomReportNonDateKey.EcnValue:
						dimensionKey = this.PrioritizeDimensionsFromHopData ? (byte?) null : _rawData?.EcnValue;
						break;
					case AvailableLightCustomReportNonDateKey.ErrorMessage:
					case AvailableLightCustomReportNonDateKey.HttpStatusCode:
						// The trace-route decides unless hop priority is set. Then the last hop
						// uses the destination ping's error code, and other hops use the base
						// record's handling.
						if (_rawData != null && !this.PrioritizeDimensionsFromHopData)
						{
							dimensionKey = _rawData.GetDimensionKey(filter, delGenerateObject);
						}
						else if (UseDestinationPing(null))
						{
							int? errorCode = _rawData.DestinationPing?.ErrorCode;
							// Only a null error code falls back to the generator, so an error code
							// of 0 is still returned as the key 0.
							dimensionKey = errorCode != null ? (object) errorCode.GetValueOrDefault() : delGenerateObject(this, filter);
						}
						else
						{
							dimensionKey = base.GetDimensionKey(filter, delGenerateObject);
						}
						break;
					case AvailableLightCustomReportNonDateKey.FinalAddress:
						dimensionKey = FinalAddress;
						break;
					case AvailableLightCustomReportNonDateKey.HopHostHopName:
						dimensionKey = UseDestinationPing(null) ? _rawData.DestinationPing?.Ping?.HostName ?? delGenerateObject(this, filter) : _hopData.HostName ?? delGenerateObject(this, filter);
						break;
					case AvailableLightCustomReportNonDateKey.IsLastRecordTraceRoute:
						// Boxed as the int 1 or 0, not as a bool.
						dimensionKey = IsLastRecord ? 1 : 0;
						break;
					case AvailableLightCustomReportNonDateKey.MplsLabel:
						// The first MPLS object is used only when it is a string. Any other
						// non-null type is replaced by generator output, and null stays null.
						if (UseDestinationPing(null))
						{
							dimensionKey = _rawData?.DestinationPing?.Ping?.MplsDataFirstObject;
							if (dimensionKey != null && dimensionKey is string == false)
							{
								dimensionKey = delGenerateObject(_rawData.DestinationPing, filter);
							}
						}
						else
						{
							dimensionKey = _hopData.Ping?.MplsDataFirstObject;
							if (dimensionKey != null && dimensionKey is string == false)
							{
								dimensionKey = delGenerateObject(this, filter);
							}
						}
						break;
					case AvailableLightCustomReportNonDateKey.NodeAddress:
						// Copied from the trace-route in Update, so it stays at its earlier value
						// when Update had no raw data.
						dimensionKey = NodeAddress;
						break;
					case AvailableLightCustomReportNonDateKey.PingBottleneckMtuBounded:
						// The bounded dimension is answered from BottleneckMtuIndex on both the
						// destination ping path and the hop path.
						if (_rawData != null && !this.PrioritizeDimensionsFromHopData)
						{
							dimensionKey = _rawData.GetDimensionKey(filter, delGenerateObject);
						}
						else if (UseDestinationPing(null))
						{
							dimensionKey = _rawData.DestinationPing?.Ping?.BottleneckMtuIndex;
						}
						else
						{
							dimensionKey = _hopData.BottleneckMtuIndex;
						}
						break;
					case AvailableLightCustomReportNonDateKey.InboundTimeForEachHopTraceRoute:
					case AvailableLightCustomReportNonDateKey.OutboundTimeForEachHopTraceRoute:
					case AvailableLightCustomReportNonDateKey.ResponseHostAddress:
						dimensionKey = delGenerateObject(this, filter);
						break;
					case AvailableLightCustomReportNonDateKey.SslCertificateIssuer:
						// The issuer is copied from the trace-route in Update. When it is null,
						// the generator supplies the key.
						dimensionKey = this.SslCertificateIssuer ?? delGenerateObject(this, filter);
						break;
					case AvailableLightCustomReportNonDateKey.HopNetworkType:
						// Cast to byte, so the key is the enum's numeric value rather than the
						// enum itself.
						dimensionKey = (byte) HopNetworkType;
						break;
					case AvailableLightCustomReportNonDateKey.TransactionStepIndex:
						dimensionKey = TransactionStepIndex;
						break;
					case AvailableLightCustomReportNonDateKey.TransportLayerECN:
						dimensionKey = TransportLayerEcn;
						break;
					default:
						// Any other filter is answered by the trace-route, and is null when raw
						// data is absent.
						dimensionKey = _rawData?.GetDimensionKey(filter, delGenerateObject);
						break;
				}
			}
			else if (_rawData != null)
			{
				// Without hop data, the trace-route answers every filter, hop-specific ones
				// included.
				dimensionKey = _rawData.GetDimensionKey(filter, delGenerateObject);
			}

			return dimensionKey;
		}

		/// <summary>
		/// Returns null when no source has a value. The pattern for most metrics is: the
		/// trace-route unless hop priority is set, then the destination ping on the last hop, then
		/// the hop.
		/// </summary>
		public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, Common.ReportAggregationHelperData helperData)
		{
			double? value = null;

			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.Fetches:
				case AvailablePartitionTestReportMetricType.FetchesPage:
					// Fetch counts come from the monitor record's own raw data, and are null when
					// either part is missing.
					value = MonitorRawData?.RawData?.GetMetricValue(metricType, helperData);
					break;
				case AvailablePartitionTestReportMetricType.CountAddressesPingTraceRoute:
					value = (UseDestinationPing(helperData)
						? _rawData.DestinationPing.Ping?.CountAddresses
						: _hopData?.Ping?.CountAddresses) ?? (double?) null;
					break;
				// Counted only on the last hop, so a trace-route adds one match per alert group
				// rather than one per hop.
				case AvailablePartitionTestReportMetricType.CountAlertGroupsMatched:
					if (IsLastHop && _rawData != null && !PrioritizeDimensionsFromHopData)
					{
						// The value is 1 when the trace-route's triggered alert group items
						// contain the helper's indicator id, and 0 otherwise, including when that
						// dictionary is null. On other hops the value stays null.
						bool match = _rawData.DictionaryTriggeredAlertGroupItemIds?.ContainsKey(helperData.InsightIndicatorId) == true;

						value = match ? 1 : 0;
					}
					break;
				case AvailablePartitionTestReportMetricType.CountHopAddresses:
					if (_rawData != null && !PrioritizeDimensionsFromHopData)
					{
						value = _rawData.GetMetricValue(metricType, helperData);
					}
					else if (_hopData != null)
					{
						// With hop priority or no raw data, each hop counts as exactly one
						// address.
						value = 1;
					}
					break;
				case AvailablePartitionTestReportMetricType.Jitter:
					if (_rawData != null && !PrioritizeDimensionsFromHopData)
					{
						value = _rawData.GetMetricValue(metricType, helperData);
					}
					else if (UseDestinationPing(helperData))
					{
						value = _rawData.DestinationPing?.Ping.Jitter;
					}
					else if (_hopData != null)
					{
						value = _hopData.Jitter;
					}
					break;
				case AvailablePartitionTestReportMetricType.CountHopAttempts:
					if (_rawData != null && !PrioritizeDimensionsFromHopData)
					{
						// Attempts and failures come only from the trace-route. With hop priority
						// or without raw data, the value stays null.
						value = _rawData.GetMetricValue(metricType, helperData);
					}
					break;
				case AvailablePartitionTestReportMetricType.CountHopFailures:
					if (_rawData != null && !PrioritizeDimensionsFromHopData)
					{
						value = _rawData.GetMetricValue(metricType, helperData);
					}
					break;
				case AvailablePartitionTestReportMetricType.BottleneckMtu:
					if (_rawData != null && !PrioritizeDimensionsFromHopData)
					{
						value = _rawData.GetMetricValue(metricType, helperData);
					}
					else if (UseDestinationPing(helperData))
					{
						value = _rawData.DestinationPing?.Ping.BottleneckMtu ?? (double?) null;
					}
					else if (_hopData != null && 0 < _hopData.BottleneckMtu)
					{
						value = _hopData.BottleneckMtu;
					}
					break;
				case AvailablePartitionTestReportMetricType.PacketLossPct:
				case AvailablePartitionTestReportMetricType.PacketLossPercent:
					if (UseDestinationPing(helperData))
					{
						// The destination ping's loss is used as is. Hops report the nullable
						// loss, so a hop with no data gives null rather than a number.
						value = _rawData.DestinationPing.PacketLossPct;
					}
					else if (_hopData != null)
					{
						value = _hopData.PacketLossPctNullable;
					}
					break;
				case AvailablePartitionTestReportMetricType.PacketsSent:
				case AvailablePartitionTestReportMetricType.PacketsSentPingTraceRoute:
					// Packets sent come from the destination ping's count on the last hop, and
					// from the hop's count otherwise.
					if (UseDestinationPing(helperData))
					{
						value = _rawData.DestinationPing.CountPacketsSent;
					}
					else if (_hopData != null)
					{
						value = _hopData.PacketsSent;
					}
					break;
				case AvailablePartitionTestReportMetricType.PacketsSentSuccessPingTraceRoute:
					// Successful packets follow the same source choice as PacketsSent.
					if (UseDestinationPing(helperData))
					{
						value = _rawData.DestinationPing.CountPacketsSentSuccess;
					}
					else if (_hopData != null)
					{
						value = _hopData.PacketsSentSuccess;
					}
					break;
				case AvailablePartitionTestReportMetricType.RoundTripTime:
				case AvailablePartitionTestReportMetricType.RoundTripTimeMSec:
				case AvailablePartitionTestReportMetricType.RoundTripTimePingTraceRoute:
				case AvailablePartitionTestReportMetricType.TransactionStepTotalTime:
					// RoundTripTimeMSec takes the destination ping on any hop whenever raw data
					// has one and hop dimensions are not prioritized; the other round-trip
					// metrics, and the prioritized case, use it only when UseDestinationPing
					// holds. Everything else falls back to the hop's average.
					if ((metricType == AvailablePartitionTestReportMetricType.RoundTripTimeMSec && !PrioritizeDimensionsFromHopData && _rawData?.DestinationPing != null) || (PrioritizeDimensionsFromHopData && UseDestinationPing(helperData)))
					{
						value = _rawData?.DestinationPing.Ping.RoundTripTimeMSecAvg;
					}
					else if (_hopData != null)
					{
						value = _hopData.RoundTripTimeMSecAvg;
					}
					break;
				case AvailablePartitionTestReportMetricType.RoundTripTimeCoreWebVitals:
					if (_rawData != null && !PrioritizeDimensionsFromHopData)
					{
						value = _rawData.GetMetricValue(metricType, helperData);
					}
					else if (UseDestinationPing(helperData))
					{
						// With no packets sent the score is 0 rather than computed from empty loss
						// and time figures.
						int packetsSent = _rawData?.DestinationPing?.CountPacketsSent ?? 0;

						// For example, with packetsSent at 0 the score is 0 even if loss or time
						// values are present.
						value = 0 < packetsSent ? SyntheticUtility.CalculateSyntheticExperienceScoreForNetworkTests(_rawData.DestinationPing.PacketLossPct, _rawData.DestinationPing.RoundTripTimeMSecAvg) : 0;
					}
					else if (_hopData != null)
					{
						int packetsSent = _hopData?.PacketsSent ?? 0;

						value = 0 < packetsSent ? SyntheticUtility.CalculateSyntheticExperienceScoreForNetworkTests(_hopData.PacketLossPctNullable, _hopData.RoundTripTimeMSecAvg) : 0;
					}
					break;
				case AvailablePartitionTestReportMetricType.CountASNs:
					if (_rawData != null && !PrioritizeDimensionsFromHopData)
					{
						// With hop priority off, the trace-route's distinct ASN count is used.
						// Otherwise a hop counts 1 when its ASN is above 0, so a hop with ASN 0
						// gives 0.
						value = _rawData.CountASNs;
					}
					else if (UseDestinationPing(helperData))
					{
						value = _rawData.DestinationPing.Ping.GetAsnValue() > 0 ? 1 : 0;
					}
					else if (_hopData != null)
					{
						value = GetAsnValue() > 0 ? 1 : 0;
					}
					break;
				case AvailablePartitionTestReportMetricType.CountCities:
					if (_rawData != null && !PrioritizeDimensionsFromHopData)
					{
						value = _rawData.CountCities;
					}
					else if (UseDestinationPing(helperData))
					{
						// Cities count when CityId is set, while countries below count only when
						// CountryId is above 0.
						value = _rawData.DestinationPing.Ping.CityId != null ? 1 : 0;
					}
					else if (_hopData != null)
					{
						value = _hopData.CityId != null ? 1 : 0;
					}
					break;
				case AvailablePartitionTestReportMetricType.CountCountries:
					if (_rawData != null && !PrioritizeDimensionsFromHopData)
					{
						value = _rawData.CountCountries;
					}
					else if (UseDestinationPing(helperData))
					{
						value = _rawData.DestinationPing.Ping.CountryId > 0 ? 1 : 0;
					}
					else if (_hopData != null)
					{
						value = _hopData.CountryId > 0 ? 1 : 0;
					}
					break;
				case AvailablePartitionTestReportMetricType.CountUniqueHopsReached:
					if (_rawData != null && !PrioritizeDimensionsFromHopData)
					{
						// Unique hops reached are taken from the trace-route's hop address count.
						value = _rawData.CountHopAddresses;
					}
					else if (UseDestinationPing(helperData))
					{
						value = _rawData.DestinationPing.Ping.AddressStruct != null ? 1 : 0;
					}
					else if (_hopData != null)
					{
						value = _hopData.AddressStruct != null ? 1 : 0;
					}
					break;
				default:
					// Any metric not listed here is answered by the base record.
					value = base.GetMetricValue(metricType, helperData);
					break;
			}

			return value;
		}

		/// <summary>
		/// Returns whether the measurement received any input. The source choice follows
		/// GetMetricValue, but samples are fed into the measurement instead of being returned.
		/// </summary>
		public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, Common.ReportAggregationHelperData helperData)
		{
			// Graph measurements take the whole trace-route at once regardless of the metric type.
			if (measurement is TraceRouteGraphData graphData)
			{
				// A null helper falls back to DateTime.UtcNow for the aggregation time.
				graphData.Aggregate(_rawData, helperData?.UtcNow ?? DateTime.UtcNow, helperData);
				return true;
			}

			bool aggregated = false;

			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.Fetches:
				case AvailablePartitionTestReportMetricType.FetchesPage:
					aggregated = MonitorRawData?.RawData?.AggregateMeasurement(measurement, metricType, helperData) == true;
					break;
				case AvailablePartitionTestReportMetricType.CountAddressesPingTraceRoute:
					// The count is passed on as a nullable value, and the static helper decides
					// what to do with a missing one.
					aggregated = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, UseDestinationPing(helperData) ? _rawData.DestinationPing.Ping?.CountAddresses : _hopData?.Ping?.CountAddresses);
					break;
				case AvailablePartitionTestReportMetricType.CountAlertGroupsMatched:
					if (IsLastHop && _rawData != null && !PrioritizeDimensionsFromHopData)
					{
						// The measurement is incremented with the match result, and only on the
						// last hop, as in GetMetricValue.
						aggregated = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, _rawData.DictionaryTriggeredAlertGroupItemIds?.ContainsKey(helperData.InsightIndicatorId) == true);
					}
					break;
				case AvailablePartitionTestReportMetricType.CountHopAddresses:
					if (_rawData != null && !PrioritizeDimensionsFromHopData)
					{
						aggregated = _rawData.AggregateMeasurement(measurement, metricType, helperData);
					}
					else if (_hopData != null)
					{
						// helperData is dereferenced here, so this path expects a non-null helper.
						helperData.AggregateHops(measurement, 1);
						aggregated = true;
					}
					break;
				case AvailablePartitionTestReportMetricType.Jitter:
					if (_rawData != null && !PrioritizeDimensionsFromHopData)
					{
						aggregated = _rawData.AggregateMeasurement(measurement, metricType, helperData);
					}
					else if (UseDestinationPing(helperData))
					{
						aggregated = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _rawData?.DestinationPing?.Ping?.Jitter);
					}
					else if (_hopData != null)
					{
						double? value = _hopData.Jitter;

						// The hop's jitter is passed on as a nullable value, like the destination
						// ping path above.
						aggregated = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, value);
					}
					break;
				case AvailablePartitionTestReportMetricType.CountHopAttempts:
					if (_rawData != null && !PrioritizeDimensionsFromHopData)
					{
						aggregated = _rawData.AggregateMeasurement(measurement, metricType, helperData);
					}
					break;
				case AvailablePartitionTestReportMetricType.CountHopFailures:
					if (_rawData != null && !PrioritizeDimensionsFromHopData)
					{
						aggregated = _rawData.AggregateMeasurement(measurement, metricType, helperData);
					}
					break;
				case AvailablePartitionTestReportMetricType.BottleneckMtu:
					if (_rawData != null && !PrioritizeDimensionsFromHopData)
					{
						aggregated = _rawData.AggregateMeasurement(measurement, metricType, helperData);
					}
					else if (UseDestinationPing(helperData))
					{
						aggregated = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _rawData?.DestinationPing?.Ping?.BottleneckMtu);
					}
					else if (_hopData != null && 0 < _hopData.BottleneckMtu)
					{
						// Cast to int before aggregating, and only reached when the hop MTU is
						// above 0.
						aggregated = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, (int) _hopData.BottleneckMtu);
					}
					break;
				case AvailablePartitionTestReportMetricType.PacketLossPct:
				case AvailablePartitionTestReportMetricType.PacketLossPercent:
					if (UseDestinationPing(helperData))
					{
						// On the last hop, the destination ping aggregates the loss into the
						// measurement itself.
						aggregated = _rawData.DestinationPing.AggregateMeasurement(measurement, metricType, helperData);
					}
					else if (_hopData != null && 0 < _hopData.PacketsSent)
					{
						// For PacketLossPct, each round-trip slot adds one to the denominator and
						// each null slot (no reply) one to the numerator, so three slots with one
						// null add 1/3 to the running percentage.
						if (metricType == AvailablePartitionTestReportMetricType.PacketLossPct && measurement is PercentageMeasurement percentageMeasurement)
						{
							if (percentageMeasurement == null || _hopData == null)
							{
								break;
							}

							List<int?> listRoundTripTimes = _hopData.ListRoundTripTimes;

							if (listRoundTripTimes == null)
							{
								break;
							}

							foreach (int? roundTripTimesValue in listRoundTripTimes)
							{
								percentageMeasurement.Denominator++;
								if (roundTripTimesValue == null)
								{
									percentageMeasurement.Numerator++;
								}
							}

							aggregated = true;
						}
						else
						{
							// Any other measurement, including PacketLossPercent or PacketLossPct
							// into a non-percentage measurement, gets the hop's single loss value.
							aggregated = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _hopData.PacketLossPct);
						}
					}
					break;
				case AvailablePartitionTestReportMetricType.PacketsSent:
				case AvailablePartitionTestReportMetricType.PacketsSentPingTraceRoute:
					if (UseDestinationPing(helperData))
					{
						// On both paths the packet count is added as one increment, not one sample
						// per packet.
						aggregated = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, _rawData?.DestinationPing.CountPacketsSent);
					}
					else
					{
						aggregated = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, _hopData?.PacketsSent);
					}
					break;
				case AvailablePartitionTestReportMetricType.PacketsSentSuccessPingTraceRoute:
					if (UseDestinationPing(helperData))
					{
						// The destination ping's success count is cast to int before incrementing.
						aggregated = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, (int) _rawData.DestinationPing.CountPacketsSentSuccess);
					}
					else
					{
						aggregated = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, _hopData?.PacketsSentSuccess);
					}
					break;
				case AvailablePartitionTestReportMetricType.RoundTripTime:
				case AvailablePartitionTestReportMetricType.RoundTripTimeMSec:
				case AvailablePartitionTestReportMetricType.RoundTripTimePingTraceRoute:
				case AvailablePartitionTestReportMetricType.TransactionStepTotalTime:
					// Same selection as in GetMetricValue: the destination ping is read for
					// RoundTripTimeMSec whenever present unless hop dimensions are prioritized,
					// otherwise only through UseDestinationPing.
					if ((metricType == AvailablePartitionTestReportMetricType.RoundTripTimeMSec && !PrioritizeDimensionsFromHopData && _rawData?.DestinationPing != null) || (PrioritizeDimensionsFromHopData && UseDestinationPing(helperData)))
					{
						// Per-packet times on the Ping object are used first. Without them, the
						// per-packet arrays on the destination ping are used. Without those,
						// samples are rebuilt from the average.
						PingData pingData = _rawData.DestinationPing.Ping;
						bool isApdexBasedField = helperData.IsApdexBasedField;

						if (pingData != null)
						{
							// For example, [10, null, 30] gives 10 and 30 for plain fields, and
							// 10, long.MaxValue and 30 for Apdex fields.
							List<int?> list = pingData.ListRoundTripTimes;
							int count = list?.Count ?? 0;

							for (int i = 0; i < count; i++)
							{
								int? number = list[i];

								if (number != null)
								{
									measurement.Aggregate(number.Value);
								}
								else if (isApdexBasedField)
								{
									// A lost packet is fed as long.MaxValue only for Apdex-based
									// fields, so it counts as a failed sample there; for plain
									// averages lost packets are skipped.
									measurement.Aggregate(long.MaxValue);
								}
							}

							// True whenever the list has entries, even if all of them were null
							// and none were fed for a plain field.
							aggregated = 0 < count;
						}
						else if (0 < _rawData.DestinationPing.CountPacketsSent)
						{
							ushort receiveCount = _rawData.DestinationPing.CountPacketsSentSuccess;
							ushort totalCount = _rawData.DestinationPing.CountPacketsSent;
							// Apdex fields loop over every sent packet so that lost ones add a
							// long.MaxValue sample; other fields only loop over received packets.
							// With 5 sent and 3 received, Apdex gets 3 times plus 2 maxima, plain
							// fields get 3 times.
							int loopCount = isApdexBasedField ? totalCount : receiveCount;

							aggregated = 0 < loopCount;

							if (!aggregated)
							{
								break;
							}

							for (byte n = 0; n < loopCount; n++)
							{
								if (n < receiveCount)
								{
									// Received times are read in order from
									// ArrayRoundTripTimesMSecSuccess, and indexes from
									// receiveCount upward are lost packets.
									measurement.Aggregate(_rawData.DestinationPing.ArrayRoundTripTimesMSecSuccess[n]);
								}
								else
								{
									measurement.Aggregate(long.MaxValue);
								}
							}
						}
						else
						{
							// Without per-packet data, samples are rebuilt from the average and
							// the loss percentage: each received packet contributes the average,
							// and each lost one long.MaxValue when the field is Apdex-based.
							int? roundTripAverage = _rawData.DestinationPing.RoundTripTimeMSecAvg;

							// A missing average only stops the loop for non-Apdex fields; Apdex
							// fields go on to count lost packets as failures.
							if (roundTripAverage == null && isApdexBasedField == false)
							{
								break;
							}

							// The loss percentage is turned into transmit and receive counts. If
							// that conversion fails, nothing is aggregated.
							aggregated = SyntheticNodePingRawData.ConvertPacketLossPctToPackets(_rawData.DestinationPing.PacketLossPct, out byte transmitCount, out byte receiveCount);

							if (!aggregated)
							{
								break;
							}

							// Only Apdex fields can reach here with a null average, and then each
							// received packet adds 0.
							int value = roundTripAverage.GetValueOrDefault();

							for (byte n = 0; n < receiveCount; n++)
							{
								measurement.Aggregate(value);
							}

							if (!isApdexBasedField)
							{
								break;
							}

							for (byte n = receiveCount; n < transmitCount; n++)
							{
								measurement.Aggregate(long.MaxValue);
							}
						}
					}
					else if (_hopData != null)
					{
						// In this branch, aggregated holds the result of the last sample fed. An
						// empty list, or only nulls for a plain field, leaves it false.
						List<int?> selectedListRoundTripTimes = _hopData.ListRoundTripTimes;

						if (selectedListRoundTripTimes != null)
						{
							foreach (int? value in selectedListRoundTripTimes)
							{
								if (value != null)
								{
									aggregated = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, value);
								}
								else if (helperData.IsApdexBasedField)
								{
									aggregated = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, (long) long.MaxValue);
								}
							}
						}
					}
					break;
				case AvailablePartitionTestReportMetricType.RoundTripTimeCoreWebVitals:
					{
						// Starts at 0 so a record with neither raw data nor hop data still
						// aggregates a score of 0.
						double? value = 0;

						if (_rawData != null && !PrioritizeDimensionsFromHopData)
						{
							// Any path that yields a score feeds it as one sample. A null from the
							// trace-route skips aggregation.
							value = _rawData.GetMetricValue(metricType, helperData);
						}
						else if (UseDestinationPing(helperData))
						{
							int packetsSent = _rawData?.DestinationPing?.CountPacketsSent ?? 0;

							// Same score rule as GetMetricValue: no packets sent gives 0,
							// otherwise the score is computed from loss and average time.
							value = 0 < packetsSent ? SyntheticUtility.CalculateSyntheticExperienceScoreForNetworkTests(_rawData.DestinationPing.PacketLossPct, _rawData.DestinationPing.RoundTripTimeMSecAvg) : 0;
						}
						else if (_hopData != null)
						{
							int packetsSent = _hopData?.PacketsSent ?? 0;

							value = packetsSent > 0 ? SyntheticUtility.CalculateSyntheticExperienceScoreForNetworkTests(_hopData.PacketLossPctNullable, _hopData.RoundTripTimeMSecAvg) : 0;
						}

						if (value != null)
						{
							measurement.Aggregate(value.Value);
							aggregated = true;
						}
					}
					break;
				case AvailablePartitionTestReportMetricType.CountASNs:
					if (_rawData != null && !PrioritizeDimensionsFromHopData)
					{
						aggregated = _rawData.AggregateMeasurement(measurement, metricType, helperData);
					}
					else if (UseDestinationPing(helperData))
					{
						// An ASN of 0 or a missing ASN is not aggregated, so it does not count as
						// a distinct ASN.
						int value = _rawData?.DestinationPing?.Ping?.GetAsnValue() ?? 0;

						if (value > 0)
						{
							aggregated = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, value);
						}
					}
					else
					{
						// Also reached without hop data, where GetAsnValue gives 0 and nothing is
						// aggregated.
						int value = GetAsnValue();

						if (value > 0)
						{
							aggregated = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, value);
						}
					}
					break;
				case AvailablePartitionTestReportMetricType.CountCities:
					if (_rawData != null && !PrioritizeDimensionsFromHopData)
					{
						aggregated = _rawData.AggregateMeasurement(measurement, metricType, helperData);
					}
					else if (UseDestinationPing(helperData))
					{
						// CityId is passed as a nullable value, and the static helper decides how
						// to treat a missing city.
						aggregated = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _rawData?.DestinationPing?.Ping?.CityId);
					}
					else if (_hopData != null)
					{
						aggregated = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _hopData.CityId);
					}
					break;
				case AvailablePartitionTestReportMetricType.CountCountries:
					if (_rawData != null && !PrioritizeDimensionsFromHopData)
					{
						aggregated = _rawData.AggregateMeasurement(measurement, metricType, helperData);
					}
					else if (UseDestinationPing(helperData))
					{
						int value = _rawData.DestinationPing.Ping.CountryId;

						// Country ids of 0 or below are skipped, matching CountCountries in
						// GetMetricValue.
						if (0 < value)
						{
							aggregated = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, value);
						}
					}
					else if (_hopData != null)
					{
						int value = _hopData.CountryId;

						if (0 < value)
						{
							aggregated = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, value);
						}
					}
					break;
				case AvailablePartitionTestReportMetricType.CountUniqueHopsReached:
					if (_rawData != null && !PrioritizeDimensionsFromHopData)
					{
						aggregated = _rawData.AggregateMeasurement(measurement, metricType, helperData);
					}
					else if (UseDestinationPing(helperData))
					{
						if (_rawData?.DestinationPing?.Ping?.AddressStruct != null)
						{
							// The address is reduced to a 64-bit hash, so distinct hops are
							// counted by that hash value.
							aggregated = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _rawData?.DestinationPing?.Ping?.AddressStruct?.GetIPAddressAsHash64());
						}
					}
					else if (_hopData?.AddressStruct != null)
					{
						// A hop without an address adds nothing, so it does not count as reached.
						aggregated = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, _hopData.AddressStruct.Value.GetIPAddressAsHash64());
					}
					break;
				default:
					aggregated = base.AggregateMeasurement(measurement, metricType, helperData);
					break;
			}

			return aggregated;
		}

		public override bool HandleMacros(string keyword, string[] parameters, out string result)
		{
			result = null;
			// Keywords match case-insensitively; unknown ones go to the base handler, and a null
			// result means unhandled.
			keyword = keyword.ToLowerInvariant();

			switch (keyword)
			{
				case "matchedprefix":
					// Missing values give an empty, non-null result, so these three keywords count
					// as handled even without hop data.
					result = _hopData?.MatchedPrefix ?? string.Empty;
					break;
				case "pingpacketlosspct":
					result = _hopData?.PacketLossPctNullable?.ToString() ?? string.Empty;
					break;
				case "pingroundtriptime":
					result = _hopData?.RoundTripTimeMSecAvg == null ? string.Empty : _hopData.RoundTripTimeMSecAvg.ToString();
					break;
				default:
					// The lowered keyword is passed on, so base keywords are matched in lower case
					// too.
					base.HandleMacros(keyword, parameters, out result);
					break;
			}
			return result != null;
		}

		public override IEnumerable<StackMapServiceData> GetStackMapServiceData()
		{
			// Returns null rather than an empty sequence when the set is null or empty. The Select
			// is lazy, so HasErrorAny and TotalTimeMSec are read when the caller enumerates it.
			if (SetStackMapServicesUsed == null || SetStackMapServicesUsed.Count == 0)
			{
				return null;
			}

			// Each stack map service gets one record, counted as a failure when any error is set.
			return SetStackMapServicesUsed.Select(c => new StackMapServiceData
			{
				CountRecords = 1,
				CountRecordFailures = (short) (HasErrorAny ? 1 : 0),
				StackMapServiceId = c,
				RawData = this,
				StartToEndTimeMsec = TotalTimeMSec,
				AdditionalMonitorRawData = this
			});
		}

		/// <summary>
		/// Adds one "Hop-Data" header column, matched by the single cell in
		/// GetMonitorContentAdditional.
		/// </summary>
		protected override string GetMonitorHeaderAdditional(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();

			writer.Th("Hop-Data");
			return writer.ToString();
		}

		protected override string GetMonitorContentAdditional(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();

			// Without hop data, a non-breaking space fills the cell, so each row keeps the same
			// number of columns as the header.
			writer.Td(_hopData != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _hopData) : "&nbsp;");
			return writer.ToString();
		}

		/// <summary>
		/// Returns 0 when there is no hop data, and otherwise whatever the hop reports.
		/// </summary>
		public int GetAsnValue()
		{
			return _hopData?.GetAsnValue() ?? 0;
		}

		/// <summary>
		/// AddressStruct, GetDimensionKey and SetErrorCode pass a null helper. There, only
		/// IsLastHop, the destination ping and ForceLastHopMetrics decide.
		/// </summary>
		public bool UseDestinationPing(Common.ReportAggregationHelperData helperData)
		{
			// The destination ping replaces hop data only on the last hop, only when the
			// trace-route carries a destination ping, and only when neither the aggregation helper
			// nor ForceLastHopMetrics asks for the hop's own values. A null helper counts as not
			// preferring the last hop.
			return IsLastHopWithRawDestinationPing && helperData?.PreferLastHop != true && ForceLastHopMetrics == false;
		}

		public void Update(SyntheticNodeTraceRouteRawData rawData, SyntheticNodeTraceRouteRawHopData hopData, ushort transactionStepIndex, bool prioritizeDimensionsFromHopData = false, bool isTransactionalQuery = true, bool isLastHop = false, bool isDestinationHopReachable = false)
		{
			_rawData = rawData;
			// Null when rawData is null, which then clears any earlier FinalAddress.
			FinalAddress = rawData?.AddressStruct;
			this.TransactionStepIndex = transactionStepIndex;
			PrioritizeDimensionsFromHopData = prioritizeDimensionsFromHopData;

			// Without raw data, the base fields copied in this block keep whatever values they had
			// before.
			if (_rawData != null)
			{
				// These copies make base-record lookups such as NodeAddress, SslCertificateIssuer
				// and the stack map services answer with the trace-route's values.
				MonitorRawData = _rawData.MonitorRawData;
				this.ActualRuntimeUtc = _rawData.ActualRuntimeUtc;
				this.HasDestinationPing = _rawData.HasDestinationPing;
				this.NodeAddress = _rawData.NodeAddress;
				this.SslCertificateIssuer = _rawData.SslCertificateIssuer;
				this.SetInternetServicesUsed = _rawData.SetInternetServicesUsed;
				this.SetStackMapServicesUsed = _rawData.SetStackMapServicesUsed;
			}
			this.IsDestinationHopReachable = isDestinationHopReachable;
			this.IsLastHop = isLastHop;
			// The hop update runs after raw data is stored because it reads _rawData for the
			// network type, and error codes depend on PrioritizeDimensionsFromHopData, which must
			// already be set.
			Update(hopData);
		}

		/// <summary>
		/// Called only from the public Update, after IsLastHop is set. SetErrorCode goes through
		/// UseDestinationPing, which reads IsLastHop.
		/// </summary>
		private void Update(SyntheticNodeTraceRouteRawHopData hopData)
		{
			IPAddressStruct? address = hopData?.AddressStruct;

			_hopData = hopData;

			// The network type is judged against the trace-route's target address, so a hop equal
			// to the target is the Destination; without raw data the type and URL fields are reset
			// so stale values from a previous Update do not remain.
			if (_rawData != null)
			{
				this.HopNetworkType = GetHopNetworkType(address, _rawData.AddressStruct);
				this.MonitorVersion = _rawData.MonitorVersion;
				// URL and hash are copied together, so the hop record reports the trace-route's
				// URL.
				this.SetUrlAndHash(_rawData.Url, _rawData.UrlHashDJB2);
				this.TransportLayerEcn = _rawData.TransportLayerEcnId;
			}
			else
			{
				this.HopNetworkType = AvailableTraceRouteHopNetworkType.Undefined;
				this.MonitorVersion = null;
				this.SetUrlAndHash(null, null);
				this.TransportLayerEcn = null;
			}

			if (_hopData != null)
			{
				// The address and total time only change when hop data is given; with null hop
				// data the previous values are kept.
				this.AddressStruct = address;
				this.TotalTimeMSec = _hopData.SpanMSec;
			}
			// Error fields are recomputed on every Update, so they reflect the current raw data,
			// hop data and flags.
			SetErrorCode();
		}

		/// <summary>
		/// Public, so the error fields can be refreshed after changing
		/// PrioritizeDimensionsFromHopData or ForceLastHopMetrics, since those setters do not do it
		/// themselves.
		/// </summary>
		public void SetErrorCode()
		{
			int errorCode;

			// With raw data and no hop priority, the trace-route's error code applies to every hop
			// and is classified with the trace-route rules; connection errors are never flagged on
			// this path.
			if (_rawData != null && !PrioritizeDimensionsFromHopData)
			{
				errorCode = _rawData.ErrorCode;

				ErrorCode = errorCode;
				HasErrorConnection = false;

				if (errorCode != 0)
				{
					HasErrorAny = true;
					// Each flag is set by the trace-route's own classification of the same code.
					HasErrorDns = TraceRouteData.IsErrorDns(errorCode);
					HasErrorObjectContentSystem = TraceRouteData.IsErrorObjectContentSystem(errorCode);
					HasErrorPageContent = TraceRouteData.IsErrorPageContent(errorCode);
					HasErrorTimeout = TraceRouteData.IsErrorTimeout(errorCode);
				}
				else
				{
					HasErrorAny = false;
					HasErrorDns = false;
					HasErrorObjectContentSystem = false;
					HasErrorPageContent = false;
					HasErrorTimeout = false;
				}
				return;
			}
			// When hop data is prioritized or raw data is absent, the error comes from a ping
			// failure status: the destination ping's when UseDestinationPing holds, otherwise the
			// hop's own. Zero means no error.
			errorCode = (int) ((UseDestinationPing(null) ? _rawData?.DestinationPing?.Ping?.FailureStatus : _hopData?.FailureStatus) ?? 0);

			ErrorCode = errorCode;
			// Content-related flags are cleared on the ping path; only the connection, DNS and
			// timeout flags follow the ping code.
			HasErrorObjectContentSystem = false;
			HasErrorPageContent = false;

			if (errorCode != 0)
			{
				HasErrorAny = true;
				// The ping classifiers decide each flag from the failure status. For example, any
				// nonzero status sets HasErrorAny, and the other flags depend on its value.
				HasErrorConnection = PingData.IsErrorConnection(errorCode);
				HasErrorDns = PingData.IsErrorDns(errorCode);
				HasErrorTimeout = PingData.IsErrorTimeout(errorCode);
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
