/*
 * Fills one IDnsTraceDataLevelGroupItem, a single record inside a level group, from an
 * integer-keyed dictionary for AutoMapper. Keys 0 to 8 each set one property, converted by
 * context.Mapper: an address, a class and a type read as enums, free-text info and name, the inner
 * resolve's error and time, and a TTL. Only keys that are present are written, so a passed-in
 * destination keeps its other values.
 */
using System;
using System.Collections.Generic;
using System.Net;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

public class DnsTraceDataLevelGroupItemConverter : ITypeConverter<Object, IDnsTraceDataLevelGroupItem>
{
	protected IDtoEntityFactory Factory { get; }

	public DnsTraceDataLevelGroupItemConverter(IDtoEntityFactory factory)
	{
		this.Factory = factory;
	}

	public IDnsTraceDataLevelGroupItem Convert(Object src, IDnsTraceDataLevelGroupItem dst, ResolutionContext context)
	{
		var fields = (IDictionary<Int32, Object>)src;
		dst ??= this.Factory.Create<IDnsTraceDataLevelGroupItem>();
		var mutable = (IDnsTraceDataLevelGroupItemMutable)dst;
		Object addressValue;
		if (fields.TryGetValue(1, out addressValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// Key 1 becomes an IPAddress through the mapper's map for that type.
				mutable.Address = context.Mapper.Map<IPAddress>(addressValue);
			}
		}
		Object dnsClassValue;
		if (fields.TryGetValue(2, out dnsClassValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// Class is key 2 but type is key 8, so the key numbers do not follow the property
				// order. Keep each key paired with its property when editing.
				mutable.DnsClass = context.Mapper.Map<AvailableDnsTraceClass>(dnsClassValue);
			}
		}
		Object dnsTypeValue;
		if (fields.TryGetValue(8, out dnsTypeValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.DnsType = context.Mapper.Map<AvailableDnsTraceType>(dnsTypeValue);
			}
		}
		Object infoValue;
		if (fields.TryGetValue(3, out infoValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.Info = context.Mapper.Map<String>(infoValue);
			}
		}
		Object innerResolveErrorCodeValue;
		if (fields.TryGetValue(5, out innerResolveErrorCodeValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.InnerResolveErrorCode = context.Mapper.Map<AvailableDnsTraceErrorCode>(innerResolveErrorCodeValue);
			}
		}
		Object innerResolveTimeValue;
		if (fields.TryGetValue(4, out innerResolveTimeValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// Key 4 holds the time and key 5 the error code, the reverse of the order they are
				// read in. The time is a UInt16, 0 to 65535 milliseconds.
				mutable.InnerResolveTimeMSec = context.Mapper.Map<UInt16>(innerResolveTimeValue);
			}
		}
		Object nameValue;
		if (fields.TryGetValue(6, out nameValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.Name = context.Mapper.Map<String>(nameValue);
			}
		}
		Object ttlValue;
		if (fields.TryGetValue(7, out ttlValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// TTL is unsigned 32-bit, so it can hold 0 to 4294967295 but no negative value.
				mutable.TTL = context.Mapper.Map<UInt32>(ttlValue);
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
