/*
 * Byte-sized flag set choosing what a node captures: headers 1, response content 2 and certificate
 * 4; all three together make 7.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableSyntheticNodeCaptureDataFlags : byte
    {
        None                = 0,
        Headers             = 0b_0000_0001,
        ResponseContent     = 0b_0000_0010,
        Certficate          = 0b_0000_0100,
    }
}
