/*
 * Converts an int-keyed map into the flyweight form of the cookie collection for AutoMapper. It
 * uses the same key layout as the full collection: 2 for byte count, 1 for cookie count, 3 for
 * entries and 0 for version. The destination is reused or created by the injected factory and
 * written through its mutable interface. Each value passes through the context's mapper.
 */
using System;
using System.Collections.Generic;
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class SyntheticNodeCookieDictionaryFlyweightConverter
	: ITypeConverter<object, ISyntheticNodeCookieDictionaryFlyweight>
	{
		protected IDtoEntityFactory Factory { get; }

		public SyntheticNodeCookieDictionaryFlyweightConverter(IDtoEntityFactory factory)
		{
			Factory = factory;
		}

		public ISyntheticNodeCookieDictionaryFlyweight Convert(object src, ISyntheticNodeCookieDictionaryFlyweight dst, ResolutionContext context)
		{
			var dictSrc = (IDictionary<int, object>)src;

			if (dst == null) dst = Factory.Create<ISyntheticNodeCookieDictionaryFlyweight>();
			var dstMutable = (ISyntheticNodeCookieDictionaryFlyweightMutable)dst;

			if (dictSrc.TryGetValue(2, out object field0CountBytes))
			{
				if (!false)
				{
					dstMutable.CountBytes = context.Mapper.Map<Int32>(field0CountBytes);
				}
			}

			if (dictSrc.TryGetValue(1, out object field1CountCookies))
			{
				if (!false)
				{
					dstMutable.CountCookies = context.Mapper.Map<Byte>(field1CountCookies);
				}
			}

			if (dictSrc.TryGetValue(3, out object field2DictionaryCookies))
			{
				if (!false)
				{
					// Here the entries map to ISyntheticNodeCookieMetricFlyweight, whose converter
					// reads only key, value and version, so no expiry or nested base is taken for
					// them.
					dstMutable.DictionaryCookies = context.Mapper.Map<List<ISyntheticNodeCookieMetricFlyweight>>(field2DictionaryCookies);
				}
			}

			if (dictSrc.TryGetValue(0, out object field3Version))
			{
				if (!false)
				{
					dstMutable.Version = context.Mapper.Map<Byte>(field3Version);
				}
			}

			return dst;
		}
	}
}
