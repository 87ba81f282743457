/*
 * Maps an integer-keyed dictionary onto an IMiniHarLog. Keys 3, 4 and 5 hold string-to-string
 * maps, key 1 holds a list of entry maps and key 6 holds a nested log of the same shape. Each
 * nested form is first rebuilt into a typed dictionary or list and then handed to context.Mapper.
 * A present key overwrites its property, and a missing key leaves it as it was.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using Autofac;
using AutoMapper;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class MiniHarLogConverter : ITypeConverter<IDictionary<int, object>, IMiniHarLog>
	{
		private ILifetimeScope _globalScope;

		public MiniHarLogConverter(ILifetimeScope globalScope)
		{
			_globalScope = globalScope;
		}

		public IMiniHarLog Convert(IDictionary<int, object> src, IMiniHarLog dst, ResolutionContext context)
		{
			if (dst == null)
				dst = _globalScope.Resolve<IMiniHarLog>();

			var mut = (IMiniHarLogMutable)dst;
			if (src.TryGetValue(3, out var _r0))
			{
				// Keys and values are cast straight to string, so a non-string entry throws
				// InvalidCastException; a null value is kept as null.
				var _c0 = ((IDictionary<object, object>)_r0).ToDictionary(kvp => (System.String)kvp.Key, kvp => (System.String)kvp.Value);
				mut.DictionaryIndexedHostsForSerialization = (System.Collections.Generic.IDictionary<System.String, System.String>)context.Mapper.Map<System.Collections.Generic.Dictionary<System.String, System.String>>((object)_c0);
			}
			if (src.TryGetValue(5, out var _r1))
			{
				var _c1 = ((IDictionary<object, object>)_r1).ToDictionary(kvp => (System.String)kvp.Key, kvp => (System.String)kvp.Value);
				mut.DictionaryIndexedRequestHeaderLinesForSerialization = (System.Collections.Generic.IDictionary<System.String, System.String>)context.Mapper.Map<System.Collections.Generic.Dictionary<System.String, System.String>>((object)_c1);
			}
			if (src.TryGetValue(4, out var _r2))
			{
				var _c2 = ((IDictionary<object, object>)_r2).ToDictionary(kvp => (System.String)kvp.Key, kvp => (System.String)kvp.Value);
				mut.DictionaryIndexedRequestHeadersForSerialization = (System.Collections.Generic.IDictionary<System.String, System.String>)context.Mapper.Map<System.Collections.Generic.Dictionary<System.String, System.String>>((object)_c2);
			}
			if (src.TryGetValue(2, out var _r3))
				mut.ErrorCode = System.Convert.ToInt32(_r3);
			if (src.TryGetValue(1, out var _r4))
			{
				// Each list item must be a map, and its keys are converted to int. For example, an
				// item with keys 1 and 7 becomes a Dictionary<int, object> that the mapper turns
				// into one IMiniHarEntry.
				var _c4 = ((IList<object>)_r4).Cast<IDictionary<object, object>>().ToList().ConvertAll<System.Collections.Generic.Dictionary<System.Int32, System.Object>>(c => c.ToDictionary(kvp => System.Convert.ToInt32(kvp.Key), kvp => kvp.Value));
				mut.ListEntries = (System.Collections.Generic.IList<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IMiniHarEntry>)context.Mapper.Map<System.Collections.Generic.List<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IMiniHarEntry>>((object)_c4);
			}
			if (src.TryGetValue(6, out var _r5))
			{
				var _c5 = ((IDictionary<object, object>)_r5).ToDictionary(kvp => System.Convert.ToInt32(kvp.Key), kvp => kvp.Value);
				// A fresh NextStep is resolved each time key 6 is present and is then filled in
				// place by the mapper.
				mut.NextStep = _globalScope.Resolve<IMiniHarLog>();
				context.Mapper.Map<object, IMiniHarLog>(_c5, dst.NextStep);
			}
			return dst;
		}
	}
}
