/*
 * Rebuilds an IBaseSyntheticNodeTestResultsData from a dictionary keyed by small integers, working
 * as an AutoMapper type converter. Convert reuses the destination AutoMapper passes in, or asks
 * the factory for a new one. For each key that is present, it maps the raw value through
 * context.Mapper and writes the result through the object's mutable interface. The base record,
 * DNS trace, page metric, ping and trace route are nested objects, so the mapper's own maps for
 * those types build them.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

public class BaseSyntheticNodeTestResultsDataConverter : ITypeConverter<Object, IBaseSyntheticNodeTestResultsData>
{
	protected IDtoEntityFactory Factory { get; }

	public BaseSyntheticNodeTestResultsDataConverter(IDtoEntityFactory factory)
	{
		this.Factory = factory;
	}

	public IBaseSyntheticNodeTestResultsData Convert(Object src, IBaseSyntheticNodeTestResultsData dst, ResolutionContext context)
	{
		// The source must be an IDictionary<Int32, Object>. Any other object fails this cast with
		// InvalidCastException.
		var fields = (IDictionary<Int32, Object>)src;
		dst ??= this.Factory.Create<IBaseSyntheticNodeTestResultsData>();
		// Every property is written through this view, so the supplied or created object must
		// implement the mutable interface or the cast throws.
		var mutable = (IBaseSyntheticNodeTestResultsDataMutable)dst;
		Object baseValue;
		// Key 254 carries the base record, apart from the small keys 0 to 4. If the key is
		// missing, _Base keeps whatever value it already had.
		if (fields.TryGetValue(254, out baseValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable._Base = context.Mapper.Map<IPrimaryBaseSyntheticNodeTestResultsData>(baseValue);
			}
		}
		Object dnsTraceValue;
		if (fields.TryGetValue(1, out dnsTraceValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.DnsTrace = context.Mapper.Map<IDnsTraceData>(dnsTraceValue);
			}
		}
		Object pageMetricValue;
		if (fields.TryGetValue(2, out pageMetricValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.PageMetric = context.Mapper.Map<ISyntheticNodeWaterfallMetric>(pageMetricValue);
			}
		}
		Object pingValue;
		if (fields.TryGetValue(3, out pingValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.Ping = context.Mapper.Map<IPingData>(pingValue);
			}
		}
		Object traceRouteValue;
		if (fields.TryGetValue(4, out traceRouteValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				mutable.TraceRoute = context.Mapper.Map<ITraceRouteData>(traceRouteValue);
			}
		}
		Object versionValue;
		if (fields.TryGetValue(0, out versionValue) == true)
		{
			var skip = false;
			if (skip == false)
			{
				// Key 0 is read last, after the other keys. Its value must fit a Byte, 0 to 255.
				mutable.VersionBaseSN = context.Mapper.Map<Byte>(versionValue);
			}
		}
		return dst;
	}
}
