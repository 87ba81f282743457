/*
 * Declares turning a raw byte payload into a value of type T.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Hawk.Agent.Serializer;

namespace MivoRia.Hawk.Agent.Dto.Interfaces
{
    public interface IDto<T>
    {
		T Disassemble(byte[] payload);
	}
}
