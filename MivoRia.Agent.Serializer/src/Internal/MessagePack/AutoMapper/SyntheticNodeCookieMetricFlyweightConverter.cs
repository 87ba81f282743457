/*
 * Maps an int-keyed map to a cookie flyweight holding key and value strings plus a version, as an
 * AutoMapper type converter. The destination is reused or made by the injected factory and written
 * through its mutable interface. This flyweight is the type the full cookie metric expects under
 * its key 254.
 */
using System;
using System.Collections.Generic;
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class SyntheticNodeCookieMetricFlyweightConverter
	: ITypeConverter<object, ISyntheticNodeCookieMetricFlyweight>
	{
		protected IDtoEntityFactory Factory { get; }

		public SyntheticNodeCookieMetricFlyweightConverter(IDtoEntityFactory factory)
		{
			Factory = factory;
		}

		public ISyntheticNodeCookieMetricFlyweight Convert(object src, ISyntheticNodeCookieMetricFlyweight dst, ResolutionContext context)
		{
			var dictSrc = (IDictionary<int, object>)src;

			if (dst == null) dst = Factory.Create<ISyntheticNodeCookieMetricFlyweight>();
			var dstMutable = (ISyntheticNodeCookieMetricFlyweightMutable)dst;

			if (dictSrc.TryGetValue(1, out object field0CookieKey))
			{
				if (!false)
				{
					// Key 1 is the cookie key and key 2 its value. Either may be missing, which
					// leaves that property unchanged.
					dstMutable.CookieKey = context.Mapper.Map<String>(field0CookieKey);
				}
			}

			if (dictSrc.TryGetValue(2, out object field1CookieValue))
			{
				if (!false)
				{
					dstMutable.CookieValue = context.Mapper.Map<String>(field1CookieValue);
				}
			}

			// Key 0 holds this flyweight's own version, separate from the VersionFull that the
			// full cookie metric reads from its key 0.
			if (dictSrc.TryGetValue(0, out object field2Version))
			{
				if (!false)
				{
					dstMutable.Version = context.Mapper.Map<Byte>(field2Version);
				}
			}

			return dst;
		}
	}
}
