/*
 * Declares getting an empty mutable test for a monitor type flag and group number.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Hawk.Agent.Dto.Interfaces
{
    public interface IInternalTestFactory
    {
        IBaseTestMutable GetEmptyInternalTest(AvailableMonitorTypeFlags test, int groupNumber);
    }
}
