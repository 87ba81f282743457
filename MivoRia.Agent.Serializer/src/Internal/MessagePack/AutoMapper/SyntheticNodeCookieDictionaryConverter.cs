/*
 * Builds a cookie collection entity from an int-keyed map for AutoMapper. The destination comes
 * from the caller or the injected factory and is written through its mutable interface. Key 2
 * gives the byte count, key 1 the cookie count, key 3 the cookie entries and key 0 the version.
 */
using System;
using System.Collections.Generic;
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class SyntheticNodeCookieDictionaryConverter
	: ITypeConverter<object, ISyntheticNodeCookieDictionary>
	{
		protected IDtoEntityFactory Factory { get; }

		public SyntheticNodeCookieDictionaryConverter(IDtoEntityFactory factory)
		{
			Factory = factory;
		}

		public ISyntheticNodeCookieDictionary Convert(object src, ISyntheticNodeCookieDictionary dst, ResolutionContext context)
		{
			var dictSrc = (IDictionary<int, object>)src;

			if (dst == null) dst = Factory.Create<ISyntheticNodeCookieDictionary>();
			var dstMutable = (ISyntheticNodeCookieDictionaryMutable)dst;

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
					// CountCookies and CountBytes are read from their own keys, not derived from
					// the list, so they are only as consistent with key 3 as the sender made them.
					dstMutable.CountCookies = context.Mapper.Map<Byte>(field1CountCookies);
				}
			}

			if (dictSrc.TryGetValue(3, out object field2DictionaryCookies))
			{
				if (!false)
				{
					// Entries become full ISyntheticNodeCookieMetric objects, each read with an
					// expiry and a nested flyweight under key 254. The flyweight collection
					// converter reads only flyweights.
					dstMutable.DictionaryCookies = context.Mapper.Map<List<ISyntheticNodeCookieMetric>>(field2DictionaryCookies);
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
