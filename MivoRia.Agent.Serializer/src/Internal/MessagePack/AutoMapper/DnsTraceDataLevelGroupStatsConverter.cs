/*
 * Rebuilds an IDnsTraceDataLevelGroupStats from an integer-keyed dictionary for AutoMapper. Keys 0
 * to 13 each set one property: timings, error text, return code, server address, host name and
 * port, two lists of service ids, and nested ping and trace-route results. The nested objects at
 * keys 2 and 3 go back through context.Mapper, so the maps for IPingData and ITraceRouteData run
 * inside this call. Only keys that are present are written, and the source must be an
 * IDictionary<Int32, Object>.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

public class DnsTraceDataLevelGroupStatsConverter : ITypeConverter<Object, IDnsTraceDataLevelGroupStats>
{
	protected IDtoEntityFactory Factory { get; }

	public DnsTraceDataLevelGroupStatsConverter(IDtoEntityFactory factory)
	{
		this.Factory = factory;
	}

	public IDnsTraceDataLevelGroupStats Convert(Object src, IDnsTraceDataLevelGroupStats dst, ResolutionContext context)
	{
		var fields = (IDictionary<Int32, Object>)src;
		dst ??= this.Factory.Create<IDnsTraceDataLevelGroupStats>();
		// The dst passed in, or the factory's new object, must implement
		// IDnsTraceDataLevelGroupStatsMutable, or this cast throws.
		var mutable = (IDnsTraceDataLevelGroupStatsMutable)dst;
		Object dnssecTimeValue;
		// Key 11 is read first, because the reading order follows the properties, not the key
		// numbers. Each key writes a different property.
		if (fields.TryGetValue(11, out dnssecTimeValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.DnssecTimeMSec = context.Mapper.Map<Int32>(dnssecTimeValue);
			}
		}
		Object errorMessageValue;
		if (fields.TryGetValue(1, out errorMessageValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.ErrorMessage = context.Mapper.Map<String>(errorMessageValue);
			}
		}
		Object internetServicesValue;
		if (fields.TryGetValue(12, out internetServicesValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// Key 12 becomes a list of Int16 values, each from -32768 to 32767, while key 13
				// becomes a list of Int32. A value of 40000 therefore fits only in the key 13
				// list.
				mutable.InternetServicesUsed = context.Mapper.Map<List<Int16>>(internetServicesValue);
			}
		}
		Object lookupTimeValue;
		if (fields.TryGetValue(4, out lookupTimeValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.LookupTimeMSec = context.Mapper.Map<Int32>(lookupTimeValue);
			}
		}
		Object nameServerIdValue;
		if (fields.TryGetValue(6, out nameServerIdValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.NameServerId = context.Mapper.Map<String>(nameServerIdValue);
			}
		}
		Object pingValue;
		if (fields.TryGetValue(2, out pingValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.Ping = context.Mapper.Map<IPingData>(pingValue);
			}
		}
		Object returnCodeValue;
		if (fields.TryGetValue(5, out returnCodeValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// ReturnCode is mapped to the AvailableDnsTraceRCode enum.
				mutable.ReturnCode = context.Mapper.Map<AvailableDnsTraceRCode>(returnCodeValue);
			}
		}
		Object serverAddressValue;
		if (fields.TryGetValue(7, out serverAddressValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// Keys 7, 8 and 9 are all kept as strings. ServerAddress is not mapped to
				// IPAddress, unlike Address in the group item.
				mutable.ServerAddress = context.Mapper.Map<String>(serverAddressValue);
			}
		}
		Object serverAddressInputValue;
		if (fields.TryGetValue(8, out serverAddressInputValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.ServerAddressInput = context.Mapper.Map<String>(serverAddressInputValue);
			}
		}
		Object serverHostNameBindValue;
		if (fields.TryGetValue(9, out serverHostNameBindValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.ServerHostNameBind = context.Mapper.Map<String>(serverHostNameBindValue);
			}
		}
		Object serverPortValue;
		if (fields.TryGetValue(10, out serverPortValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// ServerPort is a UInt16, 0 to 65535, the range of a TCP or UDP port.
				mutable.ServerPort = context.Mapper.Map<UInt16>(serverPortValue);
			}
		}
		Object stackMapServicesValue;
		if (fields.TryGetValue(13, out stackMapServicesValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.StackMapServicesUsed = context.Mapper.Map<List<Int32>>(stackMapServicesValue);
			}
		}
		Object traceRouteValue;
		if (fields.TryGetValue(3, out traceRouteValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// The trace route at key 3 is a nested object built by the mapper's map for
				// ITraceRouteData, the same type used by the synthetic node results.
				mutable.TraceRoute = context.Mapper.Map<ITraceRouteData>(traceRouteValue);
			}
		}
		Object versionValue;
		if (fields.TryGetValue(0, out versionValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.Version = context.Mapper.Map<Byte>(versionValue);
			}
		}
		return dst;
	}
}
