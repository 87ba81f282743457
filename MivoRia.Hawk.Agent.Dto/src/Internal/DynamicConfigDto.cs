/*
 * Turns a non-empty byte payload into a read-only string dictionary in three steps: it
 * deserializes the payload into a synthetic node configuration entity, validates that entity, and
 * maps it with the injected entity mapper. Disassemble runs these steps in that order, so the
 * mapper only sees entities that passed validation. Serializer failures are rewrapped as
 * InvalidDataException and validator failures as ArgumentException, and each keeps the original
 * exception as InnerException.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators;
using MivoRia.Hawk.Agent.Dto.Interfaces;
using MivoRia.Hawk.Agent.Serializer.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Hawk.Agent.Dto.Internal
{
	/// <summary>
	/// Dynamic configuration dto.
	/// </summary>
	internal class DynamicConfigDto : IDynamicConfigDto
	{
		protected ISyntheticNodeConfigurationDataEntityMapper EntityMapper { get; }
		protected ISyntheticNodeConfigurationDataSerializer Serializer { get; }
		protected IValidator<ISyntheticNodeConfigurationData> Validator { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="MivoRia.Hawk.Agent.Dto.Internal.DynamicConfigDto"/> class.
		/// </summary>
		/// <param name="serializer">Serializer.</param>
		/// <param name="validator">Validator.</param>
		/// <param name="entityMapper">Entity mapper.</param>
		public DynamicConfigDto(ISyntheticNodeConfigurationDataSerializer serializer,
								IValidator<ISyntheticNodeConfigurationData> validator,
								ISyntheticNodeConfigurationDataEntityMapper entityMapper)
		{
			Serializer = serializer;
			Validator = validator;
			EntityMapper = entityMapper;
		}

		/// <summary>
		/// Disassemble the specified payload.
		/// </summary>
		/// <param name="payload">Payload.</param>
		public virtual IReadOnlyDictionary<string, string> Disassemble(byte[] payload)
		{
			if (payload == null)
			{
				throw new ArgumentNullException(nameof(payload));
			}

			// An empty array is rejected before the serializer is reached, so it raises
			// ArgumentOutOfRangeException rather than a wrapped deserialization error.
			if (payload.Length == 0)
			{
				throw new ArgumentOutOfRangeException(nameof(payload), "parameter cannot be an empty array");
			}

			var entity = DeserializeToEntityGraph(payload);

			// A failing validator ends Disassemble here, before MapEntity is called.
			ValidateEntity(entity);

			return EntityMapper.MapEntity(entity);
		}

		/// <summary>
		/// Deserializes to entity graph.
		/// </summary>
		/// <returns>The to entity graph.</returns>
		/// <param name="payload">Payload.</param>
		protected virtual ISyntheticNodeConfigurationData DeserializeToEntityGraph(byte[] payload)
		{
			ISyntheticNodeConfigurationData entity = null;
			try
			{
				entity = Serializer.Deserialize(payload);
			}
			catch (Exception e)
			{
				// Any exception type thrown by the serializer is caught, so callers only need to
				// handle InvalidDataException for this stage.
				throw new InvalidDataException("Problem with deserializing the MessagePack payload. See the InnerException property for specific details.", e);
			}
			return entity;
		}

		/// <summary>
		/// Validates the entity.
		/// </summary>
		/// <param name="entity">Entity.</param>
		protected virtual void ValidateEntity(ISyntheticNodeConfigurationData entity)
		{
			try
			{
				Validator.Validate(entity);
			}
			catch (Exception e)
			{
				// As with deserialization, every validator exception becomes an ArgumentException,
				// whatever its original type.
				throw new ArgumentException("Validation error occurred with the deserialized entity. See the InnerException property for specific details.", e);
			}
		}
	}
}
