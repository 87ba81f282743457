/*
 * Flag set for BGP push test data whose single option, ForceFullState, is bit 0.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableBgpPushTestDataFlags
    {
        None = 0b_0000,
        ForceFullState = 0b_0001,
    }
}
