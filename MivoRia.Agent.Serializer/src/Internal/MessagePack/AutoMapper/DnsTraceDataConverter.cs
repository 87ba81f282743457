/*
 * Rebuilds an IDnsTraceData from an integer-keyed dictionary as an AutoMapper converter. Keys 0 to
 * 10 each set one property: the client subnet's address and mask, error codes and timing, flags,
 * host, timestamp, span and the list of levels. The list at key 8 is mapped element by element to
 * IDnsTraceDataLevel, the type DnsTraceDataLevelConverter produces. Each level can hold a CNAME
 * trace that is mapped back to IDnsTraceData, so the mapping recurses through these types as
 * deeply as the input nests.
 */
using System;
using System.Collections.Generic;
using System.Net;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

public class DnsTraceDataConverter : ITypeConverter<Object, IDnsTraceData>
{
	protected IDtoEntityFactory Factory { get; }

	public DnsTraceDataConverter(IDtoEntityFactory factory)
	{
		this.Factory = factory;
	}

	public IDnsTraceData Convert(Object src, IDnsTraceData dst, ResolutionContext context)
	{
		var fields = (IDictionary<Int32, Object>)src;
		dst ??= this.Factory.Create<IDnsTraceData>();
		var mutable = (IDnsTraceDataMutable)dst;
		Object clientSubnetAddressValue;
		if (fields.TryGetValue(1, out clientSubnetAddressValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// Key 1 is converted by the mapper's map for IPAddress. That map decides which
				// input forms are accepted.
				mutable.ClientSubnetAddress = context.Mapper.Map<IPAddress>(clientSubnetAddressValue);
			}
		}
		Object clientSubnetMaskValue;
		if (fields.TryGetValue(2, out clientSubnetMaskValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// The mask is a Byte, so its value must be 0 to 255.
				mutable.ClientSubnetMask = context.Mapper.Map<Byte>(clientSubnetMaskValue);
			}
		}
		Object directInnerResolveErrorCodeValue;
		if (fields.TryGetValue(4, out directInnerResolveErrorCodeValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// Keys 3 and 4 both become AvailableDnsTraceErrorCode. Key 3 is the trace's own
				// ErrorCode and key 4 the direct inner resolve's error. The inner resolve's time
				// is at key 5, as UInt16 milliseconds, so at most 65535.
				mutable.DirectInnerResolveErrorCode = context.Mapper.Map<AvailableDnsTraceErrorCode>(directInnerResolveErrorCodeValue);
			}
		}
		Object directInnerResolveTimeValue;
		if (fields.TryGetValue(5, out directInnerResolveTimeValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.DirectInnerResolveTimeMSec = context.Mapper.Map<UInt16>(directInnerResolveTimeValue);
			}
		}
		Object errorCodeValue;
		if (fields.TryGetValue(3, out errorCodeValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.ErrorCode = context.Mapper.Map<AvailableDnsTraceErrorCode>(errorCodeValue);
			}
		}
		Object flagsValue;
		if (fields.TryGetValue(6, out flagsValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// Flags is mapped to the DnsFlags type. How a raw value becomes that type depends
				// on the mapper's configuration.
				mutable.Flags = context.Mapper.Map<DnsFlags>(flagsValue);
			}
		}
		Object hostValue;
		if (fields.TryGetValue(9, out hostValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.Host = context.Mapper.Map<String>(hostValue);
			}
		}
		Object listLevelsValue;
		if (fields.TryGetValue(8, out listLevelsValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// Each element is mapped separately into a new list, which replaces any list
				// already on dst.
				mutable.ListLevels = context.Mapper.Map<List<IDnsTraceDataLevel>>(listLevelsValue);
			}
		}
		Object spanValue;
		if (fields.TryGetValue(10, out spanValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.SpanMSec = context.Mapper.Map<Int32>(spanValue);
			}
		}
		Object timestampValue;
		if (fields.TryGetValue(7, out timestampValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.TimestampUtc = context.Mapper.Map<DateTime>(timestampValue);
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
