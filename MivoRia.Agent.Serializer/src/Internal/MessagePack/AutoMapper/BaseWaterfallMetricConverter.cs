/*
 * Turns an integer-keyed dictionary into an IBaseWaterfallMetric for AutoMapper, writing only the
 * keys that are present. Key 0 sets Version and key 1 the start time in milliseconds. Key 2 holds
 * the URL, which is mapped back through the mapper as an IUrlCompact.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

public class BaseWaterfallMetricConverter : ITypeConverter<Object, IBaseWaterfallMetric>
{
	protected IDtoEntityFactory Factory { get; }

	public BaseWaterfallMetricConverter(IDtoEntityFactory factory)
	{
		this.Factory = factory;
	}

	public IBaseWaterfallMetric Convert(Object src, IBaseWaterfallMetric dst, ResolutionContext context)
	{
		var fields = (IDictionary<Int32, Object>)src;
		// When AutoMapper maps onto an existing object, it passes that object as dst and it is
		// updated in place. Otherwise the factory supplies a new one.
		dst ??= this.Factory.Create<IBaseWaterfallMetric>();
		var mutable = (IBaseWaterfallMetricMutable)dst;
		Object startTimeValue;
		if (fields.TryGetValue(1, out startTimeValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.StartTimeMSec = context.Mapper.Map<Int32>(startTimeValue);
			}
		}
		Object urlValue;
		if (fields.TryGetValue(2, out urlValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.UrlForSerialization = context.Mapper.Map<IUrlCompact>(urlValue);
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
