/*
 * Agent kinds numbered from one; no member has zero, so the default value matches none of them.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableEnterpriseAgentType
    {
        MiniComputer = 1,
        VirtualAppliance = 2,
        RackServerM = 3,
        RackServerL = 4,
        LinuxRpm = 5
    }
}
