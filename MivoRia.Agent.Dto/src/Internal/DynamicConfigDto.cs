/*
 * Turns a serialized configuration payload into a read-only dictionary of name/value pairs.
 * Disassemble checks the payload, deserializes it into a configuration entity graph, validates
 * that graph and passes it to the entity mapper, and each stage runs only if the one before it
 * succeeded. Failures in deserialization and validation are rethrown as InvalidDataException and
 * ArgumentException, with the original exception kept as InnerException. The constructor stores
 * its three collaborators without checking them, and the stage methods are virtual, so a subclass
 * can replace any single stage.
 */
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Validators;
using MivoRia.Agent.Serializer.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Agent.Dto.Internal
{
    internal class DynamicConfigDto : IDynamicConfigDto
    {
        #region API
        #endregion API

        #region Attributes
        #endregion Attributes

        #region Constructors
        public DynamicConfigDto(ISyntheticNodeConfigurationDataSerializer serializer, IValidator validator, ISyntheticNodeConfigurationDataEntityMapper entityMapper)
        {
            Serializer = serializer;
            Validator = validator;
            EntityMapper = entityMapper;
        }
        #endregion Constructors

        #region Properties and indexers
        protected ISyntheticNodeConfigurationDataEntityMapper EntityMapper { get; }
        protected ISyntheticNodeConfigurationDataSerializer Serializer { get; }
        protected IValidator Validator { get; }
        #endregion Properties and indexers

        #region Event handlers
        #endregion Event handlers

        #region Methods
        public virtual IReadOnlyDictionary<string, string> Disassemble(byte[] payload)
        {
            if (payload is null) throw new ArgumentNullException(nameof(payload));

            // A zero-length array is rejected here, so the serializer is never asked to read an
            // empty payload.
            if (payload.Length == 0) throw new ArgumentOutOfRangeException(nameof(payload), "parameter cannot be an empty array");

            var entityGraph = DeserializeToEntityGraph(payload);

            // Validation comes before mapping, so the mapper only ever receives an entity graph
            // that the validator accepted.
            ValidateEntity(entityGraph);

            var nameValuePairs = EntityMapper.MapEntity(entityGraph);

            return nameValuePairs;
        }

        protected virtual ISyntheticNodeConfigurationData DeserializeToEntityGraph(byte[] payload)
        {
            ISyntheticNodeConfigurationData entityGraph = null;

            try
            {
                entityGraph = Serializer.Deserialize(payload);
            }
            catch (Exception x)
            {
                // Every exception the serializer throws is wrapped in the same exception type, so
                // callers handle one exception type for any deserialization failure.
                throw new InvalidDataException("Problem with deserializing the MessagePack payload. See the InnerException property for specific details.", x);
            }

            return entityGraph;
        }

        protected virtual void ValidateEntity(ISyntheticNodeConfigurationData entity)
        {
            try
            {
                Validator.Validate(entity);
            }
            catch (Exception x)
            {
                // Callers can tell a validation failure from a deserialization failure by the
                // exception type alone, because this stage throws ArgumentException and the
                // previous stage throws InvalidDataException.
                throw new ArgumentException("Validation error occurred with the deserialized entity. See the InnerException property for specific details.", x);
            }
        }
        #endregion Methods
    }
}
