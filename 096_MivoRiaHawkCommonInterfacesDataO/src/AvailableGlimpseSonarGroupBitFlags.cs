/*
 * Group flags in an int; AutoActivationDisabled is 0x1, None is zero.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableGlimpseSonarGroupBitFlags : int
    {
        None = 0,
        AutoActivationDisabled = 0x1
    }
}
