/*
 * Maps an integer-keyed dictionary onto an IIpRangeRouterHostIndexDataContract, setting Start from
 * key 1, End from key 2 and RouterHostId from key 3.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using Autofac;
using AutoMapper;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class IpRangeRouterHostIndexDataContractConverter : ITypeConverter<IDictionary<int, object>, IIpRangeRouterHostIndexDataContract>
	{
		private ILifetimeScope _globalScope;

		public IpRangeRouterHostIndexDataContractConverter(ILifetimeScope globalScope)
		{
			_globalScope = globalScope;
		}

		public IIpRangeRouterHostIndexDataContract Convert(IDictionary<int, object> src, IIpRangeRouterHostIndexDataContract dst, ResolutionContext context)
		{
			if (dst == null)
				dst = _globalScope.Resolve<IIpRangeRouterHostIndexDataContract>();

			var mut = (IIpRangeRouterHostIndexDataContractMutable)dst;
			// Convert.ToInt64 widens whatever integer width the value was boxed as, so a boxed
			// byte 5 and a boxed long 5 both give 5L.
			if (src.TryGetValue(2, out var _r0))
				mut.End = System.Convert.ToInt64(_r0);
			if (src.TryGetValue(3, out var _r1))
				mut.RouterHostId = System.Convert.ToInt32(_r1);
			if (src.TryGetValue(1, out var _r2))
				mut.Start = System.Convert.ToInt64(_r2);
			return dst;
		}
	}
}
