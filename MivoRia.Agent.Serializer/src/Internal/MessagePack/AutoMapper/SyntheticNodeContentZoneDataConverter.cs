/*
 * Converts an int-keyed map into a content zone entity for AutoMapper. It creates the destination
 * from the injected factory when none is given and writes through its mutable interface. Key 254
 * holds a nested base zone value, which the context's mapper turns into IBaseZoneData, so another
 * conversion runs inside this one. Keys 2, 1 and 0 fill the zone id, host count and zone version.
 */
using System;
using System.Collections.Generic;
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class SyntheticNodeContentZoneDataConverter
	: ITypeConverter<object, ISyntheticNodeContentZoneData>
	{
		protected IDtoEntityFactory Factory { get; }

		public SyntheticNodeContentZoneDataConverter(IDtoEntityFactory factory)
		{
			Factory = factory;
		}

		public ISyntheticNodeContentZoneData Convert(object src, ISyntheticNodeContentZoneData dst, ResolutionContext context)
		{
			var dictSrc = (IDictionary<int, object>)src;

			if (dst == null) dst = Factory.Create<ISyntheticNodeContentZoneData>();
			var dstMutable = (ISyntheticNodeContentZoneDataMutable)dst;

			// Key 254 sits apart from the small tags used for this type's own fields. When it is
			// absent, _Base keeps its existing value.
			if (dictSrc.TryGetValue(254, out object field0Base))
			{
				if (!false)
				{
					dstMutable._Base = context.Mapper.Map<IBaseZoneData>(field0Base);
				}
			}

			if (dictSrc.TryGetValue(2, out object field1ContentZoneId))
			{
				if (!false)
				{
					dstMutable.ContentZoneId = context.Mapper.Map<Int32>(field1ContentZoneId);
				}
			}

			if (dictSrc.TryGetValue(1, out object field2CountHosts))
			{
				if (!false)
				{
					// The target is a Byte, so the host count has a range of 0 to 255.
					dstMutable.CountHosts = context.Mapper.Map<Byte>(field2CountHosts);
				}
			}

			if (dictSrc.TryGetValue(0, out object field3VersionContentZone))
			{
				if (!false)
				{
					dstMutable.VersionContentZone = context.Mapper.Map<Byte>(field3VersionContentZone);
				}
			}

			return dst;
		}
	}
}
