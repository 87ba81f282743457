/*
 * Maps an integer-keyed dictionary onto an ISyntheticAgentLicenseResponseData, taking the hashed
 * license bytes from key 1 and two status codes from keys 2 and 3.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using Autofac;
using AutoMapper;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class SyntheticAgentLicenseResponseDataConverter : ITypeConverter<IDictionary<int, object>, ISyntheticAgentLicenseResponseData>
	{
		private ILifetimeScope _globalScope;

		public SyntheticAgentLicenseResponseDataConverter(ILifetimeScope globalScope)
		{
			_globalScope = globalScope;
		}

		public ISyntheticAgentLicenseResponseData Convert(IDictionary<int, object> src, ISyntheticAgentLicenseResponseData dst, ResolutionContext context)
		{
			if (dst == null)
				dst = _globalScope.Resolve<ISyntheticAgentLicenseResponseData>();

			var mut = (ISyntheticAgentLicenseResponseDataMutable)dst;
			// The value must already be a byte array; the cast does not convert from any other
			// shape.
			if (src.TryGetValue(1, out var _r0))
				mut.AcceptedLicenseDataHashed = (System.Byte[])_r0;
			// Enum values go through context.Mapper, which turns the raw stored value into the
			// enum type; both status keys use the same enum.
			if (src.TryGetValue(2, out var _r1))
				mut.LicenseStatusCode = context.Mapper.Map<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableSchedulerStatusCode>(_r1);
			if (src.TryGetValue(3, out var _r2))
				mut.SchedulerStatusCode = context.Mapper.Map<MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations.AvailableSchedulerStatusCode>(_r2);
			return dst;
		}
	}
}
