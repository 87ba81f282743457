/*
 * Reuses or resolves an ISyntheticNodeConfigurationApplicationTypeVersionsData and returns it
 * without setting any property from the dictionary. The destination is cast to its mutable
 * interface, so an instance lacking that interface throws InvalidCastException.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using Autofac;
using AutoMapper;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class SyntheticNodeConfigurationApplicationTypeVersionsDataConverter : ITypeConverter<IDictionary<int, object>, ISyntheticNodeConfigurationApplicationTypeVersionsData>
	{
		private ILifetimeScope _globalScope;

		public SyntheticNodeConfigurationApplicationTypeVersionsDataConverter(ILifetimeScope globalScope)
		{
			_globalScope = globalScope;
		}

		public ISyntheticNodeConfigurationApplicationTypeVersionsData Convert(IDictionary<int, object> src, ISyntheticNodeConfigurationApplicationTypeVersionsData dst, ResolutionContext context)
		{
			// A null destination is replaced by a new instance taken from the Autofac scope.
			if (dst == null)
				dst = _globalScope.Resolve<ISyntheticNodeConfigurationApplicationTypeVersionsData>();

			var mut = (ISyntheticNodeConfigurationApplicationTypeVersionsDataMutable)dst;
			src.TryGetValue(1, out var _r0);
			return dst;
		}
	}
}
