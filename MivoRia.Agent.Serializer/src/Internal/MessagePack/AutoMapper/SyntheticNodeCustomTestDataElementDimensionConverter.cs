/*
 * Builds one custom test dimension, an integer id with a string value plus a version, from an
 * int-keyed map for AutoMapper. The destination is reused or created by the injected factory and
 * written through its mutable interface.
 */
using System;
using System.Collections.Generic;
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class SyntheticNodeCustomTestDataElementDimensionConverter
	: ITypeConverter<object, ISyntheticNodeCustomTestDataElementDimension>
	{
		protected IDtoEntityFactory Factory { get; }

		public SyntheticNodeCustomTestDataElementDimensionConverter(IDtoEntityFactory factory)
		{
			Factory = factory;
		}

		public ISyntheticNodeCustomTestDataElementDimension Convert(object src, ISyntheticNodeCustomTestDataElementDimension dst, ResolutionContext context)
		{
			var dictSrc = (IDictionary<int, object>)src;

			if (dst == null) dst = Factory.Create<ISyntheticNodeCustomTestDataElementDimension>();
			var dstMutable = (ISyntheticNodeCustomTestDataElementDimensionMutable)dst;

			if (dictSrc.TryGetValue(1, out object field0Id))
			{
				if (!false)
				{
					// Id comes from key 1 as Int32. A dimension and a metric share this key
					// layout, so only the target types tell them apart.
					dstMutable.Id = context.Mapper.Map<Int32>(field0Id);
				}
			}

			if (dictSrc.TryGetValue(2, out object field1Value))
			{
				if (!false)
				{
					// Key 2 becomes text here, while the metric converter maps the same key to
					// Single.
					dstMutable.Value = context.Mapper.Map<String>(field1Value);
				}
			}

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
