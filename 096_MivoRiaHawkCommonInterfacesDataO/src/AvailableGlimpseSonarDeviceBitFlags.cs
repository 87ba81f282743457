/*
 * Flags type whose only member is None, value zero.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableGlimpseSonarDeviceBitFlags
    {
        None = 0
    }
}
