/*
 * Builds an IDnsTraceDataLevelGroup from an integer-keyed dictionary for AutoMapper. Key 1 holds
 * the stats list, key 2 the item list and key 3 the response data, and key 0 sets Version.
 * context.Mapper converts the list elements into the types that
 * DnsTraceDataLevelGroupStatsConverter and DnsTraceDataLevelGroupItemConverter produce.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

public class DnsTraceDataLevelGroupConverter : ITypeConverter<Object, IDnsTraceDataLevelGroup>
{
	protected IDtoEntityFactory Factory { get; }

	public DnsTraceDataLevelGroupConverter(IDtoEntityFactory factory)
	{
		this.Factory = factory;
	}

	public IDnsTraceDataLevelGroup Convert(Object src, IDnsTraceDataLevelGroup dst, ResolutionContext context)
	{
		var fields = (IDictionary<Int32, Object>)src;
		dst ??= this.Factory.Create<IDnsTraceDataLevelGroup>();
		var mutable = (IDnsTraceDataLevelGroupMutable)dst;
		Object listItemsValue;
		if (fields.TryGetValue(2, out listItemsValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// Each list is a new List assigned over any list already on dst. An absent key
				// leaves the existing list in place.
				mutable.ListItems = context.Mapper.Map<List<IDnsTraceDataLevelGroupItem>>(listItemsValue);
			}
		}
		Object listStatsValue;
		if (fields.TryGetValue(1, out listStatsValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.ListStats = context.Mapper.Map<List<IDnsTraceDataLevelGroupStats>>(listStatsValue);
			}
		}
		Object responseDataValue;
		if (fields.TryGetValue(3, out responseDataValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// Key 3 holds a single nested object rather than a list, and the mapper's map for
				// IDnsTraceResponseData builds it.
				mutable.ResponseData = context.Mapper.Map<IDnsTraceResponseData>(responseDataValue);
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
