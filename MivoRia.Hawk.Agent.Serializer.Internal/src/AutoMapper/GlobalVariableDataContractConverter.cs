/*
 * Rebuilds an IGlobalVariableDataContract from an integer-keyed dictionary. It reuses the
 * destination or resolves one from the Autofac scope, then writes through the mutable interface. A
 * key missing from the dictionary leaves the matching property as it was.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using Autofac;
using AutoMapper;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class GlobalVariableDataContractConverter : ITypeConverter<IDictionary<int, object>, IGlobalVariableDataContract>
	{
		private ILifetimeScope _globalScope;

		public GlobalVariableDataContractConverter(ILifetimeScope globalScope)
		{
			_globalScope = globalScope;
		}

		public IGlobalVariableDataContract Convert(IDictionary<int, object> src, IGlobalVariableDataContract dst, ResolutionContext context)
		{
			if (dst == null)
				dst = _globalScope.Resolve<IGlobalVariableDataContract>();

			var mut = (IGlobalVariableDataContractMutable)dst;
			// Dates arrive as the 64-bit value produced by DateTime.ToBinary, so FromBinary
			// restores both the ticks and the Kind.
			if (src.TryGetValue(4, out var _r0))
				mut.ChangeDateUtc = System.DateTime.FromBinary(System.Convert.ToInt64(_r0));
			if (src.TryGetValue(5, out var _r1))
				mut.CreateDateUtc = System.DateTime.FromBinary(System.Convert.ToInt64(_r1));
			if (src.TryGetValue(1, out var _r2))
				mut.Id = System.Convert.ToInt64(_r2);
			if (src.TryGetValue(6, out var _r3))
				mut.IsInstantaneous = (System.Boolean)_r3;
			if (src.TryGetValue(2, out var _r4))
				mut.KeyName = (System.String)_r4;
			if (src.TryGetValue(7, out var _r5))
				mut.MachineId = System.Convert.ToInt32(_r5);
			// Convert.ToInt16 accepts any boxed numeric width, but a value outside -32768..32767
			// throws OverflowException.
			if (src.TryGetValue(8, out var _r6))
				mut.SyntheticPopulationId = System.Convert.ToInt16(_r6);
			if (src.TryGetValue(3, out var _r7))
				mut.Value = (System.String)_r7;
			return dst;
		}
	}
}
