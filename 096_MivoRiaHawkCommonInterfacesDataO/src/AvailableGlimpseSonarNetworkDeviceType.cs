/*
 * Network device kinds stored in a byte, from None to VPN at three.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableGlimpseSonarNetworkDeviceType : byte
    {
        None = 0,
        Custom = 1,
        Proxy = 2,
        VPN = 3
    }
}
