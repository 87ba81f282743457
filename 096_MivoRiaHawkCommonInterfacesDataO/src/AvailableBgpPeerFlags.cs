/*
 * Flag set where IPv4|IPv6 is 3, and Standard and Basic take bits 2 and 3.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableBgpPeerFlags
    {
        None = 0b0000,
        IPv4 = 0b0001,
        IPv6 = 0b0010,
        Standard = 0b0100,
        Basic = 0b1000
    }
}
