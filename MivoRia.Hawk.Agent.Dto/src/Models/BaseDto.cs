/*
 * Base for DTOs that deserialize a payload into TSrc with the injected serializer and pass the
 * result to the subclass's Convert to produce TDst. The validator is only stored for subclasses;
 * Disassemble itself performs no payload checks and no validation.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators;
using MivoRia.Hawk.Agent.Dto.Interfaces;
using MivoRia.Hawk.Agent.Serializer.Interfaces;
using System;

namespace MivoRia.Hawk.Agent.Dto.Models
{
    internal abstract class BaseDto<TSrc, TDst> : IDto<TDst>
    {
        protected ISerializer Serializer { get; }
        protected IValidator<ISyntheticNodeTest> Validator { get; }
        
        public BaseDto(ISerializer serializer, IValidator<ISyntheticNodeTest> validator)
        {
            Serializer = serializer;
            Validator = validator;
        }

        public TDst Disassemble(byte[] payload)
        {
            // The payload goes straight to the serializer, with no null or empty check and no
            // exception wrapping.
            TSrc testRawZipBo = Serializer.Deserialize<TSrc>(payload);
            return Convert(testRawZipBo);
        }

		protected abstract TDst Convert(TSrc test);
	}
}
