/*
 * Kinds of version choice. No member is zero, so a default value matches none of them.
 */
using System;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableApplicationVersionType : Byte
    {
        Stable = 1,
        Preview = 2,
        Specific = 3
    }
}
