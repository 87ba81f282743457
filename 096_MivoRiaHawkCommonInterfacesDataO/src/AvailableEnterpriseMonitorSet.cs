/*
 * Bit flags of monitor kinds; Http | FtpSsh combine to 0x14, and zero selects none.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableEnterpriseMonitorSet
    {
        Browser = 0x1,
        Emulated = 0x2,
        Http = 0x4,
        NetWork = 0x8,
        FtpSsh = 0x10
    }
}
