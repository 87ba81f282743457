using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    
    /// <summary>
    /// Maps normalized int-keyed dictionaries onto entities using the core profile and the shared
    /// converters; only that direction works.
    /// </summary>
    internal class CoreEntityDataMapper : ICoreDataMapper
    {
        /// <summary>
        /// The factory used for creating instances of entities which are typically mutable (but
        /// served as immutable outside of the serializer.
        /// </summary>
        private IDtoEntityFactory _factory;
        
        /// <summary>
        /// The AutoMapper configuration setup for this mapper type.
        /// </summary>
        private MapperConfiguration _mapperConfig;
        
        /// <summary>
        /// The AutoMapper mapping engine.
        /// </summary>
        private IMapper _mapper;
        
        /// <summary>
        /// Initializes a new <see cref="CoreEntityDataMapper" /> instance for instantiating mappings
        /// via AutoMapper.
        /// </summary>
        /// <param name="factory">
        /// The DTO instance factory responsible for vending new entity instances.
        /// </param>
        public CoreEntityDataMapper(IDtoEntityFactory factory)
        {
            // The factory must be stored before the configuration is built, because the service
            // constructor lambda reads it when converters are created.
            _factory = factory;
            // One configuration is built for each mapper instance, and every mapping made through
            // _mapper shares it.
            _mapperConfig = new MapperConfiguration(cfg_ =>
            {
                // Add the profiles for standard defined bi-directional conversions.
                cfg_.AddProfile<CoreEntityDataMapperProfile>();
                
                // Add the profiles for predefined converters (commonly types such as strings and numerics).
                cfg_.AddProfile<PreDefinedConvertersProfile>();

                // Create the global DI for MapperConfiguration. This will be shared among all mapping
                // engines.
                //
                // Note: Do not localize this setup in the event that the other mappers would be initialized. This is
                // memory inefficient at best.
                cfg_.ConstructServicesUsing(type_ => _factory.Create(type_));
            });
            
            // Get the instance of the mapper to use.
            _mapper = _mapperConfig.CreateMapper();
        }
        
        /// <summary>
        /// Maps data from a dictionary into the target entity type.
        /// </summary>
        /// <param name="sourceData">
        /// The source data to map into the entity.
        /// </param>
        /// <typeparam name="T">
        /// The expected type to initialize.
        /// </typeparam>
        /// <returns></returns>
        public T MapData<T> (IReadOnlyDictionary<int, object> sourceData)
        {
            // Parameter validation.
            if (sourceData == null)
                throw new ArgumentNullException("sourceData should not be null.");
            // An empty dictionary is rejected so that mapping never yields an entity with every
            // member unset.
            if(sourceData.Count() == 0)
                throw new ArgumentOutOfRangeException("sourceData should not be empty.");

            // Converters that need constructor arguments are created through the factory
            // registered above.
            return _mapper.Map<T>(sourceData);
        }
        
        /// <summary>
        /// Maps a source data entity into its collection of property data.
        /// </summary>
        /// <param name="entity">
        /// The entity map into the collection of property data.
        /// </param>
        /// <typeparam name="T">
        /// The expected type being mapped from.
        /// </typeparam>
        /// <returns></returns>
        public IReadOnlyDictionary<int, object> MapData<T> (T entity)
        {
            // A null entity still gets ArgumentNullException before the general not-implemented
            // exception.
            if (entity == null)
                throw new ArgumentNullException("entity");

            throw new NotImplementedException("INTERNAL INTEGRITY ERROR! This method is intentionally not implemented at this time " +
                                              "and depends upon bi-directional AutoMapper converters to be generated for the MessagePack-based serializer. " +
                                              "See Morgan for further guidance.");
        }
    }
}
