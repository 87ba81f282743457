/*
 * Fills a schedule server response entity from an int-keyed map of raw values, as an AutoMapper
 * type converter for the MessagePack layer. Convert casts the source to a dictionary and reuses
 * the given destination, or asks the injected factory for a new one. It then writes each property
 * through the mutable interface. The resolution context's mapper converts every key that is
 * present into its target type. A key that is absent leaves its property as it was.
 */
using System;
using System.Collections.Generic;
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class ScheduleServerResponseDataConverter
	: ITypeConverter<object, IScheduleServerResponseData>
	{
		protected IDtoEntityFactory Factory { get; }

		public ScheduleServerResponseDataConverter(IDtoEntityFactory factory)
		{
			Factory = factory;
		}

		public IScheduleServerResponseData Convert(object src, IScheduleServerResponseData dst, ResolutionContext context)
		{
			// A source that is not an IDictionary<int, object> throws InvalidCastException here,
			// before any destination is created.
			var dictSrc = (IDictionary<int, object>)src;

			if (dst == null) dst = Factory.Create<IScheduleServerResponseData>();
			// Whether passed in or made by the factory, the object must also implement the mutable
			// interface, or this cast throws.
			var dstMutable = (IScheduleServerResponseDataMutable)dst;

			// Keys are wire tags, not the numbers in the local names. GroupNumber reads key 4,
			// while key 0 holds Version.
			if (dictSrc.TryGetValue(4, out object field0GroupNumber))
			{
				if (!false)
				{
					dstMutable.GroupNumber = context.Mapper.Map<byte>(field0GroupNumber);
				}
			}

			if (dictSrc.TryGetValue(1, out object field1IsInstantaneous))
			{
				if (!false)
				{
					dstMutable.IsInstantaneous = context.Mapper.Map<bool>(field1IsInstantaneous);
				}
			}

			if (dictSrc.TryGetValue(2, out object field2ListGlobalVariablesDataContract))
			{
				if (!false)
				{
					dstMutable.ListGlobalVariablesDataContract = context.Mapper.Map<List<IGlobalVariableDataContract>>(field2ListGlobalVariablesDataContract);
				}
			}

			if (dictSrc.TryGetValue(3, out object field3MonitorType))
			{
				if (!false)
				{
					dstMutable.MonitorType = context.Mapper.Map<AvailableMonitorType>(field3MonitorType);
				}
			}

			if (dictSrc.TryGetValue(5, out object field4ReportWindowUtc))
			{
				if (!false)
				{
					dstMutable.ReportWindowUtc = context.Mapper.Map<DateTime>(field4ReportWindowUtc);
				}
			}

			if (dictSrc.TryGetValue(6, out object field5TestId))
			{
				if (!false)
				{
					dstMutable.TestId = context.Mapper.Map<long>(field5TestId);
				}
			}

			if (dictSrc.TryGetValue(0, out object field6Version))
			{
				if (!false)
				{
					dstMutable.Version = context.Mapper.Map<byte>(field6Version);
				}
			}

			// Returns the same instance that was filled, so a caller-supplied destination is
			// changed in place.
			return dst;
		}
	}
}
