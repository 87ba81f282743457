/*
 * Fills a full cookie metric from an int-keyed map for AutoMapper. Key 254 holds the flyweight
 * part, key 1 the expiry and key 0 the full version. The destination is reused or created by the
 * injected factory and written through its mutable interface.
 */
using System;
using System.Collections.Generic;
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class SyntheticNodeCookieMetricConverter
	: ITypeConverter<object, ISyntheticNodeCookieMetric>
	{
		protected IDtoEntityFactory Factory { get; }

		public SyntheticNodeCookieMetricConverter(IDtoEntityFactory factory)
		{
			Factory = factory;
		}

		public ISyntheticNodeCookieMetric Convert(object src, ISyntheticNodeCookieMetric dst, ResolutionContext context)
		{
			var dictSrc = (IDictionary<int, object>)src;

			if (dst == null) dst = Factory.Create<ISyntheticNodeCookieMetric>();
			var dstMutable = (ISyntheticNodeCookieMetricMutable)dst;

			if (dictSrc.TryGetValue(254, out object field0Base))
			{
				if (!false)
				{
					// The nested value under key 254 goes to the mapper as its own map, to become
					// an ISyntheticNodeCookieMetricFlyweight with its own keys 1, 2 and 0.
					dstMutable._Base = context.Mapper.Map<ISyntheticNodeCookieMetricFlyweight>(field0Base);
				}
			}

			if (dictSrc.TryGetValue(1, out object field1ExpiresUtc))
			{
				if (!false)
				{
					// ExpiresUtc takes whatever DateTime the mapper produces, and no Kind change
					// or UTC conversion is applied here.
					dstMutable.ExpiresUtc = context.Mapper.Map<DateTime>(field1ExpiresUtc);
				}
			}

			if (dictSrc.TryGetValue(0, out object field2VersionFull))
			{
				if (!false)
				{
					dstMutable.VersionFull = context.Mapper.Map<Byte>(field2VersionFull);
				}
			}

			return dst;
		}
	}
}
