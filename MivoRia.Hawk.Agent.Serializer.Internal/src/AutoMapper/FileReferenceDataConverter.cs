/*
 * Fills an IFileReferenceData from a dictionary keyed by small integers, for use as an AutoMapper
 * type converter: key 1 is Id, 2 Checksum, 3 DivisionId and 4 FileName.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using Autofac;
using AutoMapper;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	public class FileReferenceDataConverter : ITypeConverter<IDictionary<int, object>, IFileReferenceData>
	{
		private ILifetimeScope _globalScope;

		public FileReferenceDataConverter(ILifetimeScope globalScope)
		{
			_globalScope = globalScope;
		}

		public IFileReferenceData Convert(IDictionary<int, object> src, IFileReferenceData dst, ResolutionContext context)
		{
			// With no destination given, a new instance is resolved from the stored Autofac scope;
			// otherwise the existing one is updated in place.
			if (dst == null)
				dst = _globalScope.Resolve<IFileReferenceData>();

			var mut = (IFileReferenceDataMutable)dst;
			if (src.TryGetValue(2, out var _r0))
				mut.Checksum = (System.String)_r0;
			if (src.TryGetValue(3, out var _r1))
				mut.DivisionId = System.Convert.ToInt32(_r1);
			if (src.TryGetValue(4, out var _r2))
				mut.FileName = (System.String)_r2;
			if (src.TryGetValue(1, out var _r3))
				mut.Id = System.Convert.ToInt32(_r3);
			return dst;
		}
	}
}
