/*
 * Web and Mobile as bits, so 3 means both.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableGlimpseSiteTypeBitFlags
    {
        Web = 1,
        Mobile = 2
    }
}
