/*
 * Fills an IDnsTraceDataLevel, one level of a DNS trace, from an integer-keyed dictionary for
 * AutoMapper. The scalars (version, cached flag, query type and index) are converted directly. The
 * group list at key 4 and the CNAME trace at key 5 go back through context.Mapper, so the maps for
 * IDnsTraceDataLevelGroup and IDnsTraceData run inside this call.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

public class DnsTraceDataLevelConverter : ITypeConverter<Object, IDnsTraceDataLevel>
{
	protected IDtoEntityFactory Factory { get; }

	public DnsTraceDataLevelConverter(IDtoEntityFactory factory)
	{
		this.Factory = factory;
	}

	public IDnsTraceDataLevel Convert(Object src, IDnsTraceDataLevel dst, ResolutionContext context)
	{
		var fields = (IDictionary<Int32, Object>)src;
		dst ??= this.Factory.Create<IDnsTraceDataLevel>();
		var mutable = (IDnsTraceDataLevelMutable)dst;
		Object cNameDnsTraceValue;
		if (fields.TryGetValue(5, out cNameDnsTraceValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// Key 5 maps to IDnsTraceData, the type that holds lists of levels, so traces and
				// levels can nest inside each other. Only the input limits how deep they go.
				mutable.CNameDnsTrace = context.Mapper.Map<IDnsTraceData>(cNameDnsTraceValue);
			}
		}
		Object indexValue;
		if (fields.TryGetValue(3, out indexValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// Index is a Byte, so a level index must be 0 to 255.
				mutable.Index = context.Mapper.Map<Byte>(indexValue);
			}
		}
		Object isCachedValue;
		if (fields.TryGetValue(1, out isCachedValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.IsCached = context.Mapper.Map<Boolean>(isCachedValue);
			}
		}
		Object listGroupsValue;
		if (fields.TryGetValue(4, out listGroupsValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.ListGroups = context.Mapper.Map<List<IDnsTraceDataLevelGroup>>(listGroupsValue);
			}
		}
		Object queryTypeValue;
		if (fields.TryGetValue(2, out queryTypeValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// QueryType is mapped to the AvailableDnsQueryType enum.
				mutable.QueryType = context.Mapper.Map<AvailableDnsQueryType>(queryTypeValue);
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
