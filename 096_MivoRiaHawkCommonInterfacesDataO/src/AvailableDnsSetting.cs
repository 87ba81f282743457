/*
 * Two DNS choices stored as integers, with zero for DefaultDHCP.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableDnsSetting
    {
        DefaultDHCP = 0,
        Override = 1
    }
}
