/*
 * Maps an integer-keyed dictionary onto an ISyntheticAgentLicenseRequestData: key 1 is License, 2
 * MACAddress and 3 MachineName, each cast directly to string.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using Autofac;
using AutoMapper;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class SyntheticAgentLicenseRequestDataConverter : ITypeConverter<IDictionary<int, object>, ISyntheticAgentLicenseRequestData>
	{
		private ILifetimeScope _globalScope;

		public SyntheticAgentLicenseRequestDataConverter(ILifetimeScope globalScope)
		{
			_globalScope = globalScope;
		}

		public ISyntheticAgentLicenseRequestData Convert(IDictionary<int, object> src, ISyntheticAgentLicenseRequestData dst, ResolutionContext context)
		{
			if (dst == null)
				dst = _globalScope.Resolve<ISyntheticAgentLicenseRequestData>();

			// The supplied or resolved object must also implement the mutable interface, otherwise
			// this cast throws InvalidCastException.
			var mut = (ISyntheticAgentLicenseRequestDataMutable)dst;
			// A value that is not a string, such as a byte array, throws here.
			if (src.TryGetValue(1, out var _r0))
				mut.License = (System.String)_r0;
			if (src.TryGetValue(2, out var _r1))
				mut.MACAddress = (System.String)_r1;
			if (src.TryGetValue(3, out var _r2))
				mut.MachineName = (System.String)_r2;
			return dst;
		}
	}
}
