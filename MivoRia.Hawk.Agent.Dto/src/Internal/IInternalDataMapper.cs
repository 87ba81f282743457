/*
 * Declares mapping a synthetic node test into a base test entity.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Hawk.Agent.Dto.Internal
{
    interface IInternalDataMapper
    {
        IBaseTest MapData(ISyntheticNodeTest test);
    }
}
