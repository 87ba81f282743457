using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	/// <summary>
	/// Represents the AutoMapper mapper for the "ISyntheticNodeConfigurationData", facilitating conversion to/from optimized MessagePack serialized objects.
	/// </summary>
	public class SyntheticNodeConfigurationDataMapper : ISyntheticNodeConfigurationDataMapper
	{
		protected IDtoEntityFactory EntityFactory { get; }

		protected MapperConfiguration MapperConfig { get; }
		protected global::AutoMapper.IMapper Mapper { get; }

		public SyntheticNodeConfigurationDataMapper(
			IDtoEntityFactory entityFactory
		)
		{
			EntityFactory = entityFactory;

			// Built once for each mapper instance; creating a mapper configuration is costly, so
			// reuse this object.
			MapperConfig = new global::AutoMapper.MapperConfiguration(
				cfg_ =>
				{
					cfg_.AddProfile<CoreEntityDataMapperProfile>();

					//N.B.: The below directive is needed for .NEt Core 3.0 (.NET 3.0), since it can no longer do auto-conversion 
					//		from numbers to DateTime (no longer supports "DateTime.Now.Ticks").
					cfg_.CreateMap<long, DateTime>().ConvertUsing( src_ => DateTime.FromBinary( src_ ) );

					// Nested interface-typed destinations are created by the entity factory, since
					// AutoMapper cannot construct an interface itself.
					cfg_.ConstructServicesUsing( type_ => EntityFactory.Create( type_ ) );
				}
			);

			Mapper = MapperConfig.CreateMapper();
		}

		/// <summary>
		/// Converts a raw ("dumb") data entity, into a "full" data entity.
		/// </summary>
		public ISyntheticNodeConfigurationData MapData( IReadOnlyDictionary<int, object> entityDictionary )
		{
			if( entityDictionary == null )
				throw new ArgumentNullException( nameof( entityDictionary ) );

			// An empty record is treated as invalid input and rejected.
			if( entityDictionary.Count == 0 )
				throw new ArgumentOutOfRangeException( nameof( entityDictionary ) );

			ISyntheticNodeConfigurationData dest = EntityFactory.Create<ISyntheticNodeConfigurationData>();

			// Maps in place onto the entity created by the factory, so the return value of this
			// call is not used.
			Mapper.Map<IReadOnlyDictionary<int, object>, ISyntheticNodeConfigurationDataMutable>(
				entityDictionary
				, (ISyntheticNodeConfigurationDataMutable)dest
			);

			return dest;
		}

		/// <summary>
		/// Converts a "full" data entity, into a raw ("dumb") data entity.
		/// </summary>
		public global::System.Collections.Generic.IReadOnlyDictionary<int, object> MapData( ISyntheticNodeConfigurationData entity )
		{
			if( entity is null )
				throw new ArgumentNullException( nameof( entity ) );

			// Only the raw-to-full direction exists; this overload always throws once it has
			// passed the null check.
			throw new NotImplementedException( $"INTERNAL INTEGRITY ERROR! This method is intentionally not implemented at this time and depends upon bi-directional " +
				$"{nameof( AutoMapper )} converters to be generated for the MessagePack-based " +
				$"serializer. See Alex for further guidance." );
		}
	}
}
