using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    
    /// <summary>
    /// Builds an application-type-versions entity from a normalized int-keyed map: key 0 is Version
    /// and key 1 is DictionaryVersionTypeConfig.
    /// </summary>
    public class SyntheticNodeConfigurationApplicationTypeVersionsDataConverter
        : ITypeConverter<object, ISyntheticNodeConfigurationApplicationTypeVersionsData>
    {
        /// <summary>
        /// Supplies the destination instance when AutoMapper does not pass one in.
        /// </summary>
        protected IDtoEntityFactory Factory { get; }
        
        /// <summary>
        /// Created by AutoMapper through the configured service constructor, which supplies the
        /// factory.
        /// </summary>
        public SyntheticNodeConfigurationApplicationTypeVersionsDataConverter(IDtoEntityFactory factory)
        {
            // The factory is kept so that Convert can create a destination when none is given.
            Factory = factory;
        }

        /// <summary>
        /// Throws InvalidCastException if src is not an int-keyed dictionary, or if the factory
        /// instance does not implement the mutable interface.
        /// </summary>
        public ISyntheticNodeConfigurationApplicationTypeVersionsData Convert(
            object src, ISyntheticNodeConfigurationApplicationTypeVersionsData dst, ResolutionContext context
        )
        {
            // Cast the source into a dictionary of integer based indexes, linking to the public model of the interface.
            IDictionary<int, object> data = (IDictionary<int, object>) src;
            
            // Initialize a new destination instance.
            if(dst == null)
                dst = Factory.Create<ISyntheticNodeConfigurationApplicationTypeVersionsData>();

            // Store using mutable instance.
            ISyntheticNodeConfigurationApplicationTypeVersionsDataMutable mutableEntity =
                ((ISyntheticNodeConfigurationApplicationTypeVersionsDataMutable) dst);
            
            //------------------------------------------------------------------
            // DictionaryVersionTypeConfig
            if(data.TryGetValue(1, out object dictionaryVersionTypeConfig_Obj))
            {
                // The handler below sets this flag, so the generic map call further down runs only
                // for shapes that handler does not cover.
                bool handled = false;
             
                #region DictionaryVersionTypeConfig - Specific Type Case Handlers
                // The handler always marks the value as handled, so the generic fallback below is
                // reached only when the handler is removed.
                InternalMapDictionaryVersionTypeConfig(context, mutableEntity, dictionaryVersionTypeConfig_Obj, ref handled);
                #endregion DictionaryVersionTypeConfig - Specific Type Case Handlers
                    
                // Map a missing key to nothing: absent keys leave the property at its factory
                // default.
                if(!handled)
                    mutableEntity.DictionaryVersionTypeConfig = context.Mapper.Map<System.Collections.Generic.Dictionary<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableApplicationVersionType, System.Collections.Generic.List<System.String>>>(dictionaryVersionTypeConfig_Obj);

            }
            
            //------------------------------------------------------------------
            // Version
            if(data.TryGetValue(0, out object version_Obj))
            {
                // Version has no special handlers, so it always goes through the byte converter.
                bool handled = false;
             
                #region Version - Specific Type Case Handlers
                #endregion Version - Specific Type Case Handlers
                    
                // Version is stored as a byte, and the byte converter narrows whatever integer
                // width was decoded.
                if(!handled)
                    mutableEntity.Version = context.Mapper.Map<System.Byte>(version_Obj);

            }
            
            
            
            // The instance returned is the one that was passed in or created, now filled in
            // through its mutable interface.
            return dst;
        }
        
        /// <summary>
        /// Converts the several shapes the version-type map can take after decoding into
        /// Dictionary&lt;AvailableApplicationVersionType, List&lt;string&gt;&gt;.
        /// </summary>
        private void InternalMapDictionaryVersionTypeConfig(ResolutionContext context, 
            ISyntheticNodeConfigurationApplicationTypeVersionsDataMutable mutableEntity, object valueObj, ref bool isHandled
        )
        {
            // A null value also counts as handled, so the property stays unset instead of being
            // mapped from null.
            isHandled = true;    // Assume that we are handling it until it doesn't match another criteria.
            // Supported shapes are a flat key/value array, a typed dictionary, an object-keyed
            // dictionary or an int-keyed dictionary; anything else throws.
            if(valueObj != null)
            {
                // If valueObj is an array of object of even length assume a serialized list.
                if (valueObj is object[] arrayEntities)
                {
                    // Setup a dictionary from the values provided.
                    if((arrayEntities.Length % 2) > 0)
                        throw new InvalidOperationException($"INTERNAL INTEGRITY FAILURE: The deserialized object array {nameof(valueObj)} " +
                                                            $"for the {nameof(ISyntheticNodeConfigurationApplicationTypeVersionsData)}" +
                                                            $".{nameof(ISyntheticNodeConfigurationApplicationTypeVersionsData.DictionaryVersionTypeConfig)} is in incorrect format " +
                                                            $"({arrayEntities.Length}). It needs to contain a list of key-value pairs.");
                    
                    // Pairs are read as key, value, key, value, so [k0, v0, k1, v1] gives {k0: v0,
                    // k1: v1}; a repeated key throws from Add.
                    IDictionary<object, object> data = new Dictionary<object, object>();
                    // Even length is checked above, so idx + 1 always stays in range.
                    for(int idx = 0; idx < arrayEntities.Length; idx+=2)
                    {
                        // Keys stay as untyped objects here; the dictionary converter turns them
                        // into the enum.
                        data.Add(arrayEntities[idx], arrayEntities[idx + 1]);
                    }

                    mutableEntity.DictionaryVersionTypeConfig = context.Mapper.Map<
                        Dictionary<AvailableApplicationVersionType, List<string>>>(data);
                }
                
                // If valueObj is a dictionary of type <AvailableApplicationVersionType, List<string>> assume a serialized dictionary.
                else if (valueObj is Dictionary<AvailableApplicationVersionType, List<string>> dictEntities)
                {
                    // This is already the target type, but it still goes through the mapper so the
                    // result is a mapped copy.
                    mutableEntity.DictionaryVersionTypeConfig = context.Mapper.Map<Dictionary<AvailableApplicationVersionType, List<string>>>(valueObj);
                }
                
                // If valueObj is a dictionary of type <object, object> assume an untyped serialized dictionary.
                else if (valueObj is Dictionary<object, object> dictObjEntities)
                {
                    // Object keys are converted to the enum by the dictionary converter.
                    mutableEntity.DictionaryVersionTypeConfig = context.Mapper.Map<Dictionary<AvailableApplicationVersionType, List<string>>>(valueObj);
                }

                // If valueObj is a dictionary of type <int, object> assume a partially serialized dictionary.
                // Partially serialized meaning the dictionary never unmapped from the DTO which is in <int, bytes> format.
                else if (valueObj is Dictionary<int, object> dictIntObjEntities)
                {
                    // Int keys are narrowed to byte before the enum cast, so a key above 255 wraps
                    // around; for example, 257 becomes 1.
                    Dictionary<AvailableApplicationVersionType, object> convertedDictData = new Dictionary<AvailableApplicationVersionType, object>();
                    
                    // The converted data is a dictionary which should be treated as <key, object[]>.
                    // In this case the object[] is a serialized List<string> object.
                    foreach(KeyValuePair<int, object> kvp in dictIntObjEntities)
                    {
                        // Assigning through the indexer means a later key that narrows to the same
                        // enum value overwrites the earlier one.
                        convertedDictData[
                            ((MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableApplicationVersionType) (byte) kvp.Key)
                        ] = kvp.Value;
                    }

                    // The values are still untyped arrays; the mapper converts them to
                    // List<string>.
                    mutableEntity.DictionaryVersionTypeConfig = context.Mapper.Map<
                        Dictionary<AvailableApplicationVersionType, List<string>>>(convertedDictData);
                }
                else
                {
                    // Unknown shapes fail loudly, and the message includes the actual runtime
                    // type.
                    throw new InvalidOperationException(
                        "INTERNAL INTEGRITY FAILURE! The deserialized object valueObj for the "+
                        $"{nameof(ISyntheticNodeConfigurationApplicationTypeVersionsData)}.{nameof(ISyntheticNodeConfigurationApplicationTypeVersionsData.DictionaryVersionTypeConfig)} is in an incompatible format "+
                        $"({valueObj.GetType()}).");
                }
            }
        }
        
    }
}
