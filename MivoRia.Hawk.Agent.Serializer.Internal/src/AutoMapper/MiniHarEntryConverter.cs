/*
 * Maps an integer-keyed dictionary onto an IMiniHarEntry, reusing or resolving the destination and
 * setting each property whose key is present. Key 5 holds a nested map of the same shape, which is
 * rekeyed and handed to context.Mapper to fill a freshly resolved entry.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using Autofac;
using AutoMapper;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class MiniHarEntryConverter : ITypeConverter<IDictionary<int, object>, IMiniHarEntry>
	{
		private ILifetimeScope _globalScope;

		public MiniHarEntryConverter(ILifetimeScope globalScope)
		{
			_globalScope = globalScope;
		}

		public IMiniHarEntry Convert(IDictionary<int, object> src, IMiniHarEntry dst, ResolutionContext context)
		{
			if (dst == null)
				dst = _globalScope.Resolve<IMiniHarEntry>();

			var mut = (IMiniHarEntryMutable)dst;
			if (src.TryGetValue(1, out var _r0))
				mut.Flags = context.Mapper.Map<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.MiniHarEntryFlags>(_r0);
			if (src.TryGetValue(2, out var _r1))
				mut.IndexLookupHost = System.Convert.ToInt16(_r1);
			if (src.TryGetValue(3, out var _r2))
				mut.IndexLookupRequestHeaders = System.Convert.ToInt16(_r2);
			if (src.TryGetValue(4, out var _r3))
				mut.PostData = (System.Byte[])_r3;
			if (src.TryGetValue(5, out var _r4))
			{
				// The nested map arrives with object keys, so they are converted to int to match
				// the integer-keyed form given to the mapper.
				var _c4 = ((IDictionary<object, object>)_r4).ToDictionary(kvp => System.Convert.ToInt32(kvp.Key), kvp => kvp.Value);
				// A fresh Redirection is resolved even when dst already had one, and the mapper
				// then fills it in place.
				mut.Redirection = _globalScope.Resolve<IMiniHarEntry>();
				context.Mapper.Map<object, IMiniHarEntry>(_c4, dst.Redirection);
			}
			if (src.TryGetValue(6, out var _r5))
				mut.RequestHeaders = (System.String)_r5;
			if (src.TryGetValue(7, out var _r6))
				mut.Url = (System.String)_r6;
			return dst;
		}
	}
}
