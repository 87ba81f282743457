/*
 * Maps an integer-keyed dictionary onto an ISyntheticNodeConfigurationData, covering location,
 * server URLs, timing and monitor settings. Scalars are converted with System.Convert, dates with
 * DateTime.FromBinary and the node-to-server offset from ticks. Enum flags go through
 * context.Mapper. Keys 9 and 12 hold lists of maps that are rekeyed to int and mapped into
 * application versions and monitor sets. A present key overwrites its property, and a missing key
 * leaves the destination's value as it was.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using Autofac;
using AutoMapper;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class SyntheticNodeConfigurationDataConverter : ITypeConverter<IDictionary<int, object>, ISyntheticNodeConfigurationData>
	{
		private ILifetimeScope _globalScope;

		public SyntheticNodeConfigurationDataConverter(ILifetimeScope globalScope)
		{
			_globalScope = globalScope;
		}

		public ISyntheticNodeConfigurationData Convert(IDictionary<int, object> src, ISyntheticNodeConfigurationData dst, ResolutionContext context)
		{
			if (dst == null)
				dst = _globalScope.Resolve<ISyntheticNodeConfigurationData>();

			var mut = (ISyntheticNodeConfigurationDataMutable)dst;
			if (src.TryGetValue(1, out var _r0))
				mut.AsnValue = System.Convert.ToInt32(_r0);
			if (src.TryGetValue(2, out var _r1))
				mut.CaptureServerUrl = (System.String)_r1;
			// Convert.ToByte accepts any numeric width but throws OverflowException outside
			// 0..255, for example on a value of 300.
			if (src.TryGetValue(3, out var _r2))
				mut.CoresPerMachine = System.Convert.ToByte(_r2);
			if (src.TryGetValue(4, out var _r3))
				mut.CreateDateUtc = System.DateTime.FromBinary(System.Convert.ToInt64(_r3));
			src.TryGetValue(20, out var _r4);
			if (src.TryGetValue(5, out var _r5))
				mut.IndexLogServerUrlOverride = System.Convert.ToByte(_r5);
			if (src.TryGetValue(6, out var _r6))
				mut.IndexScheduleServerUrlOverride = System.Convert.ToByte(_r6);
			if (src.TryGetValue(7, out var _r7))
				mut.IspName = (System.String)_r7;
			// Coordinates are narrowed to float, so a boxed double such as 51.5 becomes 51.5f, and
			// precision can be lost.
			if (src.TryGetValue(8, out var _r8))
				mut.Latitude = System.Convert.ToSingle(_r8);
			if (src.TryGetValue(9, out var _r9))
			{
				// Each list element must be a map. ToDictionary throws ArgumentException if two
				// keys convert to the same int, such as a byte 1 and a long 1.
				var _c9 = ((IList<object>)_r9).Cast<IDictionary<object, object>>().ToList().ConvertAll<System.Collections.Generic.Dictionary<System.Int32, System.Object>>(c => c.ToDictionary(kvp => System.Convert.ToInt32(kvp.Key), kvp => kvp.Value));
				mut.ListApplicationVersions = (System.Collections.Generic.IList<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederAssociatedApplicationVersion>)context.Mapper.Map<System.Collections.Generic.List<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederAssociatedApplicationVersion>>((object)_c9);
			}
			if (src.TryGetValue(10, out var _r10))
				mut.LogServerUrl = (System.String)_r10;
			if (src.TryGetValue(11, out var _r11))
				mut.Longitude = System.Convert.ToSingle(_r11);
			if (src.TryGetValue(12, out var _r12))
			{
				var _c12 = ((IList<object>)_r12).Cast<IDictionary<object, object>>().ToList().ConvertAll<System.Collections.Generic.Dictionary<System.Int32, System.Object>>(c => c.ToDictionary(kvp => System.Convert.ToInt32(kvp.Key), kvp => kvp.Value));
				mut.MonitorSets = (System.Collections.Generic.IList<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederSyntheticMonitorSet>)context.Mapper.Map<System.Collections.Generic.List<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederSyntheticMonitorSet>>((object)_c12);
			}
			if (src.TryGetValue(13, out var _r13))
				mut.MonitorTypeBitFlags = System.Convert.ToInt64(_r13);
			if (src.TryGetValue(14, out var _r14))
				mut.ScheduleServerUrl = (System.String)_r14;
			// Keys are matched by number, not by position: ServerTimestampUtc is key 21 even
			// though it is assigned between keys 14 and 15.
			if (src.TryGetValue(21, out var _r15))
				mut.ServerTimestampUtc = System.DateTime.FromBinary(System.Convert.ToInt64(_r15));
			// The stored value is a tick count of 100 ns each, so 10,000,000 gives an offset of
			// one second, and a negative count gives a negative offset.
			if (src.TryGetValue(15, out var _r16))
				mut.SpanNodeToServerOffset = System.TimeSpan.FromTicks(System.Convert.ToInt64(_r16));
			if (src.TryGetValue(16, out var _r17))
				mut.SyntheticLocationBitFlags = context.Mapper.Map<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableSyntheticLocationFlags>(_r17);
			if (src.TryGetValue(17, out var _r18))
				mut.SyntheticLocationId = System.Convert.ToInt16(_r18);
			if (src.TryGetValue(18, out var _r19))
				mut.SyntheticLocationName = (System.String)_r19;
			if (src.TryGetValue(19, out var _r20))
				mut.SyntheticNetworkType = context.Mapper.Map<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableSyntheticNetworkType>(_r20);
			return dst;
		}
	}
}
