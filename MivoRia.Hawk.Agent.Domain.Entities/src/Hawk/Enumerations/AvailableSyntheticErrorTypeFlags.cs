/*
 * Synthetic error kinds as bits 0 to 11, so one value can record several; for example, DNS |
 * Timeout is 1 | 32 = 33, and None is zero.
 */
using System;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    [Flags]
    public enum AvailableSyntheticErrorTypeFlags
    {
        None = 0,
        DNS = 1 << 0,
        Connection = 1 << 1,
        SSL = 1 << 2,
        NoResponse = 1 << 3,
        Response = 1 << 4,
        Timeout = 1 << 5,
        SystemLimit = 1 << 6,
        Transaction = 1 << 7,
        Content = 1 << 8,
        Other = 1 << 9,
        ScriptFailure = 1 << 10,
        ChildRequestFailure = 1 << 11
    }
}
