/*
 * Builds one custom test metric, an integer id with a single-precision value plus a version, from
 * an int-keyed map for AutoMapper. The destination is reused or made by the injected factory and
 * written through its mutable interface.
 */
using System;
using System.Collections.Generic;
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class SyntheticNodeCustomTestDataElementMetricConverter
	: ITypeConverter<object, ISyntheticNodeCustomTestDataElementMetric>
	{
		protected IDtoEntityFactory Factory { get; }

		public SyntheticNodeCustomTestDataElementMetricConverter(IDtoEntityFactory factory)
		{
			Factory = factory;
		}

		public ISyntheticNodeCustomTestDataElementMetric Convert(object src, ISyntheticNodeCustomTestDataElementMetric dst, ResolutionContext context)
		{
			var dictSrc = (IDictionary<int, object>)src;

			if (dst == null) dst = Factory.Create<ISyntheticNodeCustomTestDataElementMetric>();
			var dstMutable = (ISyntheticNodeCustomTestDataElementMetricMutable)dst;

			if (dictSrc.TryGetValue(1, out object field0Id))
			{
				if (!false)
				{
					dstMutable.Id = context.Mapper.Map<Int32>(field0Id);
				}
			}

			if (dictSrc.TryGetValue(2, out object field1Value))
			{
				if (!false)
				{
					// Key 2 is converted to Single. If the map holds a double, narrowing it loses
					// precision, for example 0.1 becomes about 0.100000001.
					dstMutable.Value = context.Mapper.Map<Single>(field1Value);
				}
			}

			if (dictSrc.TryGetValue(0, out object field2Version))
			{
				if (!false)
				{
					dstMutable.Version = context.Mapper.Map<Byte>(field2Version);
				}
			}

			// Returns the filled instance. A missing key 2 leaves Value at its prior or default
			// value.
			return dst;
		}
	}
}
