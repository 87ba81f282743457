/*
 * Contract that turns a site's monitor type flags into a sequence of individual target flags.
 */
namespace MivoRia.Agent.Dto.Interfaces
{
    using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
    using System.Collections.Generic;

    public interface ITestMonitorTypeDiscriminatorBo
    {
        IEnumerable<AvailableMonitorTypeFlags> GetPrioritizedMonitorTypes(AvailableMonitorTypeFlags monitorFlags);
    }
}
