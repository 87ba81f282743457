/*
 * Holds one ping's results for one host: address, host name, per-packet round trip times with null
 * for a lost packet, failure status, span, geography, ASN, MPLS, prefix, network device and MTU
 * values, and an optional PingProbeContainer. Many getters fall back to the container when the
 * node's own field is empty, and assigning ProbeContainer replaces the node's round trip list with
 * the container's. Packet counts, loss, min, max, average and jitter are derived from that list on
 * each access, and use the stored legacy counters only when the list is empty. The binary, JSON
 * array, both JSON dictionary forms and XML readers reset state first, then let the version gate
 * later fields.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.Calculations;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
   /// <summary>
   /// This is a flyweight that contains the eight significant numbers from a ping, however
   /// if the ping is part of a trace route the fields <see cref="SyntheticNodeTraceRouteRawData.RouterId"/>, 
   /// <see cref="SyntheticNodeTraceRouteRawData.StandardDeviationMSec"/> and <see cref="SyntheticNodeTraceRouteRawDeviceData.ListPingData"/>
   /// from <see cref="SyntheticNodeTraceRouteRawData"/> are utilized.
   /// </summary>
   [Serializable, CPDataContractAttribute((ushort)47), DataContract]
   public class PingData : BaseVersionedData, ICloneable, IComparable<PingData>, IDiagnosticData, IEquatable<PingData>, IJsonReaderWriter, IPingProperties, IAddressHostProperties, IRandomize, ITextWriter
   {
      //
      // Object Constants
      //

      public const byte CurrentVersionValue = 15;
      /// <summary>
      /// ClassName prefixes every randomize key below, so each key reads as "PingData." followed by
      /// the field, for example "PingData.Version".
      /// </summary>
      public const string ClassName = "PingData";

      // Randomize Parameter Keys

      public const string RandomizeVersionKey = ClassName + ".Version";
      /// <summary>
      /// Each key is paired with a static RandomizeParameter further down that is built with the
      /// same key, and Randomize passes that parameter to RandomizeUtility together with the
      /// caller's parameters dictionary.
      /// </summary>
      public const string RandomizeAddressByteKey = ClassName + ".AddressByte";
      public const string RandomizeAsnValuesKey = ClassName + ".AsnValues";
      public const string RandomizeBottleneckMtuKey = ClassName + ".BottleneckMtu";
      public const string RandomizeBufferSizeKey = ClassName + ".BufferSize";
      public const string RandomizeContinuousFrequencyMSecKey = ClassName + ".ContinuousFrequencyMSec";
      public const string RandomizeCountryIdKey = ClassName + ".CountryId";
      public const string RandomizeCityIdKey = ClassName + ".CityId";
      public const string RandomizeFailureStatusKey = ClassName + ".FailureStatus";
      public const string RandomizeHasBottleneckMtuKey = ClassName + ".HasBottleneckMtu";
      public const string RandomizeHasCityIdKey = ClassName + ".HasCityId";
      public const string RandomizeHasCountryIdKey = ClassName + ".HasCountryId";
      public const string RandomizeHasMatchedPrefixKey = ClassName + ".HasMatchedPrefix";
      public const string RandomizeHasMplsDataKey = ClassName + ".HasMplsData";
      public const string RandomizeHasNetworkDeviceIdKey = ClassName + ".HasNetworkDeviceId";
      public const string RandomizeHasNetworkDeviceNameKey = ClassName + ".HasNetworkDeviceName";
      public const string RandomizeHasProbeDataKey = ClassName + ".HasProbeData";
      public const string RandomizeHasStateIdKey = ClassName + ".HasStateId";
      public const string RandomizeHostNameKey = ClassName + ".HostName";
      public const string RandomizeIsFromDebugOnFailureKey = ClassName + ".IsFromDebugOnFailure";
      public const string RandomizeMatchedPrefixCidrBitsKey = ClassName + ".MatchedPrefixCidrBits";
      public const string RandomizeNetworkDeviceIdKey = ClassName + ".NetworkDeviceId";
      public const string RandomizeNetworkDeviceNameKey = ClassName + ".NetworkDeviceName";
      public const string RandomizeNetworkDeviceTypeKey = ClassName + ".NetworkDeviceType";
      public const string RandomizeMplsBottomOfStackKey = ClassName + ".MplsBottomOfStack";
      public const string RandomizeMplsDataKey = ClassName + ".MplsData";
      public const string RandomizeMplsLabelKey = ClassName + ".MplsLabel";
      public const string RandomizeMplsQualityOfServiceKey = ClassName + ".MplsQualityOfService";
      public const string RandomizeMplsTtlKey = ClassName + ".MplsTtl";
      public const string RandomizePacketsSentKey = ClassName + ".PacketsSent";
      public const string RandomizePacketsSentSuccessKey = ClassName + ".PacketsSentSuccess";
      public const string RandomizePingTypeKey = ClassName + ".PingType";
      public const string RandomizeStateIdKey = ClassName + ".StateId";
      public const string RandomizeRoundTripTimeMSecAvgKey = ClassName + ".RoundTripTimeMSecAvg";
      public const string RandomizeRoundTripTimeMSecMaxKey = ClassName + ".RoundTripTimeMSecMax";
      public const string RandomizeRoundTripTimeMSecMinKey = ClassName + ".RoundTripTimeMSecMin";
      public const string RandomizeTimeoutMSecKey = ClassName + ".TimeoutMSec";
      public const string RandomizeSpanMSecKey = ClassName + ".SpanMSec";

      /// <summary>
      /// NA stands in for a missing address in ToString, the text writer and the monitor row, and
      /// for a missing jitter in the monitor row.
      /// </summary>
      public const string NA = "NA";

      //
      // Binary Constants
      //

      // Count of JSON array entries per version.

      private const int JsonSizeV1 = 11;

      /// <summary>
      /// JsonSize picks one of these per version, and the value is used both as the capacity of the
      /// list Write(out JsonObject) builds and as the length passed to ValidateArray in
      /// Read(JsonObject). The resulting numbers are V1 11, V2 12, V3 13, V4 8, V5 9, V6 12, V7 13,
      /// V8 17, V9 18, V10 20, V11 21, V12 18, V13 19 and V15 21.
      /// </summary>
      private const int JsonSizeV2 = JsonSizeV1 + /* IsFromDebugOnFailure */ 1;

      private const int JsonSizeV3 = JsonSizeV2 + /* SpanMSec */ 1;

      /// <summary>
      /// JsonSizeV4 is not built on V3. From version 4 the positional array carries a single round
      /// trip array in place of the success, sent and average entries, and it has no max or min
      /// entries.
      /// </summary>
      private const int JsonSizeV4 = 8;

      private const int JsonSizeV5 = JsonSizeV4 + 1;

      private const int JsonSizeV6 = JsonSizeV5 + /* CountryId, StateId, CityId */ 3;

      private const int JsonSizeV7 = JsonSizeV6 + /* PingType */ 1;

      private const int JsonSizeV8 = JsonSizeV7 + /* MPLSLabel, MPLSBottomOfStack, MPLSQualityOfService, MPLSTTL */ 4;

      private const int JsonSizeV9 = JsonSizeV8 + /* MatchedPrefix */ 1;

      private const int JsonSizeV10 = JsonSizeV9 + /* NetworkDeviceId, NetworkDeviceType */ 2;

      private const int JsonSizeV11 = JsonSizeV10 + /* NetworkDeviceName */ 1;

      /// <summary>
      /// JsonSizeV12 is 18, three below JsonSizeV11. From version 12 the positional writer emits
      /// one MplsData entry where versions 8 to 11 emitted four MPLS entries.
      /// </summary>
      private const int JsonSizeV12 = JsonSizeV11 - 3;

      private const int JsonSizeV13 = JsonSizeV12 + /* ProbeContainer */ 1;

      private const int JsonSizeV15 = JsonSizeV13 + /* ContinuousFrequencyMSec, TimeoutMSec */ 2;

      // Randomize version parameters

      private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
      /// <summary>
      /// Randomize draws from these generators, and each is passed with the parameters dictionary
      /// to RandomizeUtility. Several value lists repeat an entry, such as the zeros in
      /// RandomizePingType, RandomizeHasCountryId, RandomizeContinuousFrequencyMSec and
      /// RandomizeTimeoutMSec.
      /// </summary>
      private static readonly RandomizeParameter RandomizeAddressByte = new RandomizeParameter(RandomizeAddressByteKey, (long)byte.MinValue, (long)byte.MaxValue);
      private static readonly RandomizeParameter RandomizeAsnValues = new RandomizeParameter(RandomizeAsnValuesKey, 0, 9999);
      private static readonly RandomizeParameter RandomizeBottleneckMtu = new RandomizeParameter(RandomizeBottleneckMtuKey, 100, 1800);
      private static readonly RandomizeParameter RandomizeBufferSize = new RandomizeParameter(RandomizeBufferSizeKey, 32, 1400);
      private static readonly RandomizeParameter RandomizeCountryId = new RandomizeParameter(RandomizeCountryIdKey, 1, 250);
      private static readonly RandomizeParameter RandomizeCityId = new RandomizeParameter(RandomizeCityIdKey, 1, 1000);
      /// <summary>
      /// Randomize draws a failure status only when a ping had both successes and failures. The
      /// value passes through the FailureStatus setter, so a value not defined in
      /// AvailablePingErrorCode becomes -1.
      /// </summary>
      private static readonly RandomizeParameter RandomizeFailureStatus = new RandomizeParameter(RandomizeFailureStatusKey, (long)11010, (long)-1, (long)11012, (long)11040, (long)11050);
      private static readonly RandomizeParameter RandomizHasBottleneckMtu = new BooleanRandomizeParameter(RandomizeHasBottleneckMtuKey, 50);
      private static readonly RandomizeParameter RandomizeHasCityId = new RandomizeParameter(RandomizeHasCityIdKey, (long)0, (long)0, (long)1);
      private static readonly RandomizeParameter RandomizeHasCountryId = new RandomizeParameter(RandomizeHasCountryIdKey, (long)0, (long)0, (long)0, (long)0, (long)1);
      private static readonly RandomizeParameter RandomizeHasMatchedPrefix = new BooleanRandomizeParameter(RandomizeHasMatchedPrefixKey, 50);
      private static readonly RandomizeParameter RandomizeHasMplsData = new BooleanRandomizeParameter(RandomizeHasMplsDataKey, 50);
      private static readonly RandomizeParameter RandomizeHasNetworkDeviceId = new BooleanRandomizeParameter(RandomizeHasNetworkDeviceIdKey, 25);
      private static readonly RandomizeParameter RandomizeHasNetworkDeviceName = new BooleanRandomizeParameter(RandomizeHasNetworkDeviceNameKey, 25);
      private static readonly RandomizeParameter RandomizeHasProbeData = new BooleanRandomizeParameter(RandomizeHasProbeDataKey, 50);
      private static readonly RandomizeParameter RandomizeHasStateId = new RandomizeParameter(RandomizeHasStateIdKey, (long)0, (long)0, (long)1);
      private static readonly RandomizeParameter RandomizeHostName = new EnglishStringRandomizeParameter(RandomizeHostNameKey, RandomizeStringCase.Any, 5, 12);
      private static readonly RandomizeParameter RandomizeIsFromDebugOnFailure = new BooleanRandomizeParameter(RandomizeIsFromDebugOnFailureKey);
      private static readonly RandomizeParameter RandomizeMatchedPrefixCidrBits = new RandomizeParameter(RandomizeMatchedPrefixCidrBitsKey, (long)23, (long)28);
      private static readonly RandomizeParameter RandomizeMplsBottomOfStack = new RandomizeParameter(RandomizeMplsBottomOfStackKey, (long)0, (long)1);
      private static readonly RandomizeParameter RandomizeMplsData = new EnglishStringRandomizeParameter(RandomizeMplsDataKey, 16, 24);
      private static readonly RandomizeParameter RandomizeMplsLabel = new RandomizeParameter(RandomizeMplsLabelKey, 0, 1048575); // 20 bits
      private static readonly RandomizeParameter RandomizeMplsQualityOfService = new RandomizeParameter(RandomizeMplsQualityOfServiceKey, (long)0, (long)7);
      private static readonly RandomizeParameter RandomizeMplsTtl = new RandomizeParameter(RandomizeMplsTtlKey, 0, 255);
      private static readonly RandomizeParameter RandomizeNetworkDeviceId = new RandomizeParameter(RandomizeNetworkDeviceIdKey, (long)0, (long)100);
      private static readonly RandomizeParameter RandomizeNetworkDeviceName = new EnglishStringRandomizeParameter(RandomizeNetworkDeviceNameKey, 8, 16);
      private static readonly RandomizeParameter RandomizeNetworkDeviceType = new RandomizeParameter(RandomizeNetworkDeviceTypeKey, 0, 7);
      private static readonly RandomizeParameter RandomizePacketsSent = new RandomizeParameter(RandomizePacketsSentKey, new long[] { 3, 3 + 2 });
      private static readonly RandomizeParameter RandomizePacketsSentSuccess = new RandomizeParameter(RandomizePacketsSentSuccessKey, 0, 10);
      /// <summary>
      /// Each drawn value goes through the PingType setter, so 0, or any value that is not a
      /// synthetic ping monitor type, ends up as null.
      /// </summary>
      private static readonly RandomizeParameter RandomizePingType = new RandomizeParameter(RandomizePingTypeKey, (long)0, (long)0, (long)0, (long)0, (long)0, (long)8, (long)11, (long)23);
      private static readonly RandomizeParameter RandomizeRoundTripTimeMSecAvg = new RandomizeParameter(RandomizeRoundTripTimeMSecAvgKey, 10, 100);
      private static readonly RandomizeParameter RandomizeRoundTripTimeMSecMax = new RandomizeParameter(RandomizeRoundTripTimeMSecMaxKey, 100, 200);
      private static readonly RandomizeParameter RandomizeRoundTripTimeMSecMin = new RandomizeParameter(RandomizeRoundTripTimeMSecMinKey, 1, 10);
      private static readonly RandomizeParameter RandomizeStateId = new RandomizeParameter(RandomizeStateIdKey, 1, 1000);
      private static readonly RandomizeParameter RandomizeSpanMSec = new RandomizeParameter(RandomizeSpanMSecKey, 1, 1500);
      private static readonly RandomizeParameter RandomizeContinuousFrequencyMSec = new RandomizeParameter(RandomizeContinuousFrequencyMSecKey, (long)0, (long)0, (long)0, (long)200, (long)500, (long)1000);
      private static readonly RandomizeParameter RandomizeTimeoutMSec = new RandomizeParameter(RandomizeTimeoutMSecKey, (long)0, (long)0, (long)0, (long)0, (long)0, (long)0, (long)0, (long)500, (long)1000, (long)1500);

      // JSON serialization constants

      private const string JsonSubKeyAddress = "Address";
      /// <summary>
      /// The JsonSubKey names are the long keys used by WriteDictionary, ReadDictionary and the XML
      /// Write and Read. The Abbr names are the short keys that WriteWithKeyCasing and
      /// ReadWithKeyCasing pass through GetJsonKey with the requested casing, and the CPMember
      /// attributes cite them as JsonKey.
      /// </summary>
      private const string JsonKeyAddressAbbr = "AD";
      private const string JsonSubKeyAsnValues = "Asn";
      private const string JsonKeyAsnValuesAbbr = "AS";
      private const string JsonSubKeyBottleneckMtu = "BottleneckMtu";
      private const string JsonKeyBottleneckMtuAbbr = "BM";
      private const string JsonSubKeyBufferSize = "BufferSize";
      private const string JsonKeyBufferSizeAbbr = "BS";
      private const string JsonKeyCityIdAbbr = "CI";
      private const string JsonKeyCountryIdAbbr = "CO";
      private const string JsonSubKeyFailureStatus = "FailureStatus";
      private const string JsonKeyFailureStatusAbbr = "FS";
      private const string JsonSubKeyHostName = "Host";
      private const string JsonKeyHostNameAbbr = "H";
      private const string JsonSubKeyIsFromDebugOnFailure = "FromDebugPrimaryHost";
      private const string JsonKeyIsFromDebugOnFailureAbbr = "FDPH";
      private const string JsonSubKeyMatchedPrefix = "MatchedPrefix";
      private const string JsonKeyMatchedPrefixAbbr = "MP";
      private const string JsonSubKeyMplsBottomOfStack = "MplsBoS";
      private const string JsonKeyMplsBottomOfStackAbbr = "MPLSB";
      private const string JsonSubKeyMplsData = "MplsData";
      private const string JsonKeyMplsDataAbbr = "MPLSD";
      private const string JsonSubKeyMplsLabel = "MplsLabel";
      private const string JsonKeyMplsLabelAbbr = "MPLSL";
      private const string JsonSubKeyMplsQualityOfService = "MplsQoS";
      private const string JsonKeyMplsQualityOfServiceAbbr = "MPLSQ";
      private const string JsonSubKeyMplsTtl = "MplsTtl";
      private const string JsonKeyMplsTtlAbbr = "MPLST";
      private const string JsonSubKeyNetworkDeviceId = "NetworkDevice";
      private const string JsonKeyNetworkDeviceIdAbbr = "ND";
      private const string JsonSubKeyNetworkDeviceName = "NetworkDeviceName";
      private const string JsonKeyNetworkDeviceNameAbbr = "NDN";
      private const string JsonSubKeyNetworkDeviceType = "NetworkDeviceType";
      private const string JsonKeyNetworkDeviceTypeAbbr = "NDT";
      private const string JsonKeyPacketsSent = "PacketsSent";
      private const string JsonKeyPacketsSentAbbr = "PS";
      private const string JsonSubKeyPacketsSentTotal = "Total";
      private const string JsonKeyPacketsSentTotalAbbr = "T";
      private const string JsonSubKeyPacketsSentFailed = "Failed";
      private const string JsonKeyPacketsSentFailedAbbr = "F";
      private const string JsonKeyPingTypeAbbr = "PT";
      private const string JsonKeyPacketsSentRoundTripTimes = "RoundTripTimes";
      private const string JsonKeyPacketsSentRoundTripTimesAbbr = "RTTS";
      private const string JsonKeyPacketsSentRoundTripTime = "RoundTripTime";
      private const string JsonKeyPacketsSentRoundTripTimeAbbr = "RTT";
      private const string JsonSubKeyPacketsSentRoundTripTimeAvg = "Avg";
      private const string JsonKeyPacketsSentRoundTripTimeAvgAbbr = "AV";
      private const string JsonSubKeyPacketsSentRoundTripTimeMax = "Max";
      private const string JsonKeyPacketsSentRoundTripTimeMaxAbbr = "MX";
      private const string JsonSubKeyPacketsSentRoundTripTimeMin = "Min";
      private const string JsonKeyPacketsSentRoundTripTimeMinAbbr = "MN";
      /// <summary>
      /// This has the same text as JsonKeyPacketsSentRoundTripTime. The XML writer uses it to name
      /// each child of the RoundTripTimes element, while the other constant names the nested
      /// avg/max/min dictionary under PacketsSent.
      /// </summary>
      private const string JsonSubKeyPacketsSentRoundTripTime = "RoundTripTime";
      /// <summary>
      /// In the long-key forms Duration carries _spanMSec only. The positional array and binary
      /// forms carry the TimeSpan as well.
      /// </summary>
      private const string JsonSubKeySpanMSec = "Duration";
      private const string JsonKeySpanMSecAbbr = "D";
      private const string JsonKeyStateIdAbbr = "ST";
      private const string JsonSubKeyJitter = "Jitter";
      private const string JsonKeyProbeContainer = "ProbeContainer";
      private const string JsonKeyProbeContainerAbbr = "PC";
      private const string JsonKeyContinuousFrequencyMSec = "ContinuousFrequencyMSec";
      private const string JsonKeyContinuousFrequencyMSecAbbr = "CF";
      private const string JsonKeyTimeoutMSec = "TimeoutMSec";
      private const string JsonKeyTimeoutMSecAbbr = "TO";

      // Binary serialization constants

      private const byte ByteKeyAddress = 1; // 0b_000_0001
      /// <summary>
      /// Each member gets a distinct ByteKey in its CPMember attribute. The exception is 17, which
      /// is shared by ListRoundTripTimes and ListRoundTripTimesProto; those two carry different
      /// UsageFlags, ReadWrite and Proto.
      /// </summary>
      private const byte ByteKeyAsnValues = 2; // 0b_0000_0010
      private const byte ByteKeyBufferSize = 3; // 0b_0000_0011
      private const byte ByteKeyCityId = 4; // 0b_0000_0100
      private const byte ByteKeyCountryId = 5; // 0b_0000_0101
      private const byte ByteKeyFailureStatus = 6; // 0b_0000_0110
      private const byte ByteKeyHostName = 7; // 0b_0000_0111
      private const byte ByteKeyIsFromDebugOnFailure = 8; // 0b_0000_1000
      private const byte ByteKeyMatchedPrefix = 9; // 0b_0000_1001
      private const byte ByteKeyMplsBottomOfStack = 10; // 0b_0000_1010
      private const byte ByteKeyMplsLabel = 11; // 0b_0000_1011
      private const byte ByteKeyMplsQualityOfService = 12; // 0b_0000_1100
      private const byte ByteKeyMplsTtl = 13; // 0b_0000_1101
      private const byte ByteKeyNetworkDeviceId = 14; // 0b_0000_1110
      private const byte ByteKeyNetworkDeviceName = 15; // 0b_0000_1111
      private const byte ByteKeyNetworkDeviceType = 16; // 0b_0001_0000
      private const byte ByteKeyPacketsSentRoundTripTimes = 17; // 0b_0001_0001
      private const byte ByteKeyPingType = 18; // 0b_0001_0010
      private const byte ByteKeySpanMSec = 19; // 0b_0001_0011
      private const byte ByteKeyStateId = 20; // 0b_0001_0100
      private const byte ByteKeyBottleneckMtu = 21; // 0b_0001_0101
      private const byte ByteKeyMplsData = 22; // 0b_0001_0110
      private const byte ByteKeyProbeContainer = 23; // 0b_0001_0111
      private const byte ByteKeyContinuousFrequencyMSec = 24; // 0b_0001_1000
      private const byte ByteKeyTimeoutMSec = 25; // 0b_0001_1001

      //
      // Flyweight Constants
      //

      internal const int MaxRoundTripTimes = byte.MaxValue;
      /// <summary>
      /// MaxRoundTripTimes (255) caps AddRoundTripTime, AddRoundTripTimes and every reader of a
      /// round trip array, matching the single count byte the binary form stores. The string limits
      /// here are passed to ConfigParameter.SetMember and to CPMember Max.
      /// </summary>
      private const int AsnValuesMaxLength = 32;
      private const int HostNameMaxLength = 255;
      private const int MatchPrefixMaxLength = 255;
      private const int NetworkDeviceNameMaxLength = 255;

      /// <summary>
      /// In display text "*" marks a lost packet or no successful packets, and "&lt;1" marks a
      /// measured time of 0 ms. AsnDelimiter separates ASNs inside AsnValues, and GetAsnValues
      /// splits on it.
      /// </summary>
      internal const string RoundTripTimeNull = "*";
      internal const string RoundTripTimeLessThanOne = "<1";
      internal const char AsnDelimiter = '|';
      internal static readonly string AsnDelimiterString = new string(AsnDelimiter, 1);
      /// <summary>
      /// This is only the starting capacity of a new round trip list; the list grows past it as
      /// entries are added.
      /// </summary>
      private const int DefaultCapacityRoundTripTimes = 5;

      /// <summary>
      /// SetPingErrorCodes holds every defined AvailablePingErrorCode. The FailureStatus setter
      /// uses it to store any undefined code as -1.
      /// </summary>
      internal static readonly HashSet<AvailablePingErrorCode> SetPingErrorCodes;

      static PingData()
      {
         // The set is filled once from Enum.GetValues, so a member added to the enum is accepted
         // by the FailureStatus setter without further changes here.
         SetPingErrorCodes = new HashSet<AvailablePingErrorCode>();
         foreach (AvailablePingErrorCode pingErrCode in Enum.GetValues(typeof(AvailablePingErrorCode)))
            SetPingErrorCodes.Add(pingErrCode);
      }

      //
      // Object Properties
      //

      /// <summary>
      /// Address of host after Dns resolved.
      /// </summary>
      [CPMember(ByteKeyAddress, JsonKey = JsonKeyAddressAbbr), IgnoreDataMember]
      public IPAddressStruct? AddressStructForSerialization
      {
         // AddressStructForSerialization exposes the raw _address with no probe container
         // fallback, so serializing it never copies a container address into the node's own field.
         get => _address;
         set => _address = value;
      }

      [DataMember(Name = JsonSubKeyAddress)]
      public FrameworkIPAddress AddressForSerliazation
      {
         // The getter goes through AddressStruct and therefore includes the container fallback,
         // unlike AddressStructForSerialization. The setter writes only _address.
         get => FrameworkIPAddress.FromIPAddressStruct(AddressStruct);
         set => _address = FrameworkIPAddress.ToIPAddressStruct(value);
      }

      public System.Net.IPAddress Address
      {
         get
         {
            // The value comes from AddressStruct, so a node without its own address reports the
            // container's address. It is null when neither has one.
            IPAddressStruct? address = AddressStruct;
            return address.HasValue ? address.GetValueOrDefault().ToIPAddressObject() : (System.Net.IPAddress)null;
         }
         set
         {
            _address = IPAddressStruct.FromIPAddress(value);
         }
      }

      [DataMember]
      public byte[] AddressBytes
      {
         // The getter derives the bytes from Address on every read, and the setter discards any
         // assigned value.
         get => Address?.GetAddressBytes();
         set
         {
         }
      }

      [IgnoreDataMember]
      public IPAddressStruct? AddressStruct
      {
         get
         {
            // The node's own address wins, and the probe container's AddressStruct is used only
            // when _address is null. The setter writes only _address, so the container is never
            // changed through this property.
            IPAddressStruct? address = _address ?? _probeContainer?.AddressStruct;
            return address;
         }
         set
         {
            _address = value;
         }
      }

      /// <summary>
      /// This uses the opposite order to AddressStruct: the container's first non-private address
      /// comes first, and the node's own _address is used only when there is no container or the
      /// container yields null. GetAsnValue uses it to decide whether a public address exists.
      /// </summary>
      public IPAddressStruct? AddressStructFirstNonPrivateNetworkPrioritized => _probeContainer?.AddressFirstNonPrivateNetworkPrioritzed ?? _address;

      /// <summary>
      /// ASN value from fist non-private network.
      /// </summary>
      public int? AsnValue
      {
         get
         {
            // The first ID is parsed from the node's own AsnValues string and kept only if it is
            // positive, otherwise the result is null. The container's first-group ASN is consulted
            // only when the node's string is null or empty, not when that string parses to zero or
            // less.
            int? asn = null;
            if (!String.IsNullOrEmpty(_asnValues))
            {
               int asnId = FeederGeographyIpRangeFlyweight.ParseFirstIdFromAsnValues(_asnValues);
               if (0 < asnId)
                  asn = asnId;
            }
            else if (HasProbeData)
               asn = _probeContainer.AsnValueFirstGroup;
            return asn;
         }
      }

      /// <summary>
      /// Fallback to <see cref="PingProbeContainer.AsnValuesFirstGroup"/> if this node has no ASN values itself.
      /// </summary>
      [CPMember(ByteKeyAsnValues, JsonKey = JsonKeyAsnValuesAbbr, Max = AsnValuesMaxLength),
       DataMember]
      public string AsnValues
      {
         // Reads fall back to the container's first group. Writes go to _asnValues through
         // ConfigParameter.SetMember with the 32-character limit and the randomize key.
         get => _asnValues ?? _probeContainer?.AsnValuesFirstGroup;
         set => ConfigParameter.SetMember(ref _asnValues, value, AsnValuesMaxLength, RandomizeAsnValuesKey, ConfigParameter.SetMemberOptions.None);
      }

      /// <summary>
      /// A BottleneckMtu of 0 means no value. ToString, the XML, text and monitor outputs skip it,
      /// and BottleneckMtuIndex returns null for it.
      /// </summary>
      [CPMember(ByteKeyBottleneckMtu, JsonKey = JsonKeyBottleneckMtuAbbr), DataMember]
      public ushort BottleneckMtu { get; set; }

      [CPMember(ByteKeyBufferSize, JsonKey = JsonKeyBufferSizeAbbr), DataMember]
      public short BufferSize
      {
         get => _bufferSize;
         set => _bufferSize = value;
      }

      /// <summary>
      /// Fallback to <see cref="PingProbeContainer.CityId"/> if this node has no city ID itself.
      /// </summary>
      [CPMember(ByteKeyCityId, JsonKey = JsonKeyCityIdAbbr), DataMember]
      public int? CityId
      {
         // The node's own city wins, then the container's city; the result is null when neither
         // has one.
         get => _cityId ?? _probeContainer?.CityId;
         set => _cityId = value;
      }

      /// <summary>
      /// In binary, ContinuousFrequencyMSec and TimeoutMSec are stored only in the probe container
      /// layout from version 15. The positional array carries them from version 15, and the XML
      /// writer includes them only when they are non-zero.
      /// </summary>
      [CPMember(ByteKeyContinuousFrequencyMSec, JsonKey = JsonKeyContinuousFrequencyMSecAbbr), DataMember]
      public ushort ContinuousFrequencyMSec { get; set; }

      /// <summary>
      /// The probe counters read 0 when there is no container.
      /// </summary>
      public ushort CountProbeFailures { get => _probeContainer?.CountProbeFailures ?? 0; }

      public ushort? CountAddresses
      {
         get
         {
            // The count is the number of probe groups when there are groups, else 1 for a node
            // with its own address, else null. A container address alone counts only through its
            // groups.
            if (CountProbeGroups > 0)
               return (ushort)CountProbeGroups;
            else if (_address.HasValue)
               return (ushort)1;

            return null;
         }
      }

      public ushort CountProbeGroups { get => _probeContainer?.CountProbeGroups ?? 0; }

      public ushort CountProbeSuccesses { get => _probeContainer?.CountProbeSuccesses ?? 0; }

      /// <summary>
      /// Country ID cannot be less than or equal to 0; clean up after a proper look up.
      /// </summary>
      /// <remarks>
      /// This was made a property because <see cref="FeederGeographyJob.Find(FeederGeographyIpRange, int?, bool)" /> must return null if
      /// passed in a null object, but current caller assigns <see cref="FeederGeographyCountry.Id"/> if address is public and feeder object
      /// returned is not null.
      /// </remarks>
      [CPMember(ByteKeyCountryId, JsonKey = JsonKeyCountryIdAbbr), DataMember]
      public byte CountryId
      {
         get
         {
            // Zero means unset. Only then is the container's country used, and the result is 0
            // when neither the node nor the container has one.
            byte countryId = _countryId;
            if (countryId == 0)
               countryId = _probeContainer?.CountryId ?? 0;

            return countryId;
         }
         set
         {
            _countryId = value;
         }
      }

      /// <summary>
      /// If <see cref="HasProbeData"/> is true, the value of this property will correspond to the result mark-up on the whole test.  If there is probe
      /// data, but the test failed mark-up on the whole test, then the value of this property will be the value of <see cref="PingProbeContainer.FailureStatus"/>
      /// property.
      /// </summary>
      [CPMember(ByteKeyFailureStatus, JsonKey = JsonKeyFailureStatusAbbr), DataMember]
      public AvailablePingErrorCode FailureStatus
      {
         get
         {
            // A stored status always wins. When it is None, the status is derived: with probe data
            // it becomes the container's status only if the node is unreachable, and without probe
            // data it becomes Timeout when no packet succeeded, which includes a node with no
            // packets at all. For example, round trips [null, null, null] give PacketsSentSuccess
            // 0, so Timeout is reported even though _failureStatus is None.
            AvailablePingErrorCode failureStatus = _failureStatus;
            if (failureStatus == AvailablePingErrorCode.None)
            {
               if (HasProbeData)
               {
                  if (!IsReachable) // Probe data sucess mark-up node mark-up failure; the lowest probe group failure status will propagate up to node failure status.
                     failureStatus = _probeContainer.FailureStatus;
               }
               else if (PacketsSentSuccess == 0)
               {
                  failureStatus = AvailablePingErrorCode.Timeout;
               }
            }

            return failureStatus;
         }
         set
         {
            // Codes outside the enum are stored as -1 rather than as the raw number.
            // ReadWithoutProbeContainer and Read(JsonObject) go through this setter, while
            // ReadDictionary, ReadWithKeyCasing and XML Read assign _failureStatus directly.
            if (SetPingErrorCodes.Contains(value))
               _failureStatus = value;
            else
               _failureStatus = (AvailablePingErrorCode)(-1);
         }
      }

      /// <summary>
      /// These three classify the derived FailureStatus. A node with no stored status, no probe
      /// data and zero successes therefore counts as a timeout failure.
      /// </summary>
      public bool HasConnectionFailure => IsErrorConnection((int)FailureStatus);

      public bool HasDnsFailure => IsErrorDns((int)FailureStatus);

      /// <summary>
      /// The result is true when any of type, ID or name is set; an empty name counts as absent.
      /// </summary>
      public bool HasNetworkDeviceInfo => NetworkDeviceType != AvailableGlimpseSonarNetworkDeviceType.None || NetworkDeviceId != 0 || !String.IsNullOrEmpty(_networkDeviceName);

      /// <summary>
      /// The result is false when there is no container; otherwise the container decides.
      /// </summary>
      public bool HasProbeData => _probeContainer?.HasProbeData ?? false;

      public bool HasTimeoutFailure => IsErrorTimeout((int)FailureStatus);

      /// <summary>
      /// Fallback to <see cref="PingProbeContainer.HostNameFirstGroup"/> if this node has no host name itself.
      /// </summary>
      [DataMember]
      public string HostName
      {
         // The node's own host wins, then the container's first-group host.
         get => _hostName ?? _probeContainer?.HostNameFirstGroup;
         // Writes go through SetMember with the 255 limit and the Lowercase option.
         // HostNameForSerialization and the binary readers assign _hostName directly instead.
         set => ConfigParameter.SetMember(ref _hostName, value, HostNameMaxLength, RandomizeHostNameKey, ConfigParameter.SetMemberOptions.Lowercase);
      }

      [CPMember(ByteKeyHostName, JsonKey = JsonKeyHostNameAbbr, Max = HostNameMaxLength), IgnoreDataMember]
      public string HostNameForSerialization
      {
         // This reads and writes only the raw field, with no container fallback, so serializers do
         // not copy the container's first-group host into the node.
         get => _hostName;
         set => _hostName = value;
      }

      public string HostNameAddress
      {
         get
         {
            // Example: "host [address]"

            StringBuilder sb = new StringBuilder();
            string hostName = HostName;
            var address = AddressStruct;
            if (hostName != null)
            {
               if (address.HasValue)
               {
                  if (!address.ToString().Equals(hostName)) // Very unlikely
                     sb.Append($"{hostName} [{address}]");
                  else
                     sb.Append(hostName);
               }
               else
               {
                  sb.Append(hostName);
               }
            }
            else if (address.HasValue)
            {
               sb.Append(address.ToString());
            }

            return 0 < sb.Length ? sb.ToString() : null;
         }
      }

      /// <summary>
      /// Fallback to <see cref="PingProbeContainer.HostNameHashDJB2"/> if this node has no attribute itself.
      /// </summary>
      public ulong? HostNameHashDJB2
      {
         get
         {
            // An empty own host defers entirely to the container's hash. Otherwise the result is
            // the 64-bit DJB2 hash of the validated HostName, and a hash of exactly 0 is returned
            // as null.
            if (string.IsNullOrEmpty(_hostName))
               return _probeContainer?.HostNameHashDJB2;
            else
               return HashUtility.DJB2_64(BaseSyntheticNodeRawData.ValidateHostName(HostName)) is var hash && 0 == (long)hash ? new ulong?() : hash;
         }
      }

      /// <summary>
      /// `FromDebugOnFailure` is True if host name, network, or MPLS resolution involved the debug process due to primary tool hitting some wall.
      /// </summary>
      [CPMember(ByteKeyIsFromDebugOnFailure, JsonKey = JsonKeyIsFromDebugOnFailureAbbr), DataMember]
      public bool IsFromDebugOnFailure
      {
         get
         {
            return _isFromDebugOnFailure;
         }
         set
         {
            _isFromDebugOnFailure = value;
         }
      }

      /// <summary>
      /// Reachability needs at least one packet and a loss below 100 percent. A node with no
      /// packets is therefore unreachable, which also makes HasError true.
      /// </summary>
      public bool IsReachable => 0 < PacketsSent && PacketLossPct < 100;

      /// <summary>
      /// ToString prints this set when it is non-empty. Clear leaves it unchanged.
      /// </summary>
      [DataMember]
      public HashSet<int> SetInternetServiceDetailsIds { get; set; }

      /// <summary>
      /// This is how feeder jobs can access the underlying <see cref="PingProbeContainer"/> key
      /// metrics.
      /// </summary>
      /// <remarks>
      /// When assigning the probe container value, also assign the field <see cref="_listRoundTripTimes"/> from the probe container.
      /// </remarks>
      [CPMember(ByteKeyProbeContainer, JsonKey = JsonKeyProbeContainerAbbr), DataMember]
      public PingProbeContainer ProbeContainer
      {
         // The setter always forces AssignListRoundTripTimesFromProbeData. When the new container
         // has probe data, the node's round trip list becomes whatever the container's
         // ListRoundTripTimes returns and the previous node list is dropped. A container without
         // probe data, or null, leaves the existing list in place.
         get { return _probeContainer; }
         set
         {
            _probeContainer = value;
            AssignListRoundTripTimesFromProbeData(true);
         }
      }

      /// <summary>
      /// The default capacity is 5? Since PingFlyweightData was cut over to ListRoundTripTimes during MSN2.2, if an old binary ping flyweight object had
      /// only 4 round trip times, then this list will be sized to 4, doubling to 8 when the fifth round trip time value is added.
      /// </summary>
      [CPMember(ByteKeyPacketsSentRoundTripTimes, JsonKey = JsonKeyPacketsSentRoundTripTimesAbbr, Max = MaxRoundTripTimes, UsageFlags = CPMemberAttribute.Usage.ReadWrite), DataMember]
      public List<int?> ListRoundTripTimes
      {
         // The getter returns the live list, so a caller that modifies it changes this node. A
         // null assignment clears the current list instead of storing null, which keeps
         // _listRoundTripTimes non-null on this path for the many direct Count reads.
         get => _listRoundTripTimes;
         set
         {
            if (value != null)
               _listRoundTripTimes = value;
            else
               _listRoundTripTimes.Clear();
         }
      }

      /// <summary>
      /// This is so AV-Proto files can support the null RTT since protobuf-net has no support for it.
      /// If this property is accessed an allocation occurs, so if stored in variable can be slightly more efficient.
      /// </summary>
      [CPMember(ByteKeyPacketsSentRoundTripTimes, JsonKey = JsonKeyPacketsSentRoundTripTimesAbbr, Max = MaxRoundTripTimes, UsageFlags = CPMemberAttribute.Usage.Proto)]
      public List<int> ListRoundTripTimesProto
      {
         // Lost packets travel as -1, and any negative value is turned back into null on
         // assignment, so [12, null, 9] travels as [12, -1, 9]. Each get builds a new list, so
         // edits to the returned list are not stored.
         get => _listRoundTripTimes?.Select(r => r.HasValue ? r.Value : -1).ToList();
         set => _listRoundTripTimes = value?.Select(r => r < 0 ? new int?() : r).ToList();
      }

      /// <summary>
      /// Fallback to <see cref="PingProbeContainer.MatchedPrefixFirstGroup"/> if this node has no matched prefit itself.
      /// </summary>
      [CPMember(ByteKeyMatchedPrefix, JsonKey = JsonKeyMatchedPrefixAbbr, Max = MatchPrefixMaxLength), DataMember]
      public string MatchedPrefix
      {
         // The node's own prefix wins over the container's first-group prefix.
         get => _matchedPrefix ?? _probeContainer?.MatchedPrefixFirstGroup;
         // Writes go through SetMember with the 255 limit under the key "PingData.MatchedPrefix".
         set => ConfigParameter.SetMember(ref _matchedPrefix, value, MatchPrefixMaxLength, ClassName + ".MatchedPrefix");
      }

      /// <summary>
      /// Fallback to <see cref="PingProbeContainer.MatchedPrefixHashDJB2"/> if this node has no attribute itself.
      /// </summary>
      public ulong? MatchedPrefixHashDJB2 => _probeContainer?.MatchedPrefixHashDJB2;

      /// <summary>
      /// If packet had MPLS data, this value represents the Bottom-of-Stack (BoS) value.
      /// </summary>
      [CPMember(ByteKeyMplsBottomOfStack, JsonKey = JsonKeyMplsBottomOfStackAbbr), DataMember]
      public byte MplsBottomOfStack { get; set; }

      /// <summary>
      /// Fallback to <see cref="PingProbeContainer.MplsDataFirstGroup"/> if this node has no MPLS data itself.
      /// </summary>
      [CPMember(ByteKeyMplsData, JsonKey = JsonKeyMplsDataAbbr), DataMember]
      public string MplsData
      {
         // The node's own string wins over the container's first group. The setter uses
         // MatchPrefixMaxLength, 255 characters, as its limit.
         get => _mplsData ?? _probeContainer?.MplsDataFirstGroup;
         set => ConfigParameter.SetMember(ref _mplsData, value, MatchPrefixMaxLength, RandomizeMplsDataKey);
      }

      /// <summary>
      /// Fallback to <see cref="PingProbeContainer.MplsDataFirstGroupObject"/> if this node has no MPLS data itself.
      /// </summary>
      public object MplsDataFirstObject => _mplsData ?? (object)_probeContainer?.MplsDataFirstGroupObject;

      /// <summary>
      /// If packet had MPLS data, this value represents the MPLS label, even though a packet with MPLS data will always come back with at least a label.
      /// </summary>
      [CPMember(ByteKeyMplsLabel, JsonKey = JsonKeyMplsLabelAbbr), DataMember]
      public int? MplsLabel { get; set; }

      /// <summary>
      /// If packet had MPLS data, this value represents the Quality-of-Service (QoS) value sometimes called Experimental (EXP) Bits.
      /// </summary>
      [CPMember(ByteKeyMplsQualityOfService, JsonKey = JsonKeyMplsQualityOfServiceAbbr), DataMember]
      public byte MplsQualityOfService { get; set; }

      /// <summary>
      /// If packet had MPLS data, this value represents the Time-To-Live (TTL) value in the MPLS stack.
      /// </summary>
      [CPMember(ByteKeyMplsTtl, JsonKey = JsonKeyMplsTtlAbbr), DataMember]
      public byte MplsTtl { get; set; }

      /// <summary>
      /// If <see cref="NetworkDeviceType"/> is not <see cref="AvailableGlimpseSonarNetworkDeviceType.None"/> then this value is the key to the network device.
      /// </summary>
      [CPMember(ByteKeyNetworkDeviceId, JsonKey = JsonKeyNetworkDeviceIdAbbr), DataMember]
      public int NetworkDeviceId { get; set; }

      /// <summary>
      /// The device name is stored only on the node; device values have no container fallback.
      /// </summary>
      [CPMember(ByteKeyNetworkDeviceName, JsonKey = JsonKeyNetworkDeviceNameAbbr, Max = NetworkDeviceNameMaxLength), DataMember]
      public string NetworkDeviceName
      {
         get { return _networkDeviceName; }
         set { ConfigParameter.SetMember(ref _networkDeviceName, value, NetworkDeviceNameMaxLength, RandomizeNetworkDeviceNameKey); }
      }

      /// <summary>
      /// This is the network device classification inferred from a combination of attribute values.
      /// </summary>
      [CPMember(ByteKeyNetworkDeviceType, JsonKey = JsonKeyNetworkDeviceTypeAbbr), DataMember]
      public AvailableGlimpseSonarNetworkDeviceType NetworkDeviceType { get; set; }

      /// <summary>
      /// The packets send: count of round trip times.
      /// </summary>
      [DataMember]
      public ushort PacketsSent
      {
         // PacketsSent is the larger of the round trip count and the stored counter, so a list of
         // 4 with a legacy counter of 5 reports 5. The setter clamps to a byte, so assigning 300
         // stores 255.
         get => (ushort)Math.Max(_listRoundTripTimes.Count, _packetsSent);
         set => _packetsSent = (byte)Math.Min(byte.MaxValue, value);
      }

      /// <summary>
      /// The packets send success: count of successful round trip times.
      /// </summary>
      [DataMember]
      public ushort PacketsSentSuccess
      {
         get
         {
            // With a round trip list, successes are the non-null entries and the stored counter is
            // ignored, so [10, null, 15] gives 2. Only an empty list falls back to
            // _packetsSentSuccess. The setter clamps to 255.
            ushort rttSuccess = 0;
            int c = _listRoundTripTimes.Count;
            if (0 < c)
            {
               for (int i = 0; i < c; i++)
               {
                  if (_listRoundTripTimes[i].HasValue)
                     rttSuccess++;
               }
            }
            else
            {
               rttSuccess = _packetsSentSuccess;
            }

            return rttSuccess;
         }
         set
         {
            _packetsSentSuccess = (byte)Math.Min(byte.MaxValue, value);
         }
      }

      public ushort PacketsSentFailure
      {
         get
         {
            // With a list, failures are the null entries. Otherwise the result is the stored sent
            // count minus the stored success count, so 5 sent and 3 succeeded gives 2.
            ushort rttFailures = 0;
            int c = _listRoundTripTimes.Count;
            if (0 < c)
            {
               for (int i = 0; i < c; i++)
               {
                  if (!_listRoundTripTimes[i].HasValue)
                     rttFailures++;
               }
            }
            else
            {
               rttFailures = (ushort)(_packetsSent - _packetsSentSuccess);
            }

            return rttFailures;
         }
      }

      /// <summary>
      /// The text is successes over total, such as "2/3".
      /// </summary>
      public string PacketsSentSuccessInfo => $"{PacketsSentSuccess}/{PacketsSent}";

      public string PacketsSentSuccessInfoDetailed
      {
         get
         {
            // The summary is appended before the container's round trips are pulled into an empty
            // node list, so it reflects the list as it stood. Each entry then follows inside
            // parentheses: [12, null, 0] gives "2/3 (12 * <1)". With no entries, only the summary
            // is returned.
            StringBuilder sb = new StringBuilder();
            sb.Append(PacketsSentSuccessInfo);
            AssignListRoundTripTimesFromProbeData();
            int c = _listRoundTripTimes.Count;
            if (0 < c)
            {
               int? rtt;
               for (int i = 0; i < c; i++)
               {
                  if (0 < i)
                     sb.Append(" ");
                  else
                     sb.Append(" (");

                  rtt = _listRoundTripTimes[i];
                  if (rtt.HasValue)
                     sb.Append(rtt.Value != 0 ? $"{rtt.Value}" : RoundTripTimeLessThanOne);
                  else
                     sb.Append(RoundTripTimeNull);
               }

               sb.Append(")");
            }
            return sb.ToString();
         }
      }

      /// <summary>
      /// The percentage comes from Formulas.PacketLossPercentageUShort with successes and total,
      /// rounded to three decimal places.
      /// </summary>
      public double PacketLossPct => Math.Round(Formulas.PacketLossPercentageUShort(PacketsSentSuccess, PacketsSent), 3);

      /// <summary>
      /// The result is null when no packets were sent, instead of the value PacketLossPct gives for
      /// zero packets.
      /// </summary>
      public double? PacketLossPctNullable => PacketsSent <= 0 ? (double?)null : PacketLossPct;

      /// <summary>
      /// The value of the ping monitor type user selected in portal.  DQM will always assign this type.  On ingestion this
      /// value will be null to allow for backward compatibility at the cost of skipping across a lot of ping-related features.
      /// Consumers of this property must interpret that all versions of the <see cref="AvailableMonitorType.Ping"/> are to
      /// be treated equally when it is null.
      /// </summary>
      [CPMember(ByteKeyPingType, JsonKey = JsonKeyPingTypeAbbr)]
      public AvailableMonitorType? PingType
      {
         get
         {
            return _pingType;
         }
         set
         {
            // Only assign value if monitor type is a `PingData` class type.
            if (value.HasValue && value.Value.IsSyntheticPingMonitorType())
               _pingType = value;
            else
               _pingType = null;
         }
      }

      /// <summary>
      /// This calculation is aligned with both Wireshark and Cisco because both natively consume
      /// RoundTripTimes sized to the whole millisecond.  It is computed from <see cref="_listRoundTripTimes"/> on each access.
      /// </summary>
      [DataMember(Name = JsonSubKeyJitter)]
      public double? Jitter { get => ComputeJitter(_listRoundTripTimes); set { } }

      /// <summary>
      /// Round Trip Time average in milliseconds.
      /// </summary>
      [DataMember(Name = "RoundTripTimeMSec")]
      public int? RoundTripTimeMSecAvg
      {
         get
         {
            // The result prefers the average of the non-null round trips, rounded with
            // Math.Round's default round-to-even rule, so [10, 15] averages 12.5 and reports 12.
            // Only when the list holds no values does it use the stored legacy average, and only
            // if _packetsSent is positive; otherwise it is null. The setter stores null as 0.
            int? ret = null;
            if (RoundTripTimeMSecAvgDouble.HasValue)
               ret = (int)Math.Round(RoundTripTimeMSecAvgDouble.Value);
            else if (0 < _packetsSent)
               ret = _roundTripTimeMSecAvg;
            return ret;
         }

         set => _roundTripTimeMSecAvg = value ?? 0;
      }

      /// <summary>
      /// This calculation is aligned with both Wireshark and Cisco because both natively consume
      /// RoundTripTimes sized to the whole millisecond.
      /// </summary>
      public double? RoundTripTimeMSecAvgDouble
      {
         get
         {
            // The average sums only the non-null entries and divides by their count, so [10, null,
            // 20] gives 15.0. It is null when the list is empty or every entry is null, and it has
            // no legacy fallback.
            double? ret = null;
            int c = _listRoundTripTimes.Count;
            if (0 < c)
            {
               int? value;
               int count = 0;
               for (int i = 0; i < c; i++)
               {
                  value = _listRoundTripTimes[i];
                  if (value.HasValue)
                  {
                     // The first value replaces null and later values are added to it, because
                     // adding to a null double? would keep the sum null.
                     if (0 < count++)
                        ret += value.Value;
                     else
                        ret = value.Value;
                  }
               }

               if (0 < count)
                  ret = ret.Value / count;
            }

            return ret;
         }
      }

      /// <summary>
      /// Round Trip Time max in milliseconds.
      /// </summary>
      [DataMember]
      public int? RoundTripTimeMSecMax
      {
         get
         {
            // The result is the highest non-null round trip, so [30, null, 45] gives 45. A list
            // with entries but no values gives null without consulting the legacy field. With an
            // empty list the stored maximum is used when _packetsSent is positive.
            int? ret = null;
            int c = _listRoundTripTimes.Count;
            if (0 < c)
            {
               int? value;
               int count = 0;
               for (int i = 0; i < c; i++)
               {
                  value = _listRoundTripTimes[i];
                  if (value.HasValue)
                  {
                     // The count == 0 test seeds the maximum from the first value, so ret.Value is
                     // never read while ret is still null.
                     if (count == 0 || value.Value > ret.Value)
                        ret = value.Value;
                     ++count;
                  }
               }
            }
            else if (0 < _packetsSent)
            {
               ret = _roundTripTimeMSecMax;
            }
            return ret;
         }
         set
         {
            _roundTripTimeMSecMax = value ?? 0;
         }
      }

      /// <summary>
      /// Round Trip Time min in milliseconds.
      /// </summary>
      [DataMember]
      public int? RoundTripTimeMSecMin
      {
         get
         {
            // The minimum follows the same rules as the maximum, so [30, null, 45] gives 30.
            int? ret = null;
            int c = _listRoundTripTimes.Count;
            if (0 < c)
            {
               int? value;
               int count = 0;
               for (int i = 0; i < c; i++)
               {
                  value = _listRoundTripTimes[i];
                  if (value.HasValue)
                  {
                     if (count == 0 || value.Value < ret.Value)
                        ret = value.Value;
                     ++count;
                  }
               }
            }
            else if (0 < _packetsSent)
            {
               ret = _roundTripTimeMSecMin;
            }
            return ret;
         }
         set
         {
            _roundTripTimeMSecMin = value ?? 0;
         }
      }

      public string RoundTripTimeMSecAvgInfo
      {
         get
         {
            // The text is "*" unless at least one packet succeeded, and "<1" when the rounded
            // value is 0, so an average of 0.4 ms prints "<1".
            string ret = RoundTripTimeNull;
            if (0 < PacketsSentSuccess)
            {
               int? value = RoundTripTimeMSecAvg;
               if (value.HasValue)
                  ret = value.Value != 0 ? $"{value.Value}" : RoundTripTimeLessThanOne;
            }
            return ret;
         }
      }

      public string RoundTripTimeMSecMaxInfo
      {
         get
         {
            // The maximum text follows the same rules as the average text, using
            // RoundTripTimeMSecMax.
            string ret = RoundTripTimeNull;
            if (0 < PacketsSentSuccess)
            {
               int? value = RoundTripTimeMSecMax;
               if (value.HasValue)
                  ret = value.Value != 0 ? $"{value.Value}" : RoundTripTimeLessThanOne;
            }
            return ret;
         }
      }

      public string RoundTripTimeMSecMinInfo
      {
         get
         {
            string ret = RoundTripTimeNull;
            if (0 < PacketsSentSuccess)
            {
               int? value = RoundTripTimeMSecMin;
               if (value.HasValue)
                  ret = value.Value != 0 ? $"{value.Value}" : RoundTripTimeLessThanOne;
            }
            return ret;
         }
      }

      /// <summary>
      /// Total time to test.
      /// </summary>
      [DataMember]
      public TimeSpan Span
      {
         get
         {
            return _span;
         }
         set
         {
            // Setting Span also recomputes _spanMSec from the total seconds through
            // BaseWaterfallMetric.GetTimingMSec. SpanMSec's own setter does not touch _span, so
            // the two can differ after a direct SpanMSec write.
            _span = value;
            _spanMSec = BaseWaterfallMetric.GetTimingMSec(_span.TotalSeconds);
         }
      }

      public int SpanMSecNormalized => BaseWaterfallMetric.GetNormalizedMSec(_spanMSec);


      /// <summary>
      /// State ID cannot be less than or equal to 0, but could be null; clean up after a proper look up.
      /// </summary>
      /// <remarks>
      /// This was made a property because <see cref="FeederGeographyJob.Find(FeederGeographyIpRange, int?, bool)" /> must return null if
      /// passed in a null object, but current caller assigns <see cref="FeederGeographyState.Id"/> if address is public and feeder object
      /// returned is not null.
      /// </remarks>
      [CPMember(ByteKeyStateId, JsonKey = JsonKeyStateIdAbbr), DataMember]
      public short? StateId
      {
         // The node's own state wins over the container's; the result is null when neither is set.
         get => _stateId ?? _probeContainer?.StateId;
         set => _stateId = value;
      }

      /// <summary>
      /// Newer versions (4 or higher) of this class files will deserialize all round trip times (max 255)
      /// instead of reducing the collection to min, max, avg stats and attempts-successes.
      /// </summary>
      public bool StoreAllRoundTripTimes => Version > 3;

      [CPMember(ByteKeyTimeoutMSec, JsonKey = JsonKeyTimeoutMSecAbbr), DataMember]
      public ushort TimeoutMSec { get; set; }

      public int? HopIndex { get => _hopIndex; set => _hopIndex = value; }

      /// <summary>
      /// Bottle neck MTU Index.
      /// </summary>
      public byte? BottleneckMtuIndex
      {
         // An MTU of 0 means none and yields null; any other value is bucketed by
         // SyntheticNodeTraceRouteRawData.GetTransmissionBucket.
         get => BottleneckMtu != 0
            ? SyntheticNodeTraceRouteRawData.GetTransmissionBucket(BottleneckMtu)
            : default(byte?);
      }

      /// <summary>
      /// DSCP and ECN come only from the container's first group, so a node without a container
      /// returns null.
      /// </summary>
      public byte? Dscp => _probeContainer?.DscpFirstGroup;

      public byte? Ecn => _probeContainer?.EcnFirstGroup;

      //
      // Transient Properties
      //

      [IgnoreDataMember]
      public bool IsContinuousPingThresholdViolated { get; set; }

      //
      // Class Properties
      //

      public override byte CurrentVersion { get => CurrentVersionValue; }
      /// <summary>
      /// This checks the stored _failureStatus rather than the derived FailureStatus, plus
      /// reachability. A node with a stored None is still an error when IsReachable is false, which
      /// includes any node with no packets.
      /// </summary>
      public bool HasError => _failureStatus != AvailablePingErrorCode.None || !IsReachable;

      public virtual int JsonSize
      {
         get
         {

            // Versions above 14 use JsonSizeV15, 13 and 14 use JsonSizeV13, and 12 uses
            // JsonSizeV12; the comparison with JsonSizeV1 reads as Version > 11. Each lower
            // version maps to its own constant down to version 1. The property is virtual, so a
            // subclass changes both the length Read(JsonObject) validates and the capacity
            // Write(out JsonObject) preallocates.
            return Version > 14 ? JsonSizeV15
               : Version > 12 ? JsonSizeV13
               : Version > JsonSizeV1 ? JsonSizeV12
               : Version > 10 ? JsonSizeV11
               : Version > 9 ? JsonSizeV10
               : Version > 8 ? JsonSizeV9
               : Version > 7 ? JsonSizeV8
               : Version > 6 ? JsonSizeV7
               : Version > 5 ? JsonSizeV6
               : Version > 4 ? JsonSizeV5
               : Version > 3 ? JsonSizeV4
               : Version > 2 ? JsonSizeV3
               : Version > 1 ? JsonSizeV2
               : JsonSizeV1;
         }
      }

      [CPMember(ByteKeySpanMSec, JsonKey = JsonKeySpanMSecAbbr), DataMember]
      public int SpanMSec
      {
         get
         {
            return _spanMSec;
         }
         set
         {
            _spanMSec = value;
         }
      }

      //
      // Flyweight Fields
      //

      private AvailablePingErrorCode _failureStatus = AvailablePingErrorCode.None;
      private bool _isFromDebugOnFailure;
      /// <summary>
      /// These legacy counters are used only when the round trip list is empty; Randomize zeroes
      /// them for version 4 and later once their counts are in the list. They are bytes, and the
      /// PacketsSent and PacketsSentSuccess setters clamp to 255.
      /// </summary>
      private byte _packetsSent;
      private byte _packetsSentSuccess;
      /// <summary>
      /// Country uses 0 for unset rather than null, unlike _stateId and _cityId.
      /// </summary>
      private byte _countryId;
      private TimeSpan _span = TimeSpan.Zero;
      /// <summary>
      /// These hold the version 1 to 3 statistics. The getters use them only when the round trip
      /// list is empty and _packetsSent is positive.
      /// </summary>
      private int _roundTripTimeMSecAvg;
      private int _roundTripTimeMSecMax;
      private int _roundTripTimeMSecMin;
      /// <summary>
      /// This field is replaced by readers or by the container's list. Members read its Count
      /// directly, so it is expected to stay non-null.
      /// </summary>
      private List<int?> _listRoundTripTimes = new List<int?>(DefaultCapacityRoundTripTimes);
      private int? _cityId;
      private short? _stateId;
      private IPAddressStruct? _address;
      private short _bufferSize;
      private string _hostName;
      private string _networkDeviceName;
      private string _matchedPrefix;
      private string _mplsData;
      private int _spanMSec;
      private string _asnValues;
      /// <summary>
      /// The container supplies fallbacks for many getters. Assign it through ProbeContainer so the
      /// round trip list follows; direct assignments to this field do not update the list.
      /// </summary>
      private PingProbeContainer _probeContainer;
      private AvailableMonitorType? _pingType;

      /// <summary>
      /// Flag that is true if instance was created from stream.
      /// </summary>
      private bool _isReadFromBinary;
      /// <summary>
      /// The hop index is exposed through HopIndex only. Clear and the serializers in this class do
      /// not touch it.
      /// </summary>
      private int? _hopIndex;

      //
      // Constructors
      //

      public PingData()
      {
      }

      public PingData(System.Net.IPAddress address) : this(address, AvailablePingErrorCode.None)
      {
      }

      public PingData(System.Net.IPAddress address, AvailablePingErrorCode failureStatus)
      {
         // The failure status is stored directly, so the FailureStatus setter's mapping of
         // undefined codes to -1 does not apply.
         _address = IPAddressStruct.FromIPAddress(address);
         _failureStatus = failureStatus;
      }

      public PingData(IPAddressStruct? address, AvailablePingErrorCode failureStatus = AvailablePingErrorCode.None)
      {
         _address = address;
         _failureStatus = failureStatus;
      }

      public PingData(PingData copyFrom) : base(copyFrom)
      {
         // The copy constructor copies fields rather than properties, so container fallbacks are
         // not written into the copy's own fields.
         _address = copyFrom._address;
         BottleneckMtu = copyFrom.BottleneckMtu;
         _bufferSize = copyFrom._bufferSize;
         _cityId = copyFrom._cityId;
         _countryId = copyFrom._countryId;
         _failureStatus = copyFrom._failureStatus;
         _hostName = copyFrom._hostName;
         _isFromDebugOnFailure = copyFrom._isFromDebugOnFailure;
         _packetsSent = copyFrom._packetsSent;
         _packetsSentSuccess = copyFrom._packetsSentSuccess;
         _mplsData = copyFrom._mplsData;
         MplsLabel = copyFrom.MplsLabel;
         MplsBottomOfStack = copyFrom.MplsBottomOfStack;
         MplsQualityOfService = copyFrom.MplsQualityOfService;
         MplsTtl = copyFrom.MplsTtl;
         _roundTripTimeMSecAvg = copyFrom._roundTripTimeMSecAvg;
         _roundTripTimeMSecMax = copyFrom._roundTripTimeMSecMax;
         _roundTripTimeMSecMin = copyFrom._roundTripTimeMSecMin;
         _span = copyFrom._span;
         _spanMSec = copyFrom._spanMSec;
         _stateId = copyFrom._stateId;
         _asnValues = copyFrom._asnValues;
         _pingType = copyFrom._pingType;
         _matchedPrefix = copyFrom._matchedPrefix;
         NetworkDeviceId = copyFrom.NetworkDeviceId;
         _networkDeviceName = copyFrom._networkDeviceName;
         NetworkDeviceType = copyFrom.NetworkDeviceType;
         ContinuousFrequencyMSec = copyFrom.ContinuousFrequencyMSec;
         TimeoutMSec = copyFrom.TimeoutMSec;

         // A container is copied through its copy constructor and assigned via ProbeContainer, so
         // the copy's round trip list comes from the new container when it has probe data. Without
         // a container, the entries are copied into a new list so the two instances do not share
         // one.
         if (copyFrom._probeContainer != null)
         {
            ProbeContainer = new PingProbeContainer(copyFrom._probeContainer);
         }
         else
         {
            int c = copyFrom._listRoundTripTimes.Count;
            if (0 < c)
            {
               _listRoundTripTimes = new List<int?>(c);
               for (int i = 0; i < c; i++)
                  _listRoundTripTimes.Add(copyFrom._listRoundTripTimes[i]);
            }
         }
      }

      //
      // Static Methods
      //

      public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
      {
         // This delegates to RandomizeUtility with this class's current version and version key.
         return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
      }

      public static string GetCsvHeader()
      {
         // The header has twenty columns, in the same order as Write(TextFile) writes its fields,
         // and ends with CRLF.
         return "avg,min,max,success/total-packets,buffer-size,address,span,failure-status,from-debug-on-failure,mpls-label,mpls-bos,mpls-qos,mpls-ttl,matched-prefix,network-device,network-device-name,network-device-type,bottleneck-mtu,cont-freq-msec,timeout-msec\r\n";
      }

      public static bool IsErrorConnection(int failureStatus)
      {
         // The result is true only for the five listed status codes.
         return failureStatus != 0 && (failureStatus == 11002 || failureStatus == 11005 || failureStatus == 11004 || failureStatus == 11045 || failureStatus == 11040);
      }

      public static bool IsErrorDns(int failureStatus)
      {
         // The result is true only for the two listed codes.
         return failureStatus == 11003 || failureStatus == 3;
      }

      public static bool IsErrorTimeout(int failureStatus)
      {
         // Only status 11010 counts as a timeout here.
         return failureStatus == 11010;
      }

      private static int FindNextNotNullValueIdx<T>(int startIdx, List<T?> values) where T : struct
      {
         // The scan starts at startIdx and returns the first index holding a value, or -1 when
         // none remains. A startIdx at or past Count returns -1 at once.
         int nextNotNullValueIdx = -1;
         for (int i = startIdx; i < values.Count; i++)
         {
            if (values[i].HasValue)
            {
               nextNotNullValueIdx = i;
               break;
            }
         }
         return nextNotNullValueIdx;
      }

      /// <summary>
      /// As long as there are two values after the first non-null `rttValues` value, it will compute jitter.
      /// </summary>
      /// <remarks>
      /// https://en.wikipedia.org/wiki/Mean_absolute_difference
      /// </remarks>
      public static double? ComputeJitter<T>(List<T?> rttValues) where T : struct, IConvertible
      {
         // The loop walks consecutive non-null values, skips nulls, sums the absolute differences
         // between neighbours and averages over the number of differences. At least two
         // differences, meaning three values, are required. For example, [10, null, 14, 11] gives
         // |10-14| + |14-11| = 7 over 2 differences, which is 3.5. Each value is converted to int
         // with the invariant culture before subtracting.
         if ((rttValues?.Count ?? 0) == 0)
            return null;

         double? jitter = null;
         int prevIdx = -1;
         int calcsCntr = 0;
         int total = 0;
         for (int nextIdx = FindNextNotNullValueIdx(0, rttValues); nextIdx != -1; nextIdx = FindNextNotNullValueIdx(nextIdx + 1, rttValues))
         {
            if (prevIdx != -1)
            {
               total += Math.Abs(rttValues[prevIdx].Value.ToInt32(CultureInfo.InvariantCulture) - rttValues[nextIdx].Value.ToInt32(CultureInfo.InvariantCulture));
               ++calcsCntr;
            }
            prevIdx = nextIdx;
         }

         if (calcsCntr >= 2)
            jitter = (double)total / calcsCntr;

         return jitter;
      }

      /// <summary>
      /// As long as there are two values after the first non-null `rttValues` value, it will compute jitter.
      /// </summary>
      /// <remarks>
      /// https://en.wikipedia.org/wiki/Mean_absolute_difference
      /// </remarks>
      public static double? ComputeJitter(ushort[] arrayRoundTripTimesMSecSuccess)
      {
         double? jitter;
         // This overload takes the same mean of neighbour differences over an array with no gaps,
         // and fewer than three entries give null. For example, [5, 8, 6] gives (3 + 2) / 2 = 2.5.
         int j = arrayRoundTripTimesMSecSuccess?.Length ?? 0;
         if (j < 3)
            return null;

         int totalJitter = 0;
         for (int i = 1; i < j; ++i)
            totalJitter += Math.Abs(arrayRoundTripTimesMSecSuccess[i - 1] - arrayRoundTripTimesMSecSuccess[i]);
         jitter = (double)totalJitter / (j - 1);

         return jitter;
      }

      public static void AssignGeoIpValues(AvailableGeoIpLookupOptions geoIpLookupOption, IPAddressStruct? address, int? clientId, int? divisionId, bool needsAsn, ref int cityId, ref short stateId, ref byte countryId, ref int asn, DateTime? utcNow = default(DateTime?))
      {
         // The method fills city, state, country and optionally ASN for an address.
         // hasPrimaryCountry records whether a country was known before any lookup overwrites it.
         // A client or division override wins when it yields a country. Otherwise the lookup
         // option decides between the RTT-based location and the IP range city overview, and a
         // range lookup runs when either the overview or ASN is needed.
         FeederGeographyIpAddressOverrideJob geoIpAddressOverrideJob = FeederGeographyIpAddressOverrideJob.Instance;
         bool hasPrimaryCountry = countryId > 0;
         bool needsCityOverview = false;
         bool foundGeoFromOverride = false;
         // With no address, existing geography is cleared only if a country was set; a city or
         // state without a country stays as it was, and ASN is never touched.
         if (!address.HasValue)
         {
            if (hasPrimaryCountry)
            {
               countryId = 0;
               stateId = 0;
               cityId = 0;
            }
         }
         else
         {
            // The override's values replace the refs as soon as Find succeeds, even when its
            // country is null. Only a positive country counts as found and stops the later
            // lookups.
            if (geoIpAddressOverrideJob != null && geoIpAddressOverrideJob.Find(address, clientId, divisionId, out int? geoIpAddressOverrideCityId, out short? geoIpAddressOverrideStateId, out byte? geoIpAddressOverrideCountryId))
            {
               cityId = geoIpAddressOverrideCityId.GetValueOrDefault();
               stateId = geoIpAddressOverrideStateId.GetValueOrDefault();
               countryId = geoIpAddressOverrideCountryId.GetValueOrDefault();
               foundGeoFromOverride = countryId > 0;
            }

            bool foundGeo = false;
            if (!foundGeoFromOverride)
            {
               // Default is resolved to the RTT job's default method before the switches below.
               if (geoIpLookupOption == AvailableGeoIpLookupOptions.Default)
                  geoIpLookupOption = FeederLocationFromRttJob.GeoLookupDefaultMethod;

               // RTT data is used only when the RTT job exists and has entries. Four options try
               // the RTT location, but PrimaryNetworkSecondaryGeo does not.
               // PrimaryGeoSecondaryNetwork and PrimaryNetworkSecondaryGeo request the range city
               // overview only when no country was known beforehand, SecondaryGeoPrimaryNetwork
               // always requests it, and a successful RTT lookup cancels any request.
               int rttSourceIpCount = FeederLocationFromRttJob.Instance?.CountDictionary ?? 0;
               if (rttSourceIpCount > 0)
               {
                  switch (geoIpLookupOption)
                  {
                     case AvailableGeoIpLookupOptions.PrimarySecondaryGeo:
                        // LookupLocationFromRtt assigns all three values even when nothing is
                        // found, so a miss replaces the caller's geography with the lookup's
                        // output.
                        foundGeo = LookupLocationFromRtt(address, out cityId, out stateId, out countryId);
                        break;
                     case AvailableGeoIpLookupOptions.PrimaryGeoSecondaryNetwork:
                        foundGeo = LookupLocationFromRtt(address, out cityId, out stateId, out countryId);
                        needsCityOverview = !hasPrimaryCountry;
                        break;
                     case AvailableGeoIpLookupOptions.SecondaryPrimaryGeo:
                        foundGeo = LookupLocationFromRtt(address, out cityId, out stateId, out countryId);
                        break;
                     case AvailableGeoIpLookupOptions.SecondaryGeoPrimaryNetwork:
                        foundGeo = LookupLocationFromRtt(address, out cityId, out stateId, out countryId);
                        needsCityOverview = true;
                        break;
                     case AvailableGeoIpLookupOptions.PrimaryNetworkSecondaryGeo:
                        needsCityOverview = !hasPrimaryCountry;
                        break;
                  }

                  if (foundGeo)
                     needsCityOverview = false; // Location from RTT found; don't need the city overview.
               }
               else
               {
                  // Without RTT data, only these two options fall back to the range city overview,
                  // and only when no country was known.
                  switch (geoIpLookupOption)
                  {
                     case AvailableGeoIpLookupOptions.PrimaryGeoSecondaryNetwork:
                     case AvailableGeoIpLookupOptions.PrimaryNetworkSecondaryGeo:
                        needsCityOverview = !hasPrimaryCountry;
                        break;
                  }
               }
            }

            // One range lookup serves both needs, at utcNow when given or else the current UTC
            // time. A null range leaves the values untouched, and a range without an ASN sets asn
            // to 0.
            if (needsCityOverview || needsAsn)
            {
               FeederGeographyIpRange feederGeographyIpRange = FeederGeographyIpRangeJob.Instance?.Find(address, utcNow ?? DateTime.UtcNow);
               if (feederGeographyIpRange != null)
               {
                  if (needsCityOverview)
                  {
                     cityId = feederGeographyIpRange.CityId;
                     stateId = (short)feederGeographyIpRange.StateId;
                     countryId = (byte)feederGeographyIpRange.CountryId;
                  }

                  if (needsAsn)
                     asn = feederGeographyIpRange.Asn ?? 0;
               }
            }
         }
      }

      public static bool LookupLocationFromRtt(IPAddressStruct? address, out int cityId, out short stateId, out byte countryId)
      {
         (int GeoId, int StateIdMs, short CountryIdMs) location = (0, 0, 0);
         // location starts as (0, 0, 0), so with no RTT job the outs are all 0 and the result is
         // false. address.Value requires a non-null address, and AssignGeoIpValues calls this only
         // after checking HasValue. State and country are narrowed to short and byte.
         bool found = FeederLocationFromRttJob.Instance?.TryGetLocation(address.Value, out location) ?? false;
         cityId = location.GeoId;
         stateId = (short)location.StateIdMs;
         countryId = (byte)location.CountryIdMs;
         return found;
      }

      public static void AssignGeoIpValues(AvailableGeoIpLookupOptions geoIpLookupOption, IPAddressStruct? address, int? clientId, int? divisionId, bool needsAsn, ref int? cityId, ref short? stateId, ref byte countryId, ref int asn)
      {
         // This overload bridges nullable city and state: null goes in as 0, and any result of 0
         // or less comes back as null. A null state left unchanged by the lookups returns null,
         // while a lookup setting state 17 returns 17. utcNow is not passed on, so a range lookup
         // uses the current time.
         int lclCityId = cityId.GetValueOrDefault();
         short lclStateId = stateId.GetValueOrDefault();
         AssignGeoIpValues(geoIpLookupOption, address, clientId, divisionId, needsAsn, ref lclCityId, ref lclStateId, ref countryId, ref asn);
         cityId = lclCityId > 0 ? lclCityId : new int?();
         stateId = lclStateId > 0 ? lclStateId : new short?();
      }

      public static void PopulateInternetServiceDetailsIds(IPingProperties ping)
      {
      }

      //
      // Object Methods
      //

      public override string ToString()
      {
         // The round trip part has three shapes. More than ten entries print a summary of avg,
         // min, max and packets. One to ten entries print each value padded to width 4, with "<1"
         // for zero or negative and "*" for null. An empty list with no successes prints "*" once
         // per legacy sent packet, or three times when that count is 0. Container round trips are
         // pulled into an empty list first.
         StringBuilder sb = new StringBuilder();
         AssignListRoundTripTimesFromProbeData();
         int rttCount = _listRoundTripTimes.Count;
         if (10 < rttCount)
         {
            sb.AppendFormat(CultureInfo.InvariantCulture, "avg={0,4}, min={1,4}, max={2,4}, pkts={3}, ", RoundTripTimeMSecAvgInfo, RoundTripTimeMSecMinInfo, RoundTripTimeMSecMaxInfo, PacketsSentSuccessInfo);
         }
         else if (0 < rttCount)
         {
            int? rtt;
            for (int i = 0; i < rttCount; i++)
            {
               rtt = _listRoundTripTimes[i];
               sb.AppendFormat(CultureInfo.InvariantCulture, "{0,4}, ", rtt.HasValue ? (rtt.Value > 0 ? rtt.Value.ToString(CultureInfo.InvariantCulture) : RoundTripTimeLessThanOne) : RoundTripTimeNull);
            }
         }
         else if (PacketsSentSuccess == 0)
         {
            for (int i = 0; i < (0 < _packetsSent ? _packetsSent : 3); i++)
               sb.Append($"{RoundTripTimeNull, 4}, ");
         }

         string addressStr = HostNameAddress;
         // The remaining fields are appended only when set, so the text length varies.
         sb.AppendFormat(CultureInfo.InvariantCulture, "addr={0}, span={1}", addressStr != null ? string.Format(CultureInfo.InvariantCulture, "\"{0}\"", addressStr) : NA, BaseWaterfallMetric.GetTimingString(_spanMSec, true));
         if (0 < _bufferSize)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", buf={0}", _bufferSize);
         if (_asnValues != null)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", asn={0}", _asnValues);
         // HasError uses the stored status and reachability, while the printed value is the
         // derived FailureStatus.
         if (HasError)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", fail_status={0}", FailureStatus);
         // Geography appears only when the node's own country is positive; state and city are
         // nested under that test.
         if (_countryId > 0)
         {
            sb.AppendFormat(CultureInfo.InvariantCulture, ", country={0}", _countryId);
            if (_stateId.HasValue)
               sb.AppendFormat(CultureInfo.InvariantCulture, ", state={0}", _stateId.Value);
            if (_cityId.HasValue)
               sb.AppendFormat(CultureInfo.InvariantCulture, ", city={0}", _cityId.Value);
         }
         if (MplsLabel.HasValue)
            sb.Append($", mpls_label={MplsLabel} (bos={MplsBottomOfStack}, qos={MplsQualityOfService}, ttl={MplsTtl})");
         double? jitter = Jitter;
         if (jitter.HasValue)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", jitter={0}", jitter);
         if (!string.IsNullOrEmpty(_matchedPrefix))
            sb.Append($", prefix={_matchedPrefix}");
         // A device name takes precedence over the ID; the ID is printed only when there is no
         // name.
         if (HasNetworkDeviceInfo)
         {
            sb.Append(", network_device (");
            List<string> listNetworkDeviceStr = new List<string>(3);
            if (NetworkDeviceType != AvailableGlimpseSonarNetworkDeviceType.None)
               listNetworkDeviceStr.Add($"type={NetworkDeviceType}");
            if (!string.IsNullOrEmpty(_networkDeviceName))
               listNetworkDeviceStr.Add("name=" + _networkDeviceName);
            else if (NetworkDeviceId != 0)
               listNetworkDeviceStr.Add($"id={NetworkDeviceId}");
            sb.Append(string.Join(", ", listNetworkDeviceStr));
            sb.Append(")");
         }

         if (0 < BottleneckMtu)
            sb.Append($", mtu={BottleneckMtu}");
         if (0 < ContinuousFrequencyMSec)
            sb.Append($", cont_freq_msec={ContinuousFrequencyMSec}");
         if (0 < TimeoutMSec)
            sb.Append($", timeout_msec={TimeoutMSec}");
         if (SetInternetServiceDetailsIds?.Count > 0)
            sb.Append($", internet_service_details_ids={string.Join(",", SetInternetServiceDetailsIds)}");

         return sb.ToString();
      }

      public object Clone()
      {
         // The clone comes from the copy constructor, so it gets its own round trip list and its
         // own container copy.
         return new PingData(this);
      }

      public int CompareTo(PingData other)
      {
         // Ordering uses the text of the node's own address only and ignores any container
         // address. A null address gives a null string, which string.Compare sorts before any
         // non-null text. other must not be null.
         return string.Compare(_address?.ToString(), other._address?.ToString());
      }

      public override void Write(BinaryWriter writer)
      {
         base.Write(writer);
         // From version 13 a boolean precedes the body and selects the layout; it is true only
         // when a container with probe data exists. Versions up to 12 always take the layout
         // without a container, so any container is left out of their output.
         var withEmbeddedProbeContainer = Version > 12 && _probeContainer is var probeContainer && probeContainer != null && probeContainer.HasProbeData; // Force no probing if legacy file type
         if (Version > 12) writer.Write(withEmbeddedProbeContainer);
         if (withEmbeddedProbeContainer)
            WriteWithProbeContainer(writer);
         else
            WriteWithoutProbeContainer(writer);
      }

      public override void Read(BinaryReader reader)
      {
         // Clear runs before base.Read so no earlier state leaks into fields the stream lacks.
         // Clear leaves Version alone, so the Version in effect after base.Read drives the layout
         // choice, and from version 13 the boolean written by Write decides it.
         _isReadFromBinary = true;
         Clear();
         base.Read(reader);
         var withEmbeddedProbeContainer = Version > 12 && reader.ReadBoolean();
         if (withEmbeddedProbeContainer)
            ReadWithProbeContainer(reader);
         else
            ReadWithoutProbeContainer(reader);
      }

      private void WriteWithoutProbeContainer(BinaryWriter writer)
      {
         // Fields are written in a fixed order under nested version checks.
         // ReadWithoutProbeContainer must mirror every branch in the same order, or every later
         // field shifts.
         byte version = Version;
         writer.WriteVarBinary1(_address?.GetAddressBytes());
         writer.WriteVarString1(_hostName);
         if (version > 3)
         {
            // Version 4 and later store a count byte followed by nullable entries, and a node with
            // probe data writes a count of 0. Versions 1 to 3 store success, sent and average
            // here, and max and min after the buffer size.
            byte c = (byte)(HasProbeData ? 0 : _listRoundTripTimes.Count);
            writer.Write(c);
            if (0 < c)
            {
               for (byte i = 0; i < c; i++)
               {
                  writer.WriteNullable(_listRoundTripTimes[i]);
               }
            }
         }
         else
         {
            writer.Write(_packetsSentSuccess);
            writer.Write(_packetsSent);
            writer.Write(_roundTripTimeMSecAvg);
         }
         writer.Write((short)_failureStatus);
         writer.Write(_bufferSize);
         if (version <= 3)
         {
            writer.Write(_roundTripTimeMSecMax);
            writer.Write(_roundTripTimeMSecMin);
         }
         writer.WriteTimeSpan(_span, TimeSpanUtility.Format.WholeMilliseconds);
         // Each nested level adds the fields of one newer version, so version n writes everything
         // up to and including its own level.
         if (version > 1)
         {
            writer.Write(_isFromDebugOnFailure);
            if (version > 2)
            {
               writer.Write(_spanMSec);
               if (version > 4)
               {
                  writer.WriteVarString1(_asnValues);
                  if (version > 5)
                  {
                     writer.Write(_countryId);
                     // State and city are present only when the country is positive, and the
                     // reader applies the same test.
                     if (0 < _countryId)
                     {
                        writer.WriteNullable(_stateId);
                        writer.WriteNullable(_cityId);
                     }
                     if (version > 6)
                     {
                        writer.Write((byte)(_pingType ?? 0));
                        if (version > 7)
                        {
                           // JsonSizeV1 equals 11, so versions 12 and later write the MplsData
                           // string. Versions 8 to 11 write the nullable label, followed by three
                           // bytes only when the label has a value.
                           if (version > JsonSizeV1)
                           {
                              writer.WriteVarString1(_mplsData);
                           }
                           else
                           {
                              writer.WriteNullable(MplsLabel);
                              if (MplsLabel.HasValue)
                              {
                                 writer.Write(MplsBottomOfStack);
                                 writer.Write(MplsQualityOfService);
                                 writer.Write(MplsTtl);
                              }
                           }
                           if (version > 8)
                           {
                              writer.WriteVarString1(_matchedPrefix);
                              if (version > 9)
                              {
                                 writer.Write(NetworkDeviceId);
                                 writer.Write((byte)NetworkDeviceType);
                                 if (version > 10)
                                 {
                                    writer.WriteVarString1(_networkDeviceName);
                                    // The threshold is again JsonSizeV1 (11), so BottleneckMtu is
                                    // stored from version 12.
                                    if (version > JsonSizeV1)
                                    {
                                       writer.Write(BottleneckMtu);
                                    }
                                 }
                              }
                           }
                        }
                     }
                  }
               }
            }
         }
         // The end-of-record marker closes this layout and is matched by ReadEndOfRecord.
         writer.WriteEndOfRecord();
      }

      private void ReadAddress(BinaryReader reader)
      {
         // A null byte array from the stream leaves the address null.
         byte[] addressValue = null;
         BinaryFileUtility.ReadVarBinary1(reader, ref addressValue);
         _address = addressValue != null ? new IPAddressStruct?(new IPAddressStruct(addressValue)) : (IPAddressStruct?)null;
      }

      private void ReadWithoutProbeContainer(BinaryReader reader)
      {
         byte version = Version;
         ReadAddress(reader);
         reader.ReadVarString1(ref _hostName);
         // The list is cleared before reading. For version 4 and later a non-zero count allocates
         // a new list of exactly that size.
         _listRoundTripTimes.Clear();
         if (version > 3)
         {
            byte c = reader.ReadByte();
            if (0 < c)
            {
               _listRoundTripTimes = new List<int?>(c);
               int? rt;
               for (byte i = 0; i < c; i++)
               {
                  BinaryFileUtility.ReadNullable(reader, out rt);
                  _listRoundTripTimes.Add(rt);
               }
            }
         }
         else
         {
            _packetsSentSuccess = reader.ReadByte();
            _packetsSent = reader.ReadByte();
            _roundTripTimeMSecAvg = reader.ReadInt32();
         }
         // Zero maps to None directly. Other codes go through the FailureStatus setter, which
         // stores undefined codes as -1.
         short failureStatus = reader.ReadInt16();
         if (failureStatus != 0)
            FailureStatus = (AvailablePingErrorCode)failureStatus;
         else
            _failureStatus = AvailablePingErrorCode.None;
         _bufferSize = reader.ReadInt16();
         if (version <= 3)
         {
            _roundTripTimeMSecMax = reader.ReadInt32();
            _roundTripTimeMSecMin = reader.ReadInt32();
         }
         reader.ReadTimeSpan(ref _span, TimeSpanUtility.Format.WholeMilliseconds);
         // Every field a later version would add is reset here, before the version checks, so an
         // older stream leaves them empty. _spanMSec is first derived from the TimeSpan and is
         // replaced by the stored value from version 3.
         _isFromDebugOnFailure = false;
         _spanMSec = BaseWaterfallMetric.GetTimingMSec(_span.TotalSeconds);
         BottleneckMtu = 0;
         _asnValues = null;
         _countryId = 0;
         _stateId = null;
         _cityId = null;
         _pingType = null;
         _matchedPrefix = null;
         _mplsData = null;
         MplsLabel = null;
         MplsBottomOfStack = 0;
         MplsQualityOfService = 0;
         MplsTtl = 0;
         NetworkDeviceId = 0;
         _networkDeviceName = null;
         NetworkDeviceType = AvailableGlimpseSonarNetworkDeviceType.None;
         _probeContainer = null;
         if (version > 1)
         {
            _isFromDebugOnFailure = reader.ReadBoolean();
            if (version > 2)
            {
               _spanMSec = reader.ReadInt32();
               if (version > 4)
               {
                  reader.ReadVarString1(ref _asnValues);
                  if (version > 5)
                  {
                     _countryId = reader.ReadByte();
                     if (0 < _countryId)
                     {
                        reader.ReadNullable(out _stateId);
                        reader.ReadNullable(out _cityId);
                     }
                     if (version > 6)
                     {
                        // A stored 0 means no ping type. Other values are cast directly, without
                        // the PingType setter's filtering.
                        byte pingType = reader.ReadByte();
                        if (pingType != 0)
                           _pingType = (AvailableMonitorType)pingType;
                        if (version > 7)
                        {
                           // JsonSizeV1 (11) is the same threshold the writer uses, so MplsData is
                           // read from version 12 and the label group for versions 8 to 11.
                           if (version > JsonSizeV1)
                           {
                              reader.ReadVarString1(ref _mplsData);
                           }
                           else
                           {
                              reader.ReadNullable(out int? mplsLabel);
                              MplsLabel = mplsLabel;
                              if (MplsLabel.HasValue)
                              {
                                 MplsBottomOfStack = reader.ReadByte();
                                 MplsQualityOfService = reader.ReadByte();
                                 MplsTtl = reader.ReadByte();
                              }
                           }
                           if (version > 8)
                           {
                              reader.ReadVarString1(ref _matchedPrefix);
                              if (version > 9)
                              {
                                 NetworkDeviceId = reader.ReadInt32();
                                 NetworkDeviceType = (AvailableGlimpseSonarNetworkDeviceType)reader.ReadByte();
                                 if (version > 10)
                                 {
                                    reader.ReadVarString1(ref _networkDeviceName);
                                    if (version > JsonSizeV1)
                                    {
                                       BottleneckMtu = reader.ReadUInt16();
                                    }
                                 }
                              }
                           }
                        }
                     }
                  }
               }
            }
         }

         reader.ReadEndOfRecord();
      }

      private void WriteWithProbeContainer(BinaryWriter writer)
      {
         // Version 13 omits address and host from this layout, so after reading such a stream
         // those values come only from the container through the getter fallbacks; from version 14
         // they are stored. The order here must match ReadWithProbeContainer field for field.
         if (Version > 13)
         {
            writer.WriteVarBinary1(_address?.GetAddressBytes());
            writer.WriteVarString1(_hostName);
         }
         writer.Write(_bufferSize);
         writer.WriteTimeSpan(_span, TimeSpanUtility.Format.WholeMilliseconds);
         writer.Write(_isFromDebugOnFailure);
         writer.Write(_spanMSec);
         writer.Write((byte)(_pingType ?? 0));
         writer.Write(NetworkDeviceId);
         writer.Write((byte)NetworkDeviceType);
         writer.WriteVarString1(_networkDeviceName);
         writer.Write(BottleneckMtu);
         _probeContainer.Write(writer);
         // Continuous frequency and timeout follow the container's own record and exist only from
         // version 15.
         if (Version > 14)
         {
            writer.Write(ContinuousFrequencyMSec);
            writer.Write(TimeoutMSec);
         }
         writer.WriteEndOfRecord();
      }
      private void ReadWithProbeContainer(BinaryReader reader)
      {
         if (Version > 13)
         {
            ReadAddress(reader);
            reader.ReadVarString1(ref _hostName);
         }
         _bufferSize = reader.ReadInt16();
         reader.ReadTimeSpan(ref _span, TimeSpanUtility.Format.WholeMilliseconds);
         _isFromDebugOnFailure = reader.ReadBoolean();
         _spanMSec = reader.ReadInt32();
         // _pingType is reset before reading because this reader has no shared reset block like
         // ReadWithoutProbeContainer.
         _pingType = null;
         byte pingType = reader.ReadByte();
         if (pingType != 0)
            _pingType = (AvailableMonitorType)pingType;
         NetworkDeviceId = reader.ReadInt32();
         NetworkDeviceType = (AvailableGlimpseSonarNetworkDeviceType)reader.ReadByte();
         reader.ReadVarString1(ref _networkDeviceName);
         BottleneckMtu = reader.ReadUInt16();
         var probeContainer = new PingProbeContainer();
         probeContainer.Read(reader);
         // The container is fully read before this assignment, so the ProbeContainer setter can
         // replace the round trip list with the container's.
         ProbeContainer = probeContainer;
         if (Version > 14)
         {
            ContinuousFrequencyMSec = reader.ReadUInt16();
            TimeoutMSec = reader.ReadUInt16();
         }
         reader.ReadEndOfRecord();
      }

      /// <summary>
      /// <see cref="AsnValues"/> is used to store multiple ASN only at <see cref="SyntheticNodeTraceRouteRawHopReportData"/> level.
      /// </summary>
      public void Write(out JsonObject writer)
      {
         // The array's first element is the version, and every later slot is identified only by
         // its position. Read(JsonObject) walks the same version gates with a running index.
         List<JsonObject> o = new List<JsonObject>(JsonSize);
         o.Add(new JsonObject(Version));
         byte version = Version;
         // The address travels as a hex string of its bytes, or as null.
         if (_address.HasValue) o.Add(new JsonObject(StringUtility.ConvertByteArrayToHexString(_address.Value.GetAddressBytes())));
         else o.Add(JsonObject.Null);
         o.Add(new JsonObject(_hostName));
         if (version > 3)
         {
            // From version 4 one slot holds the round trip array, or null when the list is empty
            // or probe data exists.
            int c = HasProbeData ? 0 : _listRoundTripTimes.Count;
            if (0 < c)
            {
               List<JsonObject> j = new List<JsonObject>(c);
               int? rtt;
               for (int i = 0; i < c; i++)
               {
                  rtt = _listRoundTripTimes[i];
                  j.Add(rtt.HasValue ? new JsonObject(rtt.Value) : JsonObject.Null);
               }
               o.Add(new JsonObject(j));
            }
            else
            {
               o.Add(JsonObject.Null);
            }
         }
         else
         {
            o.Add(new JsonObject(_packetsSentSuccess));
            o.Add(new JsonObject(_packetsSent));
            o.Add(new JsonObject(_roundTripTimeMSecAvg));
         }
         o.Add(new JsonObject((int)_failureStatus));
         o.Add(new JsonObject(_bufferSize));
         if (version <= 3)
         {
            o.Add(new JsonObject(_roundTripTimeMSecMax));
            o.Add(new JsonObject(_roundTripTimeMSecMin));
         }
         o.Add(new JsonObject(_span));
         if (version > 1)
         {
            o.Add(new JsonObject(_isFromDebugOnFailure));
            if (version > 2)
            {
               o.Add(new JsonObject(_spanMSec));
               if (version > 4)
               {
                  o.Add(new JsonObject(_asnValues));
                  if (version > 5)
                  {
                     o.Add(new JsonObject(_countryId));
                     // Null state and city are written as 0, and the reader turns 0 or less back
                     // into null.
                     o.Add(new JsonObject((long)(_stateId ?? 0)));
                     o.Add(new JsonObject((long)(_cityId ?? 0)));
                     if (version > 6)
                     {
                        o.Add(new JsonObject((byte)(_pingType ?? 0)));
                        if (version > 7)
                        {
                           // JsonSizeV1 (11) marks version 12, where one MplsData slot replaces
                           // four. Versions 8 to 11 always emit four slots, nulls when there is no
                           // label, so later positions stay fixed.
                           if (version > JsonSizeV1)
                           {
                              o.Add(new JsonObject(_mplsData));
                           }
                           else
                           {
                              if (MplsLabel.HasValue)
                              {
                                 o.Add(new JsonObject((long)MplsLabel.Value));
                                 o.Add(new JsonObject(MplsBottomOfStack));
                                 o.Add(new JsonObject(MplsQualityOfService));
                                 o.Add(new JsonObject(MplsTtl));
                              }
                              else
                              {
                                 o.Add(JsonObject.Null);
                                 o.Add(JsonObject.Null);
                                 o.Add(JsonObject.Null);
                                 o.Add(JsonObject.Null);
                              }
                           }
                           if (version > 8)
                           {
                              o.Add(new JsonObject(_matchedPrefix));
                              if (version > 9)
                              {
                                 o.Add(new JsonObject(NetworkDeviceId));
                                 o.Add(new JsonObject((uint)NetworkDeviceType));
                                 if (version > 10)
                                 {
                                    o.Add(new JsonObject(_networkDeviceName));
                                    if (version > JsonSizeV1)
                                    {
                                       o.Add(new JsonObject(BottleneckMtu));
                                       if (version > 12)
                                       {
                                          // Version 13 and later always emit a container slot, an
                                          // empty JsonObject when there is no probe data, so the
                                          // version 15 slots keep their positions.
                                          if (HasProbeData) o.Add(JsonObject.ConvertObjectToJsonObject(_probeContainer));
                                          else o.Add(new JsonObject());
                                          if (version > 14)
                                          {
                                             o.Add(new JsonObject(ContinuousFrequencyMSec));
                                             o.Add(new JsonObject(TimeoutMSec));
                                          }
                                       }
                                    }
                                 }
                              }
                           }
                        }
                     }
                  }
               }
            }
         }
         writer = new JsonObject(o);
      }

      public void Read(JsonObject reader)
      {
         _isReadFromBinary = false;
         Clear();
         // ValidateArray is called with 8 before the version is known. Once Version is read from
         // slot 0, the array is validated again against JsonSize for that version.
         reader.ValidateArray(8);
         var readerArray = reader.ArrayObject;
         int i = 0;
         Version = (byte)readerArray[i++].IntegerObject;
         reader.ValidateArray(JsonSize);
         byte version = Version;
         string addressStr = readerArray[i++].StringObject;
         _address = (string.IsNullOrEmpty(addressStr) ? (IPAddressStruct?)null : new IPAddressStruct(StringUtility.ConvertHexStringToByteArray(addressStr)));
         // The host goes through the HostName setter, unlike the binary readers' direct
         // assignment.
         HostName = readerArray[i++].StringObject;
         if (version > 3)
         {
            var rtts = readerArray[i++].ArrayObject;
            if (rtts != null)
            {
               // At most 255 entries are read, and non-integer entries become null round trips.
               byte c = (byte)Math.Min(byte.MaxValue, rtts.Count);
               int? r;
               JsonObject o;
               for (byte j = 0; j < c; j++)
               {
                  o = rtts[j];
                  r = o.IsInteger ? (int)o.IntegerObject : default(int?);
                  _listRoundTripTimes.Add(r);
               }
            }
         }
         else
         {
            _packetsSentSuccess = (byte)readerArray[i++].IntegerObject;
            _packetsSent = (byte)readerArray[i++].IntegerObject;
            _roundTripTimeMSecAvg = (int)readerArray[i++].IntegerObject;
         }
         // This goes through the FailureStatus setter, so undefined codes become -1.
         FailureStatus = (AvailablePingErrorCode)(int)readerArray[i++].IntegerObject;
         _bufferSize = (short)readerArray[i++].IntegerObject;
         if (version <= 3)
         {
            _roundTripTimeMSecMax = (int)readerArray[i++].IntegerObject;
            _roundTripTimeMSecMin = (int)readerArray[i++].IntegerObject;
         }
         // Span's setter also derives _spanMSec; for version 3 and later the stored value
         // overwrites it just below.
         Span = readerArray[i++].TimeSpanObject;
         if (version > 1)
         {
            _isFromDebugOnFailure = (bool)readerArray[i++].BooleanObject;
            if (version > 2)
            {
               _spanMSec = (int)readerArray[i++].IntegerObject;
               if (version > 4)
               {
                  AsnValues = readerArray[i++].StringObject;
                  if (version > 5)
                  {
                     // State and city values of 0 or less become null, the inverse of the writer's
                     // null-to-0.
                     _countryId = (byte)readerArray[i++].IntegerObject;
                     _stateId = (short)readerArray[i++].IntegerObject;
                     if (_stateId <= 0) _stateId = null;
                     _cityId = (int)readerArray[i++].IntegerObject;
                     if (_cityId <= 0) _cityId = null;
                     if (version > 6)
                     {
                        byte pingType = (byte)readerArray[i++].IntegerObject;
                        if (pingType != 0)
                           PingType = (AvailableMonitorType)pingType;
                        if (version > 7)
                        {
                           JsonObject o;
                           if (version > JsonSizeV1)
                           {
                              MplsData = readerArray[i++].StringObject;
                           }
                           else
                           {
                              // For versions 8 to 11 a non-integer label slot means no MPLS data,
                              // and the three companion slots are skipped by advancing the index
                              // by 3.
                              o = readerArray[i++];
                              if (o.IsInteger)
                              {
                                 MplsLabel = (int)o.IntegerObject;
                                 MplsBottomOfStack = (byte)readerArray[i++].IntegerObject;
                                 MplsQualityOfService = (byte)readerArray[i++].IntegerObject;
                                 MplsTtl = (byte)readerArray[i++].IntegerObject;
                              }
                              else
                              {
                                 i += 3;
                              }
                           }
                           if (version > 8)
                           {
                              MatchedPrefix = readerArray[i++].StringObject;
                              if (version > 9)
                              {
                                 NetworkDeviceId = (int)readerArray[i++].IntegerObject;
                                 NetworkDeviceType = (AvailableGlimpseSonarNetworkDeviceType)(byte)readerArray[i++].IntegerObject;
                                 if (version > 10)
                                 {
                                    NetworkDeviceName = readerArray[i++].StringObject;
                                    if (version > JsonSizeV1)
                                    {
                                       if (!readerArray[i].IsNull)
                                          BottleneckMtu = (ushort)readerArray[i++].IntegerObject;
                                       if (version > 12)
                                       {
                                          // Only an array slot is read as a container, and it is
                                          // assigned through ProbeContainer so its round trips
                                          // replace the node list.
                                          o = readerArray[i++];
                                          if (o.IsArray)
                                          {
                                             var probeContainer = new PingProbeContainer();
                                             probeContainer.Read(o);
                                             ProbeContainer = probeContainer;
                                          }
                                          if (version > 14)
                                          {
                                             ContinuousFrequencyMSec = (ushort)readerArray[i++].IntegerObject;
                                             TimeoutMSec = (ushort)readerArray[i++].IntegerObject;
                                          }
                                       }
                                    }
                                 }
                              }
                           }
                        }
                     }
                  }
               }
            }
         }
      }

      public void WriteDictionary(IDictionary<string, JsonObject> writer)
      {
         // Long keys are written, beginning with the base members in upper-case key form. Address,
         // host, ASN, MPLS data and matched prefix use the fallback-aware properties, so container
         // values appear at node level.
         base.WriteWithKeyCasing(writer, true);
         var builder = new JsonSerializationBuilder(writer);
         builder
            .AddEntry(JsonSubKeyAddress, AddressStruct, null)
            .AddEntry(JsonSubKeyHostName, HostName, null)
            .AddEntry(JsonSubKeyAsnValues, AsnValues, null)
            .AddEntry(JsonSubKeyBufferSize, _bufferSize, (short)0);
         // Failure status is written only for errors, and then as the derived FailureStatus.
         if (HasError)
            builder.AddEntry(JsonSubKeyFailureStatus, (long)(int)FailureStatus, 0L);
         if (_isFromDebugOnFailure)
            builder.AddEntry(JsonSubKeyIsFromDebugOnFailure, 1, 0);
         builder.AddEntry(JsonSubKeySpanMSec, _spanMSec, 0)
            .AddEntry(JsonSubKeyMplsData, MplsData, null);
         if (MplsLabel.HasValue)
         {
            builder.AddEntry(JsonSubKeyMplsLabel, MplsLabel.Value, 0)
               .AddEntry(JsonSubKeyMplsBottomOfStack, MplsBottomOfStack, (byte)0)
               .AddEntry(JsonSubKeyMplsQualityOfService, MplsQualityOfService, (byte)0)
               .AddEntry(JsonSubKeyMplsTtl, MplsTtl, (byte)0);
         }
         builder.AddEntry(JsonSubKeyMatchedPrefix, MatchedPrefix, null);
         if (HasProbeData)
         {
            Dictionary<string, JsonObject> d = new Dictionary<string, JsonObject>();
            _probeContainer.WriteDictionary(d);
            builder.AddEntry(JsonKeyProbeContainer, new JsonObject(d), null);
         }
         // A non-empty round trip list is written as an array. Otherwise a PacketsSent dictionary
         // carries Total, Failed when positive, and the legacy avg, max and min only when at least
         // one packet succeeded.
         int c = _listRoundTripTimes.Count;
         if (0 < c)
         {
            var a = JsonObject.GetJsonArrayForWriting(writer, JsonKeyPacketsSentRoundTripTimes);
            int? rtt;
            for (int j = 0; j < c; j++)
            {
               rtt = _listRoundTripTimes[j];
               a.Add(rtt.HasValue ? new JsonObject(rtt.Value) : JsonObject.Null);
            }
         }
         else
         {
            var d = JsonObject.GetJsonDictionaryForWriting(writer, JsonKeyPacketsSent);
            d[JsonSubKeyPacketsSentTotal] = new JsonObject(_packetsSent);
            int failed = PacketsSentFailure;
            if (0 < failed)
               d[JsonSubKeyPacketsSentFailed] = new JsonObject(failed);
            if (0 < PacketsSentSuccess)
            {
               var o = JsonObject.GetJsonDictionaryForWriting(d, JsonKeyPacketsSentRoundTripTime);
               o[JsonSubKeyPacketsSentRoundTripTimeAvg] = new JsonObject(_roundTripTimeMSecAvg);
               o[JsonSubKeyPacketsSentRoundTripTimeMax] = new JsonObject(_roundTripTimeMSecMax);
               o[JsonSubKeyPacketsSentRoundTripTimeMin] = new JsonObject(_roundTripTimeMSecMin);
            }
         }
         // Jitter is written here, but ReadDictionary does not read it back, since the Jitter
         // property is always recomputed from the list.
         builder.AddEntry(JsonSubKeyJitter, Jitter, null)
            .AddEntry(JsonSubKeyNetworkDeviceId, NetworkDeviceId, 0)
            .AddEntry(JsonSubKeyNetworkDeviceName, _networkDeviceName, null)
            .AddEntry(JsonSubKeyNetworkDeviceType, (byte)NetworkDeviceType, (byte)0)
            .AddEntry(JsonSubKeyBottleneckMtu, BottleneckMtu, (ushort)0)
            .AddEntry(JsonKeyContinuousFrequencyMSec, ContinuousFrequencyMSec, (ushort)0)
            .AddEntry(JsonKeyTimeoutMSec, TimeoutMSec, (ushort)0);

      }

      public void ReadDictionary(IDictionary<string, JsonObject> reader)
      {
         // Clear runs first, so a null reader leaves an empty instance. Every key is optional, and
         // an absent key keeps its cleared default.
         Clear();
         _isReadFromBinary = false;
         if (reader == null) return;
         base.ReadWithKeyCasing(reader, true);
         JsonObject o;
         if (reader.TryGetValue(JsonSubKeyAddress, out o)) IPAddressStruct.TryParse(o.StringObject, out _address);
         if (reader.TryGetValue(JsonSubKeyHostName, out o)) HostName = o.StringObject;
         if (reader.TryGetValue(JsonSubKeyAsnValues, out o)) AsnValues = o.StringObject;
         if (reader.TryGetValue(JsonSubKeyBufferSize, out o)) _bufferSize = (short)MathUtility.ValidateShort(o.IntegerObject);
         // Failure status is assigned straight to the field after ValidateShort, so the setter's
         // enum check does not apply.
         if (reader.TryGetValue(JsonSubKeyFailureStatus, out o)) _failureStatus = (AvailablePingErrorCode)MathUtility.ValidateShort(o.IntegerObject);
         if (reader.TryGetValue(JsonSubKeyIsFromDebugOnFailure, out o)) _isFromDebugOnFailure = 1 == o.IntegerObject;
         if (reader.TryGetValue(JsonSubKeySpanMSec, out o)) _spanMSec = MathUtility.ValidateInt(o.IntegerObject, int.MaxValue, int.MinValue);
         if (reader.TryGetValue(JsonSubKeyMplsData, out o)) MplsData = o.StringObject;
         // The MPLS companion values are read only when an integer label is present.
         if (reader.TryGetValue(JsonSubKeyMplsLabel, out o) && o.IsInteger)
         {
            MplsLabel = MathUtility.ValidateInt(o.IntegerObject, int.MaxValue, int.MinValue);
            if (reader.TryGetValue(JsonSubKeyMplsBottomOfStack, out o) && o.IsInteger) MplsBottomOfStack = (byte)MathUtility.ValidateByte(o.IntegerObject);
            if (reader.TryGetValue(JsonSubKeyMplsQualityOfService, out o) && o.IsInteger) MplsQualityOfService = (byte)MathUtility.ValidateByte(o.IntegerObject);
            if (reader.TryGetValue(JsonSubKeyMplsTtl, out o) && o.IsInteger) MplsTtl = (byte)MathUtility.ValidateByte(o.IntegerObject);
         }
         if (reader.TryGetValue(JsonSubKeyMatchedPrefix, out o) && o.IsString) MatchedPrefix = o.StringObject;
         if (reader.TryGetValue(JsonKeyProbeContainer, out o) && o.IsDictionary)
         {
            var probeContainer = new PingProbeContainer();
            probeContainer.ReadDictionary(o.DictionaryObject);
            ProbeContainer = probeContainer;
         }
         // Round trips and the PacketsSent fallback are read only when the container has neither
         // groups nor failures.
         if (CountProbeGroups == 0 && CountProbeFailures == 0) // Do not clobber when probe container has interesting content
         {
            var a = JsonObject.GetJsonArrayForReading(reader, JsonKeyPacketsSentRoundTripTimes);
            if (a != null)
            {
               byte c = (byte)Math.Min(byte.MaxValue, a.Count);
               int? r;
               for (byte j = 0; j < c; j++)
               {
                  o = a[j];
                  r = o.IsInteger ? (int)o.IntegerObject : default(int?);
                  _listRoundTripTimes.Add(r);
               }
            }
            if (_listRoundTripTimes.Count == 0)
            {
               var d = JsonObject.GetJsonDictionaryForReading(reader, JsonKeyPacketsSent);
               if (d != null)
               {
                  if (d.TryGetValue(JsonSubKeyPacketsSentTotal, out o)) _packetsSent = (byte)MathUtility.ValidateByte(o.IntegerObject);
                  // Success is total minus failed, or the total when Failed is absent, so Total 5
                  // and Failed 2 give 3.
                  if (d.TryGetValue(JsonSubKeyPacketsSentFailed, out o)) _packetsSentSuccess = (byte)(_packetsSent - MathUtility.ValidateByte(o.IntegerObject));
                  else _packetsSentSuccess = _packetsSent;
                  var f = JsonObject.GetJsonDictionaryForReading(d, JsonKeyPacketsSentRoundTripTime);
                  if (f != null)
                  {
                     if (f.TryGetValue(JsonSubKeyPacketsSentRoundTripTimeAvg, out o)) _roundTripTimeMSecAvg = MathUtility.ValidateInt(o.IntegerObject, int.MaxValue, int.MinValue);
                     if (f.TryGetValue(JsonSubKeyPacketsSentRoundTripTimeMax, out o)) _roundTripTimeMSecMax = MathUtility.ValidateInt(o.IntegerObject, int.MaxValue, int.MinValue);
                     if (f.TryGetValue(JsonSubKeyPacketsSentRoundTripTimeMin, out o)) _roundTripTimeMSecMin = MathUtility.ValidateInt(o.IntegerObject, int.MaxValue, int.MinValue);
                  }
               }
            }
         }
         if (reader.TryGetValue(JsonSubKeyNetworkDeviceId, out o) && o.IsInteger) NetworkDeviceId = MathUtility.ValidateInt(o.IntegerObject, int.MaxValue, int.MinValue);
         if (reader.TryGetValue(JsonSubKeyNetworkDeviceName, out o) && o.IsString) NetworkDeviceName = o.StringObject;
         if (reader.TryGetValue(JsonSubKeyNetworkDeviceType, out o) && o.IsInteger) NetworkDeviceType = (AvailableGlimpseSonarNetworkDeviceType)(byte)o.IntegerObject;
         if (reader.TryGetValue(JsonSubKeyBottleneckMtu, out o) && o.IsInteger) BottleneckMtu = (ushort)o.IntegerObject;
         if (reader.TryGetValue(JsonKeyContinuousFrequencyMSec, out o) && o.IsInteger)
            ContinuousFrequencyMSec = (ushort)o.IntegerObject;
         if (reader.TryGetValue(JsonKeyTimeoutMSec, out o) && o.IsInteger)
            TimeoutMSec = (ushort)o.IntegerObject;
      }

      /// <summary>
      /// This short-key form writes raw fields only, with no container fallbacks, and GetJsonKey
      /// applies the casing to each key.
      /// </summary>
      public override void WriteWithKeyCasing(IDictionary<string, JsonObject> writer, bool upperCase)
      {
         base.WriteWithKeyCasing(writer, upperCase);
         var builder = new JsonSerializationBuilder(writer);
         builder
            .AddEntry(GetJsonKey(JsonKeyAddressAbbr, upperCase), _address, null)
            .AddEntry(GetJsonKey(JsonKeyHostNameAbbr, upperCase), _hostName, null)
            .AddEntry(GetJsonKey(JsonKeyAsnValuesAbbr, upperCase), _asnValues, null)
            .AddEntry(GetJsonKey(JsonKeyBottleneckMtuAbbr, upperCase), BottleneckMtu, (ushort)0)
            .AddEntry(GetJsonKey(JsonKeyBufferSizeAbbr, upperCase), _bufferSize, (short)0)
            .AddEntry(GetJsonKey(JsonKeyFailureStatusAbbr, upperCase), (long)(int)_failureStatus, 0L)
            .AddEntry(GetJsonKey(JsonKeyIsFromDebugOnFailureAbbr, upperCase), _isFromDebugOnFailure ? 1 : 0, 0)
            .AddEntry(GetJsonKey(JsonKeySpanMSecAbbr, upperCase), _spanMSec, 0)
            .AddEntry(GetJsonKey(JsonKeyMatchedPrefixAbbr, upperCase), _matchedPrefix, null)
            .AddEntry(GetJsonKey(JsonKeyNetworkDeviceIdAbbr, upperCase), NetworkDeviceId, 0)
            .AddEntry(GetJsonKey(JsonKeyNetworkDeviceNameAbbr, upperCase), _networkDeviceName, null)
            .AddEntry(GetJsonKey(JsonKeyNetworkDeviceTypeAbbr, upperCase), (byte)NetworkDeviceType, (byte)0)
            .AddEntry(GetJsonKey(JsonKeyContinuousFrequencyMSecAbbr, upperCase), ContinuousFrequencyMSec, (ushort)0)
            .AddEntry(GetJsonKey(JsonKeyTimeoutMSecAbbr, upperCase), TimeoutMSec, (ushort)0);
         // MPLS data is added only when non-empty, and the label group only when a label exists.
         if (!string.IsNullOrEmpty(_mplsData))
            builder.AddEntry(GetJsonKey(JsonKeyMplsDataAbbr, upperCase), _mplsData, null);
         if (MplsLabel.HasValue)
         {
            builder.AddEntry(GetJsonKey(JsonKeyMplsLabelAbbr, upperCase), MplsLabel.Value, 0)
               .AddEntry(GetJsonKey(JsonKeyMplsBottomOfStackAbbr, upperCase), MplsBottomOfStack, (byte)0)
               .AddEntry(GetJsonKey(JsonKeyMplsQualityOfServiceAbbr, upperCase), MplsQualityOfService, (byte)0)
               .AddEntry(GetJsonKey(JsonKeyMplsTtlAbbr, upperCase), MplsTtl, (byte)0);
         }
         if (HasProbeData)
         {
            Dictionary<string, JsonObject> d = new Dictionary<string, JsonObject>();
            _probeContainer.WriteWithKeyCasing(d, upperCase);
            builder.AddEntry(GetJsonKey(JsonKeyProbeContainerAbbr, upperCase), new JsonObject(d), null);
         }
         // This uses the same array-or-PacketsSent choice as WriteDictionary, under the short
         // keys.
         int c = _listRoundTripTimes.Count;
         if (0 < c)
         {
            var a = JsonObject.GetJsonArrayForWriting(writer, GetJsonKey(JsonKeyPacketsSentRoundTripTimesAbbr, upperCase));
            int? rtt;
            for (int j = 0; j < c; j++)
            {
               rtt = _listRoundTripTimes[j];
               a.Add(rtt.HasValue ? new JsonObject(rtt.Value) : JsonObject.Null);
            }
         }
         else
         {
            var d = JsonObject.GetJsonDictionaryForWriting(writer, GetJsonKey(JsonKeyPacketsSentAbbr, upperCase));
            d[GetJsonKey(JsonKeyPacketsSentTotalAbbr, upperCase)] = new JsonObject(_packetsSent);
            int failed = PacketsSentFailure;
            if (0 < failed)
               d[JsonKeyPacketsSentFailedAbbr] = new JsonObject(failed);
            if (0 < PacketsSentSuccess)
            {
               var o = JsonObject.GetJsonDictionaryForWriting(d, GetJsonKey(JsonKeyPacketsSentRoundTripTimeAbbr, upperCase));
               o[GetJsonKey(JsonKeyPacketsSentRoundTripTimeAvgAbbr, upperCase)] = new JsonObject(_roundTripTimeMSecAvg);
               o[GetJsonKey(JsonKeyPacketsSentRoundTripTimeMaxAbbr, upperCase)] = new JsonObject(_roundTripTimeMSecMax);
               o[GetJsonKey(JsonKeyPacketsSentRoundTripTimeMinAbbr, upperCase)] = new JsonObject(_roundTripTimeMSecMin);
            }
         }
      }

      public override void ReadWithKeyCasing(IDictionary<string, JsonObject> reader, bool upperCase)
      {
         // A null reader clears and returns. Otherwise Clear is not called; each field is assigned
         // from its key or the given default, and base reads with CurrentVersionValue passed in.
         _isReadFromBinary = false;
         if (reader == null)
         {
            Clear();
            return;
         }
         base.ReadWithKeyCasing(reader, upperCase, CurrentVersionValue);
         var deserializer = new JsonDeserializer(reader);
         _address = deserializer.GetIPAddressStructNullable(GetJsonKey(JsonKeyAddressAbbr, upperCase), null, false);
         HostName = deserializer.GetString(GetJsonKey(JsonKeyHostNameAbbr, upperCase), null);
         AsnValues = deserializer.GetString(GetJsonKey(JsonKeyAsnValuesAbbr, upperCase), null);
         BottleneckMtu = deserializer.GetUShort(GetJsonKey(JsonKeyBottleneckMtuAbbr, upperCase), 0);
         _bufferSize = deserializer.GetShort(GetJsonKey(JsonKeyBufferSizeAbbr, upperCase), 0);
         _failureStatus = (AvailablePingErrorCode)deserializer.GetShort(GetJsonKey(JsonKeyFailureStatusAbbr, upperCase), 0);
         _isFromDebugOnFailure = deserializer.GetBool(GetJsonKey(JsonKeyIsFromDebugOnFailureAbbr, upperCase), false);
         _spanMSec = deserializer.GetInt(GetJsonKey(JsonKeySpanMSecAbbr, upperCase), 0);
         MatchedPrefix = deserializer.GetString(GetJsonKey(JsonKeyMatchedPrefixAbbr, upperCase), null);
         NetworkDeviceId = deserializer.GetInt(GetJsonKey(JsonKeyNetworkDeviceIdAbbr, upperCase), 0);
         NetworkDeviceName = deserializer.GetString(GetJsonKey(JsonKeyNetworkDeviceNameAbbr, upperCase), null);
         NetworkDeviceType = (AvailableGlimpseSonarNetworkDeviceType)deserializer.GetByte(GetJsonKey(JsonKeyNetworkDeviceTypeAbbr, upperCase), 0);
         ContinuousFrequencyMSec = deserializer.GetUShort(GetJsonKey(JsonKeyContinuousFrequencyMSecAbbr, upperCase), 0);
         TimeoutMSec = deserializer.GetUShort(GetJsonKey(JsonKeyTimeoutMSecAbbr, upperCase), 0);
         MplsData = deserializer.GetString(GetJsonKey(JsonKeyMplsDataAbbr, upperCase), null);
         MplsLabel = deserializer.GetIntNullable(GetJsonKey(JsonKeyMplsLabelAbbr, upperCase), null);
         if (MplsLabel.HasValue)
         {
            MplsBottomOfStack = deserializer.GetByte(GetJsonKey(JsonKeyMplsBottomOfStackAbbr, upperCase), 0);
            MplsQualityOfService = deserializer.GetByte(GetJsonKey(JsonKeyMplsQualityOfServiceAbbr, upperCase), 0);
            MplsTtl = deserializer.GetByte(GetJsonKey(JsonKeyMplsTtlAbbr, upperCase), 0);
         }
         // The list and container are reset before the container is read, so the ProbeContainer
         // setter supplies the list when the container has probe data.
         _listRoundTripTimes.Clear();
         _probeContainer = null;
         if (reader.TryGetValue(GetJsonKey(JsonKeyProbeContainerAbbr, upperCase), out var o) && o.IsDictionary)
         {
            var probeContainer = new PingProbeContainer();
            probeContainer.ReadWithKeyCasing(o.DictionaryObject, upperCase);
            ProbeContainer = probeContainer;
         }
         // Without probe data the node's own round trip array is read, and the PacketsSent
         // dictionary is consulted only if that array yields no entries.
         if (!HasProbeData) // Do not clobber when probe container has interesting content
         {
            var a = JsonObject.GetJsonArrayForReading(reader, GetJsonKey(JsonKeyPacketsSentRoundTripTimesAbbr, upperCase));
            if (a != null)
            {
               byte c = (byte)Math.Min(byte.MaxValue, a.Count);
               int? r;
               for (byte j = 0; j < c; j++)
               {
                  o = a[j];
                  r = o.IsInteger ? MathUtility.ValidateInt(o.IntegerObject, int.MaxValue, int.MinValue) : default(int?);
                  _listRoundTripTimes.Add(r);
               }
            }
            if (_listRoundTripTimes.Count == 0)
            {
               var d = JsonObject.GetJsonDictionaryForReading(reader, GetJsonKey(JsonKeyPacketsSentAbbr, upperCase));
               if (d != null)
               {
                  deserializer = new JsonDeserializer(d);
                  _packetsSent = deserializer.GetByte(GetJsonKey(JsonKeyPacketsSentTotalAbbr, upperCase), 0);
                  byte failed = deserializer.GetByte(JsonKeyPacketsSentFailedAbbr, 0);
                  // Success is total minus failed, floored at 0, so Total 3 and Failed 5 give 0.
                  _packetsSentSuccess = (byte)Math.Max(0, _packetsSent - failed);
                  var rtt = JsonObject.GetJsonDictionaryForReading(d, GetJsonKey(JsonKeyPacketsSentRoundTripTimeAbbr, upperCase));
                  if (rtt != null)
                  {
                     deserializer = new JsonDeserializer(rtt);
                     _roundTripTimeMSecAvg = deserializer.GetInt(GetJsonKey(JsonKeyPacketsSentRoundTripTimeAvgAbbr, upperCase), 0);
                     _roundTripTimeMSecMax = deserializer.GetInt(GetJsonKey(JsonKeyPacketsSentRoundTripTimeMaxAbbr, upperCase), 0);
                     _roundTripTimeMSecMin = deserializer.GetInt(GetJsonKey(JsonKeyPacketsSentRoundTripTimeMinAbbr, upperCase), 0);
                  }
               }
            }
         }
      }

      public override void Write(XmlNode parent, XmlDocument document)
      {
         base.Write(parent, document);
         // Element names are the long keys. Most optional values are written only when set, while
         // buffer size and span are always written.
         if (_address.HasValue) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyAddress, _address.ToString());
         if (!string.IsNullOrEmpty(_hostName)) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyHostName, _hostName);
         if (!string.IsNullOrEmpty(_asnValues)) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyAsnValues, _asnValues);
         XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyBufferSize, _bufferSize);
         if (HasError)
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyFailureStatus, (short)_failureStatus);
         // From-debug is a presence-only element, and Read sets the flag whenever the element
         // exists.
         if (_isFromDebugOnFailure)
            XmlUtility.GetXmlNodeForWriting(parent, document, JsonSubKeyIsFromDebugOnFailure);
         XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeySpanMSec, _spanMSec);
         if (!string.IsNullOrEmpty(_mplsData)) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyMplsData, _mplsData);
         if (MplsLabel.HasValue)
         {
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyMplsLabel, MplsLabel.Value);
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyMplsBottomOfStack, MplsBottomOfStack);
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyMplsQualityOfService, MplsQualityOfService);
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyMplsTtl, MplsTtl);
         }
         if (!string.IsNullOrEmpty(_matchedPrefix)) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyMatchedPrefix, _matchedPrefix);
         if (NetworkDeviceId != 0) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyNetworkDeviceId, NetworkDeviceId);
         if (!string.IsNullOrEmpty(_networkDeviceName)) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyNetworkDeviceName, _networkDeviceName);
         if (NetworkDeviceType != AvailableGlimpseSonarNetworkDeviceType.None) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyNetworkDeviceType, (byte)NetworkDeviceType);
         if (0 < BottleneckMtu) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyBottleneckMtu, BottleneckMtu);
         if (HasProbeData)
         {
            var n = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyProbeContainer);
            _probeContainer.Write(n, document);
         }
         // Each round trip is a RoundTripTime child, left empty for a lost packet. An empty list
         // writes the PacketsSent element with the legacy counters instead.
         int c = _listRoundTripTimes.Count;
         if (0 < c)
         {
            XmlNode n = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyPacketsSentRoundTripTimes), x;
            int? rtt;
            for (int i = 0; i < c; i++)
            {
               x = XmlUtility.GetXmlNodeForWriting(n, document, JsonSubKeyPacketsSentRoundTripTime, false);
               rtt = _listRoundTripTimes[i];
               if (rtt.HasValue)
                  x.InnerText = rtt.Value.ToString(CultureInfo.InvariantCulture);
            }
         }
         else
         {
            XmlNode n = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyPacketsSent);
            XmlUtility.GetXmlNodeForWritingValue(n, document, JsonSubKeyPacketsSentTotal, _packetsSent);
            int failed = PacketsSentFailure;
            if (0 < failed)
               XmlUtility.GetXmlNodeForWritingValue(n, document, JsonSubKeyPacketsSentFailed, failed);
            if (0 < PacketsSentSuccess)
            {
               var r = XmlUtility.GetXmlNodeForWriting(n, document, JsonKeyPacketsSentRoundTripTime);
               XmlUtility.GetXmlNodeForWritingValue(r, document, JsonSubKeyPacketsSentRoundTripTimeAvg, _roundTripTimeMSecAvg);
               XmlUtility.GetXmlNodeForWritingValue(r, document, JsonSubKeyPacketsSentRoundTripTimeMax, _roundTripTimeMSecMax);
               XmlUtility.GetXmlNodeForWritingValue(r, document, JsonSubKeyPacketsSentRoundTripTimeMin, _roundTripTimeMSecMin);
            }
         }
         double? jitter = Jitter;
         if (jitter.HasValue) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyJitter, jitter.Value);
         if (0 < ContinuousFrequencyMSec) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyContinuousFrequencyMSec, ContinuousFrequencyMSec);
         if (0 < TimeoutMSec) XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonKeyTimeoutMSec, TimeoutMSec);
      }

      public override void Read(XmlNode parent)
      {
         // Clear runs first, and every element is then optional. The address goes through
         // IPAddressStruct.TryParse directly into _address.
         Clear();
         _isReadFromBinary = false;
         base.Read(parent);
         XmlNode node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyAddress);
         if (node != null) IPAddressStruct.TryParse(node.InnerText, out _address);
         node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyHostName);
         if (node != null) HostName = node.InnerText;
         node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyAsnValues);
         if (node != null) AsnValues = node.InnerText;
         node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyBufferSize);
         if (node != null) _bufferSize = XmlUtility.GetXmlNodeShort(node);
         node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyFailureStatus);
         if (node != null) _failureStatus = (AvailablePingErrorCode)XmlUtility.GetXmlNodeShort(node);
         node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyIsFromDebugOnFailure);
         if (node != null) _isFromDebugOnFailure = true;
         node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeySpanMSec);
         if (node != null) _spanMSec = XmlUtility.GetXmlNodeInt(node);
         node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyMplsData);
         if (node != null) MplsData = node.InnerText;
         node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyMplsLabel);
         if (node != null)
         {
            MplsLabel = XmlUtility.GetXmlNodeInt(node);
            node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyMplsBottomOfStack);
            if (node != null) MplsBottomOfStack = XmlUtility.GetXmlNodeByte(node);
            node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyMplsQualityOfService);
            if (node != null) MplsQualityOfService = XmlUtility.GetXmlNodeByte(node);
            node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyMplsTtl);
            if (node != null) MplsTtl = XmlUtility.GetXmlNodeByte(node);
         }
         node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyMatchedPrefix);
         if (node != null) MatchedPrefix = node.InnerText;
         node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyNetworkDeviceId);
         if (node != null) NetworkDeviceId = XmlUtility.GetXmlNodeInt(node);
         node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyNetworkDeviceName);
         if (node != null) NetworkDeviceName = XmlUtility.GetXmlNodeString(node);
         node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyNetworkDeviceType);
         if (node != null) NetworkDeviceType = (AvailableGlimpseSonarNetworkDeviceType)XmlUtility.GetXmlNodeByte(node);
         node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyBottleneckMtu);
         if (node != null) BottleneckMtu = XmlUtility.GetXmlNodeUShort(node);
         // A container element is read and assigned through ProbeContainer before the round trip
         // checks, so its probe data decides whether the node's own list is read.
         node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyProbeContainer);
         if (node != null)
         {
            var probeContainer = new PingProbeContainer();
            probeContainer.Read(node);
            ProbeContainer = probeContainer;
         }
         if (!HasProbeData) // Do not clobber when probe container has interesting content
         {
            node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyPacketsSentRoundTripTimes);
            if (node != null)
            {
               // Up to 255 RoundTripTime children are read, and empty text becomes a null round
               // trip.
               var nl = node.SelectNodes(JsonSubKeyPacketsSentRoundTripTime);
               int c = Math.Min(byte.MaxValue, nl.Count);
               if (0 < c)
               {
                  int? rtt;
                  for (int j = 0; j < c; j++)
                  {
                     node = nl[j];
                     rtt = 0 < node.InnerText.Length ? XmlUtility.GetXmlNodeInt(node) : default(int?);
                     _listRoundTripTimes.Add(rtt);
                  }
               }
            }
            if (_listRoundTripTimes.Count == 0)
            {
               node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyPacketsSent);
               if (node != null)
               {
                  XmlNode n = XmlUtility.GetXmlNodeForReading(node, JsonSubKeyPacketsSentTotal);
                  if (n != null)
                     _packetsSent = XmlUtility.GetXmlNodeByte(n);
                  n = XmlUtility.GetXmlNodeForReading(node, JsonSubKeyPacketsSentFailed);
                  // As in the JSON readers, success is total minus failed, or the total when no
                  // Failed element exists.
                  if (n != null)
                     _packetsSentSuccess = (byte)(_packetsSent - XmlUtility.GetXmlNodeByte(n));
                  else
                     _packetsSentSuccess = _packetsSent;
                  var rtt = XmlUtility.GetXmlNodeForReading(node, JsonKeyPacketsSentRoundTripTime);
                  if (rtt != null)
                  {
                     n = XmlUtility.GetXmlNodeForReading(rtt, JsonSubKeyPacketsSentRoundTripTimeAvg);
                     if (n != null) _roundTripTimeMSecAvg = XmlUtility.GetXmlNodeInt(n);
                     n = XmlUtility.GetXmlNodeForReading(rtt, JsonSubKeyPacketsSentRoundTripTimeMax);
                     if (n != null) _roundTripTimeMSecMax = XmlUtility.GetXmlNodeInt(n);
                     n = XmlUtility.GetXmlNodeForReading(rtt, JsonSubKeyPacketsSentRoundTripTimeMin);
                     if (n != null) _roundTripTimeMSecMin = XmlUtility.GetXmlNodeInt(n);
                  }
               }
            }
         }
         node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyContinuousFrequencyMSec);
         if (node != null) ContinuousFrequencyMSec = XmlUtility.GetXmlNodeUShort(node);
         node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTimeoutMSec);
         if (node != null) TimeoutMSec = XmlUtility.GetXmlNodeUShort(node);
      }

      public void Write(TextFile writer)
      {
         // One line is written in the column order of GetCsvHeader.
         writer.WriteNextField(RoundTripTimeMSecAvgInfo);
         writer.WriteNextField(RoundTripTimeMSecMinInfo);
         writer.WriteNextField(RoundTripTimeMSecMaxInfo);
         writer.WriteNextField(PacketsSentSuccessInfo);
         writer.WriteNextField(_bufferSize.ToString(CultureInfo.InvariantCulture));
         writer.WriteNextField(HostNameAddress ?? NA);
         writer.WriteNextField(BaseWaterfallMetric.GetTimingString(_spanMSec, true));
         writer.WriteNextField(!HasError ? string.Empty : FailureStatus.ToString());
         writer.WriteNextField(_isFromDebugOnFailure ? "Y" : "N");
         if (MplsLabel.HasValue)
         {
            writer.WriteNextField(MplsLabel.ToString());
            writer.WriteNextField(MplsBottomOfStack.ToString());
            writer.WriteNextField(MplsQualityOfService.ToString());
            writer.WriteNextField(MplsTtl.ToString());
         }
         else
         {
            // Four empty fields keep the MPLS columns aligned when there is no label.
            for (int i = 0; i <= 3; i++)
               writer.WriteNextField(string.Empty);
         }
         writer.WriteNextField(MatchedPrefix);
         writer.WriteNextField(NetworkDeviceId == 0 ? string.Empty : NetworkDeviceId.ToString());
         writer.WriteNextField(_networkDeviceName);
         writer.WriteNextField(NetworkDeviceType == AvailableGlimpseSonarNetworkDeviceType.None ? string.Empty : NetworkDeviceType.ToString());
         writer.WriteNextField(0 < BottleneckMtu ? BottleneckMtu.ToString() : string.Empty);
         writer.WriteNextField(0 < ContinuousFrequencyMSec ? ContinuousFrequencyMSec.ToString() : string.Empty);
         writer.WriteNextField(0 < TimeoutMSec ? TimeoutMSec.ToString() : string.Empty, true);
      }

      public override string GetMonitorHeader(MonitorFormat format)
      {
         HtmlWriter htmlWriter = new HtmlWriter();

         // The header has twenty-two columns, and GetMonitorContent must emit its cells in the
         // same order.
         htmlWriter.Table()
                  .Tr()
                     .Th(JsonSubKeyPacketsSentRoundTripTimeAvg)
                     .Th(JsonSubKeyPacketsSentRoundTripTimeMin )
                     .Th(JsonSubKeyPacketsSentRoundTripTimeMax)
                     .Th(JsonSubKeyJitter)
                     .Th("Packets")
                     .Th().Nobr("Buffer<br/>Size").ThEnd()
                     .Th(JsonSubKeyAddress)
                     .Th("Span")
                     .Th().Nobr("Failure<br/>Status").ThEnd()
                     .Th("From<br/>Debug-on-Failure?")
                     .Th("ASN")
                     .Th("Country")
                     .Th("State")
                     .Th("City")
                     .Th("Ping-Type")
                     .Th("MPLS<br/>Data")
                     .Th("Matched<br/>Prefix")
                     .Th("Network<br/>Device")
                     .Th("Bottleneck<br/>MTU")
                     .Th("Continuous-Freq<br/>MSec")
                     .Th("Timeout<br/>MSec")
                     .Th("Probe<br/>Container")
                  .TrEnd();

         return htmlWriter.ToString();
      }

      public override string GetMonitorContent(MonitorFormat format)
      {
         HtmlWriter htmlWriter = new HtmlWriter();
         double? jitter = Jitter;

         // Cells follow GetMonitorHeader's order, and empty values use a non-breaking space so the
         // row keeps its shape.
         htmlWriter.Tr()
                  .Td(RoundTripTimeMSecAvgInfo, HtmlUtility.HorizontalAlign.Right)
                  .Td(RoundTripTimeMSecMinInfo, HtmlUtility.HorizontalAlign.Right)
                  .Td(RoundTripTimeMSecMaxInfo, HtmlUtility.HorizontalAlign.Right)
                  .Td(jitter.HasValue ? jitter.Value.ToString(CultureInfo.InvariantCulture) : NA, HtmlUtility.HorizontalAlign.Right)
                  .Td(HtmlUtility.Nobr(PacketsSentSuccessInfoDetailed))
                  .Td(_bufferSize, HtmlUtility.HorizontalAlign.Right)
                  .Td().Nobr(HostNameAddress ?? NA).TdEnd()
                  .Td(BaseWaterfallMetric.GetTimingString(_spanMSec, true), HtmlUtility.HorizontalAlign.Right)
                  .Td(!HasError ? HtmlUtility.Nbsp : FailureStatus.ToString())
                  .Td(_isFromDebugOnFailure)
                  .Td(_asnValues ?? HtmlUtility.Nbsp)
                  .Td(_countryId > 0 ? $"{_countryId}" : HtmlUtility.Nbsp)
                  .Td(_stateId.HasValue ? $"{_stateId.Value}" : HtmlUtility.Nbsp)
                  .Td(_cityId.HasValue ? $"{_cityId.Value}" : HtmlUtility.Nbsp)
                  .Td(_pingType.HasValue ? _pingType.Value.GetMonitorTypeAcronym() : HtmlUtility.Nbsp)
                  .Td();
         // The MPLS cell shows the data string if present, else a key/value table when there is a
         // label, else a space.
         if (!string.IsNullOrEmpty(_mplsData))
         {
            htmlWriter.Append(_mplsData);
         }
         else if (MplsLabel.HasValue)
         {
            htmlWriter.Table().TableKeyValueHeader().TableKeyValueRecord("Label", MplsLabel).TableKeyValueRecord("Bottom-of-Stack", MplsBottomOfStack).TableKeyValueRecord("Quality-of-Service", MplsQualityOfService).TableKeyValueRecord("TTL", MplsTtl).TableEnd();
         }
         else
         {
            htmlWriter.Space();
         }
         htmlWriter.TdEnd()
            .Td(MatchedPrefix);
         if (HasNetworkDeviceInfo)
         {
            List<string> listNetworkDeviceStr = new List<string>(3);
            if (NetworkDeviceType != AvailableGlimpseSonarNetworkDeviceType.None) listNetworkDeviceStr.Add($"type: {NetworkDeviceType}");
            // A device name wins over the ID. An ID alone is rendered as a monitor anchor into the
            // network device job.
            if (!string.IsNullOrEmpty(_networkDeviceName))
               listNetworkDeviceStr.Add("name: " + _networkDeviceName);
            else if (NetworkDeviceId != 0)
               listNetworkDeviceStr.Add("id: " + MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSonarNetworkDeviceJob.Instance, NetworkDeviceId));
            htmlWriter.Td(string.Join("<br/>", listNetworkDeviceStr));
         }
         else
         {
            htmlWriter.Td(HtmlUtility.Nbsp);
         }
         htmlWriter.Td(0 < BottleneckMtu ? $"{BottleneckMtu}" : HtmlUtility.Nbsp)
               .Td(0 < ContinuousFrequencyMSec ? $"{ContinuousFrequencyMSec}" : HtmlUtility.Nbsp)
               .Td(0 < TimeoutMSec ? $"{TimeoutMSec}" : HtmlUtility.Nbsp)
               .Td(_probeContainer != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _probeContainer) : HtmlUtility.Nbsp)
            .TrEnd();

         return htmlWriter.ToString();
      }

      /// <summary>
      /// This compares with hashable data included.
      /// </summary>
      public bool Equals(PingData other) => Equals(other, ignoreHashableData: false);

      public bool Equals(PingData other, bool ignoreHashableData)
      {
         // hasDeserialized first records whether either side came from a binary read, gates
         // several checks, and is then reused as the running result. Base members, geography, ping
         // type and exact span are compared only after a binary read; when neither side came from
         // one, span is ignored.
         byte version = Version;
         bool hasDeserialized = _isReadFromBinary || other._isReadFromBinary;
         bool versionFourPlus = version > 3 || other.Version > 3;
         // hasProbeData looks only at this instance. It makes the comparison skip the per-ping
         // block and rely on the container comparison at the end. With version 13 it also skips
         // address and host, matching the version 13 container layout, which stores neither.
         bool hasProbeData = version > 12 && HasProbeData;
         // && binds tighter than ||, so the address test reads as (probe data and version 13) or
         // (equal addresses and, unless ignoreHashableData, equal hosts). ignoreHashableData also
         // skips the matched prefix.
         if (!hasDeserialized || base.Equals(other))
            if (hasProbeData && version == 13 || (Equals(_address, other._address) && (ignoreHashableData || string.Equals(_hostName, other._hostName))))
               if (hasProbeData ||
                  (string.Equals(_asnValues, other._asnValues) &&
                  (ignoreHashableData || string.Equals(_matchedPrefix, other._matchedPrefix)) &&
                  FailureStatus.Equals(other.FailureStatus) &&
                  _listRoundTripTimes.Count.Equals(other._listRoundTripTimes.Count) &&
                  string.Equals(_mplsData, other._mplsData) &&
                  MplsLabel == other.MplsLabel &&
                  MplsBottomOfStack == other.MplsBottomOfStack &&
                  MplsQualityOfService == other.MplsQualityOfService &&
                  MplsTtl == other.MplsTtl &&
                     (!hasDeserialized ||
                     (_countryId.Equals(other._countryId) &&
                     _stateId.Equals(other._stateId) &&
                     _cityId.Equals(other._cityId)))))
                  if (_packetsSentSuccess.Equals(other._packetsSentSuccess))
                     if (versionFourPlus || _packetsSent.Equals(other._packetsSent))
                        if (BottleneckMtu.Equals(other.BottleneckMtu) &&
                           _bufferSize.Equals(other._bufferSize) &&
                           _roundTripTimeMSecAvg.Equals(other._roundTripTimeMSecAvg) &&
                           _roundTripTimeMSecMax.Equals(other._roundTripTimeMSecMax) &&
                           _roundTripTimeMSecMin.Equals(other._roundTripTimeMSecMin))
                           if (!hasDeserialized || _span.Equals(other._span) ||
                              string.Equals(TimeSpanUtility.GetString(_span, TimeSpanUtility.Format.WholeMilliseconds), TimeSpanUtility.GetString(other._span, TimeSpanUtility.Format.WholeMilliseconds)))
                              if (_spanMSec.Equals(other._spanMSec) &&
                                 _isFromDebugOnFailure.Equals(other._isFromDebugOnFailure))
                                 if (NetworkDeviceId.Equals(other.NetworkDeviceId) &&
                                    string.Equals(_networkDeviceName, other._networkDeviceName))
                                    if (NetworkDeviceType.Equals(other.NetworkDeviceType))
                                       if (ContinuousFrequencyMSec.Equals(other.ContinuousFrequencyMSec))
                                          if (TimeoutMSec.Equals(other.TimeoutMSec))
                                             if (!hasDeserialized || ((_pingType ?? 0).Equals(other._pingType ?? 0)))
                                                hasDeserialized = ObjectUtility.Equals(_probeContainer, other._probeContainer);
                                             else
                                                hasDeserialized = false;
                                          else
                                             hasDeserialized = false;
                                       else
                                          hasDeserialized = false;
                                    else
                                       hasDeserialized = false;
                                 else
                                    hasDeserialized = false;
                              else
                                 hasDeserialized = false;
                           else
                              hasDeserialized = false;
                        else
                           hasDeserialized = false;
                     else
                        hasDeserialized = false;
                  else
                     hasDeserialized = false;
               else
                  hasDeserialized = false;
            else
               hasDeserialized = false;
         else
            hasDeserialized = false;
         // Entries are compared pairwise only after everything else matched and only without probe
         // data. The counts were already found equal in the block above, so indexing other's list
         // stays in range.
         if (hasDeserialized && 0 < (hasProbeData ? 0 : _listRoundTripTimes.Count))
         {
            int i, c = _listRoundTripTimes.Count;
            for (i = 0; i < c; i++)
            {
               int? rt1 = _listRoundTripTimes[i];
               hasDeserialized = rt1.Equals(other._listRoundTripTimes[i]);
               if (!hasDeserialized)
                  break;
            }
         }
         return hasDeserialized;
      }

      public void Randomize(IDictionary<string, RandomizeParameter> parameters)
      {
         Randomize(parameters, null, null);
      }

      public void Randomize(IDictionary<string, RandomizeParameter> parameters, byte? packetsSent, byte? packetsSentSuccess)
      {
         // Version is drawn first and survives Clear, which leaves Version alone, and every later
         // branch uses it. packetsSent and packetsSentSuccess override the random counts when
         // given, and successes are capped at the sent count.
         Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
         byte version = Version;
         Clear();
         short packts = packetsSent ?? RandomizeUtility.RandomShort(parameters, RandomizePacketsSent);
         _packetsSent = (byte)Math.Min(byte.MaxValue, packts);
         short rttSuccess = packetsSentSuccess ?? RandomizeUtility.RandomShort(parameters, RandomizePacketsSentSuccess);
         _packetsSentSuccess = (byte)Math.Min(byte.MaxValue, Math.Min((short)_packetsSent, rttSuccess));
         _bufferSize = RandomizeUtility.RandomShort(parameters, RandomizeBufferSize);
         bool hasPacketSuccess = 0 < _packetsSentSuccess;
         bool hasPacketFailure = _packetsSentSuccess < _packetsSent;
         // Probe data is only possible from version 13.
         var hasProbeData = version > 12 && RandomizeUtility.RandomBoolean(parameters, RandomizeHasProbeData); // Force no probing if legacy file type
         if (version > 3)
         {
            // For version 4 and later the counters become list entries: failures are added as
            // nulls first and successes are appended afterwards, then both counters are zeroed so
            // the getters count the list. For example, 5 sent and 3 succeeded give [null, null, a,
            // b, c].
            int nullValues = _packetsSent - _packetsSentSuccess;
            if (hasProbeData)
            {
               var probeContainer = new PingProbeContainer();
               // The container gets the raw drawn counts, and its round trips replace the node
               // list through ProbeContainer.
               probeContainer.Randomize(parameters, packts, rttSuccess);
               ProbeContainer = probeContainer;
               _packetsSentSuccess = 0;
            }
            else if (hasPacketFailure)
            {
               for (int i = 0; i < nullValues; i++)
                  _listRoundTripTimes.Add(null);
            }
            _packetsSent = 0;
         }
         if (!hasProbeData)
         {
            if (hasPacketSuccess)
            {
               if (hasPacketFailure)
                  FailureStatus = (AvailablePingErrorCode)(short)RandomizeUtility.RandomShort(parameters, RandomizeFailureStatus);
               if (version > 3)
               {
                  for (byte i = 0; i < _packetsSentSuccess; i++)
                     _listRoundTripTimes.Add(RandomizeUtility.RandomInt(parameters, RandomizeRoundTripTimeMSecAvg));
                  _packetsSentSuccess = 0;
               }
               else
               {
                  _roundTripTimeMSecAvg = RandomizeUtility.RandomInt(parameters, RandomizeRoundTripTimeMSecAvg);
                  _roundTripTimeMSecMax = RandomizeUtility.RandomInt(parameters, RandomizeRoundTripTimeMSecMax);
                  _roundTripTimeMSecMin = RandomizeUtility.RandomInt(parameters, RandomizeRoundTripTimeMSecMin);
               }
               // Host and address are generated only when something succeeded, and the first octet
               // is at least 1.
               _hostName = "www." + RandomizeUtility.RandomString(parameters, RandomizeHostName) + ".com";
               string ipAddressStr = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}", Math.Max((byte)1, RandomizeUtility.RandomByte(parameters, RandomizeAddressByte)), RandomizeUtility.RandomByte(parameters, RandomizeAddressByte), RandomizeUtility.RandomByte(parameters, RandomizeAddressByte), RandomizeUtility.RandomByte(parameters, RandomizeAddressByte));
               IPAddressStruct.TryParse(ipAddressStr, out _address);
            }
            else
            {
               // With all packets lost and no probe data, the status is set directly to Timeout.
               _failureStatus = AvailablePingErrorCode.Timeout;
            }
         }
         Span = RandomizeUtility.RandomTimeSpanMSec(parameters, RandomizeSpanMSec);
         if (version > 1)
         {
            _isFromDebugOnFailure = RandomizeUtility.RandomBoolean(parameters, RandomizeIsFromDebugOnFailure);
            if (version > 2)
            {
               _spanMSec = BaseWaterfallMetric.GetTimingMSec(_span.TotalSeconds);
               if (version > 4)
               {
                  if (!hasProbeData && hasPacketSuccess)
                  {
                     int asn = RandomizeUtility.RandomInt(parameters, RandomizeAsnValues);
                     // Drawn ASNs below 1000 leave AsnValues null.
                     if (asn >= 1000)
                        _asnValues = asn.ToString(CultureInfo.InvariantCulture);
                  }
                  if (version > 5)
                  {
                     // Geography is drawn only for a node without probe data that had a success,
                     // and state and city only once a country exists.
                     if (!hasProbeData && hasPacketSuccess && RandomizeUtility.RandomBoolean(parameters, RandomizeHasCountryId))
                     {
                        _countryId = RandomizeUtility.RandomByte(parameters, RandomizeCountryId);
                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeStateId))
                           _stateId = RandomizeUtility.RandomShort(parameters, RandomizeStateId);
                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeCityId))
                           _cityId = RandomizeUtility.RandomInt(parameters, RandomizeCityId);
                     }
                     if (version > 6)
                     {
                        // Values that are not synthetic ping types become null through the setter.
                        PingType = (AvailableMonitorType)RandomizeUtility.RandomByte(parameters, RandomizePingType);
                        if (version > 7)
                        {
                           if (!hasProbeData && RandomizeUtility.RandomBoolean(parameters, RandomizeHasMplsData))
                           {
                              if (version > JsonSizeV1)
                              {
                                 MplsData = RandomizeUtility.RandomString(parameters, RandomizeMplsData);
                              }
                              else
                              {
                                 MplsLabel = RandomizeUtility.RandomInt(parameters, RandomizeMplsLabel);
                                 MplsBottomOfStack = RandomizeUtility.RandomByte(parameters, RandomizeMplsBottomOfStack);
                                 MplsQualityOfService = RandomizeUtility.RandomByte(parameters, RandomizeMplsQualityOfService);
                                 MplsTtl = RandomizeUtility.RandomByte(parameters, RandomizeMplsTtl);
                              }
                           }
                           if (version > 8)
                           {
                              if (!hasProbeData && hasPacketSuccess && RandomizeUtility.RandomBoolean(parameters, RandomizeHasMatchedPrefix))
                                 MatchedPrefix = $"{RandomizeUtility.RandomIPAddress(false)}/{RandomizeUtility.RandomByte(parameters, RandomizeMatchedPrefixCidrBits)}";
                              if (version > 9)
                              {
                                 if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNetworkDeviceId))
                                    NetworkDeviceId = RandomizeUtility.RandomInt(parameters, RandomizeNetworkDeviceId);
                                 NetworkDeviceType = (AvailableGlimpseSonarNetworkDeviceType)RandomizeUtility.RandomByte(parameters, RandomizeNetworkDeviceType);
                                 if (version > 10)
                                 {
                                    // A device name is drawn only when no device ID was chosen.
                                    if (NetworkDeviceId == 0 && RandomizeUtility.RandomBoolean(parameters, RandomizeHasNetworkDeviceName))
                                       NetworkDeviceName = RandomizeUtility.RandomString(parameters, RandomizeNetworkDeviceName);
                                    if (version > JsonSizeV1)
                                    {
                                       if (RandomizeUtility.RandomBoolean(parameters, RandomizHasBottleneckMtu))
                                          BottleneckMtu = RandomizeUtility.RandomUShort(parameters, RandomizeBottleneckMtu);
                                       if (version > 14)
                                       {
                                          // Continuous frequency and timeout are drawn only with
                                          // probe data, the only binary layout that stores them.
                                          if (hasProbeData)
                                          {
                                             ContinuousFrequencyMSec = RandomizeUtility.RandomUShort(parameters, RandomizeContinuousFrequencyMSec);
                                             TimeoutMSec = RandomizeUtility.RandomUShort(parameters, RandomizeTimeoutMSec);
                                          }
                                       }
                                    }
                                 }
                              }
                           }
                        }
                     }
                  }
               }
            }
         }
      }

      public void Clear()
      {
         // Every serialized field is reset. Version, _hopIndex, _isReadFromBinary,
         // SetInternetServiceDetailsIds and IsContinuousPingThresholdViolated are left as they
         // are, and Read and Randomize depend on Version surviving.
         _address = null;
         _asnValues = null;
         _bufferSize = 0;
         BottleneckMtu = 0;
         _cityId = null;
         ContinuousFrequencyMSec = 0;
         _countryId = 0;
         _failureStatus = AvailablePingErrorCode.None;
         _hostName = null;
         _isFromDebugOnFailure = false;
         // The round trip list is cleared in place rather than replaced.
         _listRoundTripTimes.Clear();
         _matchedPrefix = null;
         _mplsData = null;
         MplsLabel = null;
         MplsBottomOfStack = 0;
         MplsQualityOfService = 0;
         MplsTtl = 0;
         NetworkDeviceId = 0;
         _networkDeviceName = null;
         NetworkDeviceType = AvailableGlimpseSonarNetworkDeviceType.None;
         _packetsSent = 0;
         _packetsSentSuccess = 0;
         _pingType = null;
         _probeContainer = null;
         _roundTripTimeMSecAvg = 0;
         _roundTripTimeMSecMax = 0;
         _roundTripTimeMSecMin = 0;
         // Span is reset through its setter, so _spanMSec is recomputed from the zero span.
         Span = TimeSpan.Zero;
         _stateId = null;
         TimeoutMSec = 0;
      }

      /// <summary>
      /// Used internally for serialization.
      /// </summary>
      public List<int?> GetRoundTripTimes()
      {
         // The live list is returned, not a copy.
         return ListRoundTripTimes;
      }

      public bool DoesAddressMatch(IPAddressStruct? addr) => addr.HasValue && DoesAddressMatch(addr.Value);

      public bool DoesAddressMatch(IPAddressStruct addr)
      {
         // The address is first compared with AddressStruct, meaning the node's own address or the
         // container's fallback; a missing one compares as the default struct. With probe data the
         // loop then checks group addresses, starting from the second group.
         bool match = addr.Equals(AddressStruct.GetValueOrDefault());
         if (!match && HasProbeData)
         {
            int c = CountProbeGroups;
            for (int i = 1; i < c; i++)
            {
               match = addr.Equals(_probeContainer.ListProbeGroups[i].Address.GetValueOrDefault());
               if (match)
                  break;
            }
         }
         return match;
      }

      public void GetAsnValues(IDictionary<int, bool> dictionaryAsnValues)
      {
         // The fallback-aware AsnValues is split on '|', and each positive integer is marked in
         // the dictionary, so "123|0|x|456" adds 123 and 456. A duplicate overwrites the same key.
         string asnValues = this.AsnValues;
         if (string.IsNullOrEmpty(asnValues))
            return;
         string[] asnIds = asnValues.Split(AsnDelimiter);
         int asnIdCount = asnIds.Length;
         int asn;
         for (int i = 0; i < asnIdCount; i++)
         {
            if (int.TryParse(asnIds[i], out asn) && asn > 0)
            {
               dictionaryAsnValues[asn] = true;
            }
         }
      }

      public int GetAsnValue()
      {
         // A missing or private prioritized address always yields 0, even if AsnValue has a value.
         // A public address without a parsed ASN falls back to the IP range lookup, and 0 results
         // if there is none.
         int asn = AsnValue.GetValueOrDefault();
         var addr = AddressStructFirstNonPrivateNetworkPrioritized;
         if (!addr.HasValue || SyntheticNodeTraceRouteRawHopReportData.IsAddressPrivate(addr.Value))
            asn = 0;
         else if (asn == 0) asn = FeederGeographyIpRangeJob.Instance?.Find(addr)?.Asn ?? 0;
         return asn;
      }

      /// <summary>
      /// If `HasProbeData`, assigns `_listRoundTripTimes` from the `PingProbeContainer.ListRoundTripTimes` property.
      /// </summary>
      private void AssignListRoundTripTimesFromProbeData(bool forceAssignment = false)
      {
         // The container list is pulled only when the node list is empty, unless forced, so
         // readers such as ToString do not overwrite an existing node list.
         if (HasProbeData && (_listRoundTripTimes.Count == 0 || forceAssignment))
            _listRoundTripTimes = _probeContainer.ListRoundTripTimes;
      }

      private bool PrepareAsnForAssignment()
      {
         // The node's ASN is dropped when the address is missing or private. The result is true
         // only for a public address with no ASN yet, telling callers a lookup is needed; a public
         // address whose _asnValues is "123" returns false and keeps it.
         if (!_address.HasValue || SyntheticNodeTraceRouteRawHopReportData.IsAddressPrivate(_address.Value))
         {
            this._asnValues = null;
            return false;
         }

         return this._asnValues == null;
      }

      /// <summary>
      /// Adds probe failure, creating the probe container if needed.
      /// </summary>
      public bool AddProbeFailure(PingProbeFailureData data)
      {
         if (data == null)
            return false;

         // The container is created directly in the field, bypassing ProbeContainer, so the node's
         // round trip list is not refreshed here; readers pull it later, and only while the node
         // list is empty.
         if (_probeContainer == null)
            _probeContainer = new PingProbeContainer();
         return _probeContainer.AddProbeFailure(data);
      }

      /// <summary>
      /// Adds probe group, creating the probe container if needed.
      /// </summary>
      public bool AddProbeGroupSuccess(PingProbeGroupData data)
      {
         if (data == null)
            return false;

         if (_probeContainer == null)
            _probeContainer = new PingProbeContainer();
         return _probeContainer.AddProbeGroupSuccess(data);
      }

      /// <summary>
      /// Analogous to <see cref="List{int}.Add(int)"/>; null may be added to specify a packet was not returning a round trip time in that sequence.
      /// </summary>
      public bool AddRoundTripTime(int? value)
      {
         if (_listRoundTripTimes == null)
            _listRoundTripTimes = new List<int?>(DefaultCapacityRoundTripTimes);
         // Entries beyond 255 are refused and false is returned, keeping the list within the
         // single count byte the binary form uses.
         bool added = _listRoundTripTimes.Count < MaxRoundTripTimes;
         if (added)
            _listRoundTripTimes.Add(value);
         return added;
      }

      public void AddRoundTripTimes(PingData other)
      {
         // Other's entries are appended in order until this list holds 255. A null other, or an
         // empty list, does nothing.
         var otherRoundTripTimes = other?.ListRoundTripTimes;
         int c = ObjectUtility.SafeCount(otherRoundTripTimes);
         if (c > 0)
         {
            if (_listRoundTripTimes == null)
               _listRoundTripTimes = new List<int?>(DefaultCapacityRoundTripTimes);
            for (int i = 0; i < c; i++)
            {
               if (_listRoundTripTimes.Count < MaxRoundTripTimes)
                  _listRoundTripTimes.Add(otherRoundTripTimes[i]);
               else
                  break;
            }
         }
      }

      public void AssignAsnAndGeoValues(int? clientId, int? divisionId)
      {
         // With probe data the container does the work. Otherwise geography uses the Default
         // lookup option, ASN is requested only when PrepareAsnForAssignment returns true, and a
         // found ASN is stored as its decimal string. The call binds to the nullable city and
         // state overload.
         if (HasProbeData)
         {
            _probeContainer.AssignAsnAndGeoValues(clientId, divisionId);
         }
         else
         {
            int asn = 0;
            AssignGeoIpValues(AvailableGeoIpLookupOptions.Default, _address, clientId, divisionId, PrepareAsnForAssignment(), ref _cityId, ref _stateId, ref _countryId, ref asn);
            if (asn != 0)
               _asnValues = $"{asn}";
         }
      }

      internal void AssignAsnValues(FeederGeographyIpRangeJob geoIpRangeJob, DateTime utcNow)
      {
         // Without probe data, the given range job is searched at utcNow, and a non-zero ASN is
         // stored through the AsnValues setter.
         if (HasProbeData)
         {
            _probeContainer.AssignAsnValues(geoIpRangeJob, utcNow);
         }
         else if (PrepareAsnForAssignment())
         {
            var geoIpRange = geoIpRangeJob.Find(_address, utcNow);
            if (geoIpRange != null)
            {
               int asn = geoIpRange.Asn ?? 0;
               if (asn != 0)
                  AsnValues = $"{asn}";
            }
         }
      }

      /// <see cref="PingProbeContainer.AssignAsnAndGeoValues(int?, int?)"/>
      internal void AssignGeoIpValues(AvailableGeoIpLookupOptions geoIpLookupOption, int? clientId, int? divisionId)
      {
         // Like AssignAsnAndGeoValues, but ASN is never requested.
         if (HasProbeData)
         {
            _probeContainer.AssignGeoIpValues(geoIpLookupOption, clientId, divisionId);
         }
         else
         {
            int asn = 0;
            AssignGeoIpValues(geoIpLookupOption, _address, clientId, divisionId, false, ref _cityId, ref _stateId, ref _countryId, ref asn);
         }
      }

      /// <summary>
      /// Assigns geo-IP values for country ID, state ID and city ID from the router host.
      /// </summary>
      public void AssignRouterHostData(FeederRouterHost routerHost)
      {
         if (routerHost == null)
            return;

         // Router host geography overwrites the node's own fields, or the container's when there
         // is probe data.
         if (HasProbeData)
         {
            _probeContainer.AssignRouterHostData(routerHost);
         }
         else
         {
            _countryId = routerHost.CountryId;
            _stateId = routerHost.StateId;
            _cityId = routerHost.CityId;
         }
      }

      public bool HandleMacros(string keyword, string[] parameters, out string result)
      {
         // Keywords match case-insensitively after ToLowerInvariant. An unknown keyword returns
         // false with result null, and a known keyword with no value returns an empty string. The
         // MPLS sub-values are empty unless a label exists.
         result = null;
         keyword = keyword.ToLowerInvariant();
         switch (keyword)
         {
            case "host": result = HostName ?? string.Empty; break;
            case "address": result = AddressStruct?.ToString() ?? string.Empty; break;
            case "asn": result = AsnValues ?? string.Empty; break;
            case "mplsbos":
            case "mplsbottomofstack": result = MplsLabel != null ? MplsBottomOfStack.ToString() : string.Empty; break;
            case "mplsdata": result = MplsData ?? string.Empty; break;
            case "mplslabel": result = MplsLabel != null ? $"{MplsLabel.Value}" : string.Empty; break;
            case "mplsqos":
            case "mplsqualityofservice": result = MplsLabel != null ? MplsQualityOfService.ToString() : string.Empty; break;
            case "mplsttl": result = MplsLabel != null ? MplsTtl.ToString() : string.Empty; break;
            case "matchedprefix":
            case "bgpprefix": result = MatchedPrefix ?? string.Empty; break;
            case "bottleneckmtu": result = 0 < BottleneckMtu ? $"{BottleneckMtu}" : string.Empty; break;
            case "buffersize": result = _bufferSize.ToString(); break;
            case "continuousfrequencymsec": result = 0 < ContinuousFrequencyMSec ? $"{ContinuousFrequencyMSec}" : string.Empty; break;
            case "duration": result = _spanMSec.ToString(); break;
            case "failurestatus": result = ((int)FailureStatus).ToString(); break;
            case "fromdebugonfailure": result = _isFromDebugOnFailure.ToString(); break;
            case "networkdeviceid": result = NetworkDeviceId != 0 ? $"{NetworkDeviceId}" : string.Empty; break;
            case "networkdevicetype": result = NetworkDeviceType != AvailableGlimpseSonarNetworkDeviceType.None ? NetworkDeviceType.ToString() : string.Empty; break;
            case "networkdevicename": result = _networkDeviceName ?? string.Empty; break;
            case "jitter": var jitter = Jitter; result = jitter?.ToString() ?? string.Empty; break;
            case "packetssentfailed": result = PacketsSentFailure.ToString(); break;
            case "packetssenttotal": result = PacketsSent.ToString(); break;
            // Container round trips are pulled into an empty node list first. string.Join renders
            // null entries as empty, so [10, null, 12] becomes "10,,12".
            case "packetssentroundtriptime": AssignListRoundTripTimesFromProbeData();
               result = string.Join(",", _listRoundTripTimes); break;
            case "packetssentroundtriptimeavg": var rttAvg = RoundTripTimeMSecAvg; result = rttAvg?.ToString() ?? string.Empty; break;
            case "packetssentroundtriptimemax": var rttMax = RoundTripTimeMSecMax; result = rttMax?.ToString() ?? string.Empty; break;
            case "packetssentroundtriptimemin": var rttMin = RoundTripTimeMSecMin; result = rttMin?.ToString() ?? string.Empty; break;
            case "timeoutmsec": result = 0 < TimeoutMSec ? $"{TimeoutMSec}" : string.Empty; break;
            default: return false;
         }
         return true;
      }

      public void PrepareForCache()
      {
         // Only the container has cache preparation to do, so a node without one is unchanged.
         _probeContainer?.PrepareForCache();
      }
   }
}
