/*
 * Fills a content zone collection entity from an int-keyed map for AutoMapper. It uses the
 * injected factory when no destination exists and the mutable interface for writes. Key 1 holds
 * the zone entries and key 0 the version, each converted by the context's mapper.
 */
using System;
using System.Collections.Generic;
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class SyntheticNodeContentZoneDictionaryConverter
	: ITypeConverter<object, ISyntheticNodeContentZoneDictionary>
	{
		protected IDtoEntityFactory Factory { get; }

		public SyntheticNodeContentZoneDictionaryConverter(IDtoEntityFactory factory)
		{
			Factory = factory;
		}

		public ISyntheticNodeContentZoneDictionary Convert(object src, ISyntheticNodeContentZoneDictionary dst, ResolutionContext context)
		{
			var dictSrc = (IDictionary<int, object>)src;

			if (dst == null) dst = Factory.Create<ISyntheticNodeContentZoneDictionary>();
			var dstMutable = (ISyntheticNodeContentZoneDictionaryMutable)dst;

			if (dictSrc.TryGetValue(1, out object field0DictionaryContentZones))
			{
				if (!false)
				{
					// DictionaryContentZones receives a List. The mapper builds it element by
					// element into ISyntheticNodeContentZoneData, the type converted from its own
					// int-keyed map in this document.
					dstMutable.DictionaryContentZones = context.Mapper.Map<List<ISyntheticNodeContentZoneData>>(field0DictionaryContentZones);
				}
			}

			if (dictSrc.TryGetValue(0, out object field1Version))
			{
				if (!false)
				{
					dstMutable.Version = context.Mapper.Map<Byte>(field1Version);
				}
			}

			return dst;
		}
	}
}
