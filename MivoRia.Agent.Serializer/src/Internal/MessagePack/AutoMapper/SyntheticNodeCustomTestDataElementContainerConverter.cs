/*
 * Converts an int-keyed map into a custom test data container with lists of dimensions and
 * metrics, for AutoMapper. The destination is reused or made by the injected factory and written
 * through its mutable interface. Key 1 lists dimensions, key 2 lists metrics and key 0 holds the
 * version. The context's mapper builds each list element by element into the dimension and metric
 * types.
 */
using System;
using System.Collections.Generic;
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class SyntheticNodeCustomTestDataElementContainerConverter
	: ITypeConverter<object, ISyntheticNodeCustomTestDataElementContainer>
	{
		protected IDtoEntityFactory Factory { get; }

		public SyntheticNodeCustomTestDataElementContainerConverter(IDtoEntityFactory factory)
		{
			Factory = factory;
		}

		public ISyntheticNodeCustomTestDataElementContainer Convert(object src, ISyntheticNodeCustomTestDataElementContainer dst, ResolutionContext context)
		{
			var dictSrc = (IDictionary<int, object>)src;

			if (dst == null) dst = Factory.Create<ISyntheticNodeCustomTestDataElementContainer>();
			var dstMutable = (ISyntheticNodeCustomTestDataElementContainerMutable)dst;

			if (dictSrc.TryGetValue(1, out object field0ListDimensions))
			{
				if (!false)
				{
					// A present key replaces the whole list with a newly mapped one, and items
					// already in the destination list are not merged.
					dstMutable.ListDimensions = context.Mapper.Map<List<ISyntheticNodeCustomTestDataElementDimension>>(field0ListDimensions);
				}
			}

			if (dictSrc.TryGetValue(2, out object field1ListMetrics))
			{
				if (!false)
				{
					// Metrics come from key 2 as ISyntheticNodeCustomTestDataElementMetric, whose
					// value is a Single rather than the dimension's string.
					dstMutable.ListMetrics = context.Mapper.Map<List<ISyntheticNodeCustomTestDataElementMetric>>(field1ListMetrics);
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
