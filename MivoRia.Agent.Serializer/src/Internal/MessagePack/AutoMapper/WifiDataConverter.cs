/*
 * Converts a MessagePack-decoded map, keyed by small integers, into an IWifiData entity as an
 * AutoMapper type converter. Convert treats the source as an int-keyed dictionary and reuses the
 * destination or obtains a fresh one from the injected factory. It then copies each present key
 * into one property of the mutable view, handing every value conversion to the current mapper.
 * Keys absent from the map leave the matching property as it was, so a supplied destination keeps
 * its earlier values.
 */
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    /// <summary>
    /// Registered with AutoMapper as the conversion from any object to IWifiData; the source is
    /// expected to be the raw dictionary produced by deserialization.
    /// </summary>
    public class WifiDataConverter : ITypeConverter<object, IWifiData>
    {
        /// <summary>
        /// Supplies new destination entities when AutoMapper passes none in; exposed to subclasses.
        /// </summary>
        protected IDtoEntityFactory Factory { get; }

        public WifiDataConverter(IDtoEntityFactory factory)
        {
            Factory = factory;
        }

        public IWifiData Convert(object src, IWifiData dst, ResolutionContext context)
        {
            // A source of another type throws InvalidCastException here; a null source passes the
            // cast and fails at the first lookup.
            var intermediate = (IDictionary<int, object>) src;

            // AutoMapper passes null when mapping to a new object; when mapping onto an existing
            // instance, that instance is filled in place and returned.
            if (dst is null)
            {
                // The factory resolves the interface from the container, so IWifiData must be
                // registered there.
                dst = Factory.Create<IWifiData>();
            }

            // Setters live on IWifiDataMutable, so both a created and a passed-in destination must
            // implement it or this cast throws.
            IWifiDataMutable dstCast = (IWifiDataMutable) dst;

            // Each key is looked up independently, so the order of these blocks does not affect
            // the result; key 1 carries the channel as a byte.
            if (intermediate.TryGetValue(1, out var channelObj))
            {
                bool isRangeCheckDone = false;
                if (!isRangeCheckDone)
                {
                    // Every value goes through the shared mapper, so how a raw value becomes a
                    // byte, an enum or an IPAddress depends on the mapper configuration.
                    dstCast.Channel = context.Mapper.Map<byte>(channelObj);
                }
            }
            if (intermediate.TryGetValue(2, out var connectionDurationObj))
            {
                bool isRangeCheckDone = false;
                if (!isRangeCheckDone)
                {
                    dstCast.ConnectionDuration = context.Mapper.Map<int>(connectionDurationObj);
                }
            }
            if (intermediate.TryGetValue(3, out var errorCodeObj))
            {
                bool isRangeCheckDone = false;
                if (!isRangeCheckDone)
                {
                    dstCast.ErrorCode = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableWifiErrorCode>(errorCodeObj);
                }
            }
            if (intermediate.TryGetValue(4, out var frequencyObj))
            {
                bool isRangeCheckDone = false;
                if (!isRangeCheckDone)
                {
                    dstCast.Frequency = context.Mapper.Map<float>(frequencyObj);
                }
            }
            if (intermediate.TryGetValue(5, out var ip4AddressObj))
            {
                bool isRangeCheckDone = false;
                if (!isRangeCheckDone)
                {
                    dstCast.Ip4Address = context.Mapper.Map<System.Net.IPAddress>(ip4AddressObj);
                }
            }
            if (intermediate.TryGetValue(6, out var ip6AddressObj))
            {
                bool isRangeCheckDone = false;
                if (!isRangeCheckDone)
                {
                    dstCast.Ip6Address = context.Mapper.Map<System.Net.IPAddress>(ip6AddressObj);
                }
            }
            if (intermediate.TryGetValue(7, out var macAddressObj))
            {
                bool isRangeCheckDone = false;
                if (!isRangeCheckDone)
                {
                    dstCast.MacAddress = context.Mapper.Map<string>(macAddressObj);
                }
            }
            if (intermediate.TryGetValue(8, out var maxReceiveRateObj))
            {
                bool isRangeCheckDone = false;
                if (!isRangeCheckDone)
                {
                    dstCast.MaxReceiveRate = context.Mapper.Map<float>(maxReceiveRateObj);
                }
            }
            if (intermediate.TryGetValue(9, out var maxTransmitRateObj))
            {
                bool isRangeCheckDone = false;
                if (!isRangeCheckDone)
                {
                    dstCast.MaxTransmitRate = context.Mapper.Map<float>(maxTransmitRateObj);
                }
            }
            if (intermediate.TryGetValue(10, out var modeObj))
            {
                bool isRangeCheckDone = false;
                if (!isRangeCheckDone)
                {
                    dstCast.Mode = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableWifiModeType>(modeObj);
                }
            }
            if (intermediate.TryGetValue(11, out var receivedBytesObj))
            {
                bool isRangeCheckDone = false;
                if (!isRangeCheckDone)
                {
                    dstCast.ReceivedBytes = context.Mapper.Map<int>(receivedBytesObj);
                }
            }
            // Keys 12 and 13 appear further down, out of numeric order; key 14 holds Rssi as an
            // unsigned 16-bit value, 0 to 65535.
            if (intermediate.TryGetValue(14, out var rssiObj))
            {
                bool isRangeCheckDone = false;
                if (!isRangeCheckDone)
                {
                    dstCast.Rssi = context.Mapper.Map<ushort>(rssiObj);
                }
            }
            if (intermediate.TryGetValue(15, out var rssiMaxObj))
            {
                bool isRangeCheckDone = false;
                if (!isRangeCheckDone)
                {
                    dstCast.RssiMax = context.Mapper.Map<ushort>(rssiMaxObj);
                }
            }
            if (intermediate.TryGetValue(16, out var securityTypeObj))
            {
                bool isRangeCheckDone = false;
                if (!isRangeCheckDone)
                {
                    dstCast.SecurityType = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableWifiSecurityType>(securityTypeObj);
                }
            }
            if (intermediate.TryGetValue(13, out var signalQualityObj))
            {
                bool isRangeCheckDone = false;
                if (!isRangeCheckDone)
                {
                    dstCast.SignalQuality = context.Mapper.Map<float>(signalQualityObj);
                }
            }
            // Key 12 is signal strength as a signed int, while key 13 above is signal quality as a
            // float.
            if (intermediate.TryGetValue(12, out var signalStrengthObj))
            {
                bool isRangeCheckDone = false;
                if (!isRangeCheckDone)
                {
                    dstCast.SignalStrength = context.Mapper.Map<int>(signalStrengthObj);
                }
            }
            if (intermediate.TryGetValue(17, out var ssidObj))
            {
                bool isRangeCheckDone = false;
                if (!isRangeCheckDone)
                {
                    dstCast.Ssid = context.Mapper.Map<string>(ssidObj);
                }
            }
            if (intermediate.TryGetValue(18, out var transmittedBytesObj))
            {
                bool isRangeCheckDone = false;
                if (!isRangeCheckDone)
                {
                    dstCast.TransmittedBytes = context.Mapper.Map<int>(transmittedBytesObj);
                }
            }
            // Key 0, the version byte, is read last; since lookups are independent, moving it
            // first would not change the output.
            if (intermediate.TryGetValue(0, out var versionObj))
            {
                bool isRangeCheckDone = false;
                if (!isRangeCheckDone)
                {
                    dstCast.Version = context.Mapper.Map<byte>(versionObj);
                }
            }

            // Returns the same instance that was filled, whether passed in or created by the
            // factory.
            return dst;
        }
    }
}
