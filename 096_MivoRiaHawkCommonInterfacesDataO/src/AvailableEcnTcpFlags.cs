/*
 * TCP header flag bits in header order, from FIN at bit 0 to CWR at bit 7, with AccurateEcn as a
 * ninth bit worth 256; no member has the value 0.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableEcnTcpFlags
    {
        Fin = 0b_00000001,
        Syn = 0b_00000010,
        Reset = 0b_00000100,
        Push = 0b_00001000,
        Acknowledgement = 0b_00010000,
        Urgent = 0b_00100000,
        EcnEcho = 0b_01000000,
        CongestionWindowReduced = 0b_10000000,

        AccurateEcn = 0b_00000001_00000000
    }
}
