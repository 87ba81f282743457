/*
 * Bit flags for the error categories of a synthetic test, each a power of two so several combine,
 * such as DNS|Timeout = 33.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    [Flags]
    public enum AvailableSyntheticErrorTypeFlags : int
    {
        None = 0,
        DNS = 1,
        Connection = 2,
        SSL = 4,
        NoResponse = 8,
        Response = 16,
        Timeout = 32,
        SystemLimit = 64,
        Transaction = 128,
        Content = 256,
        Other = 512,
        ScriptFailure = 1024,
        ChildRequestFailure = 2048
    }
}
