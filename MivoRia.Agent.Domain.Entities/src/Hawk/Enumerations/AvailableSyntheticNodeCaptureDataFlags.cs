/*
 * Byte-sized bit flags naming which response data to capture; all three together give 7.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    [Flags]
    public enum AvailableSyntheticNodeCaptureDataFlags : byte
    {
        None = 0,
        Headers = 1,
        ResponseContent = 2,
        Certficate = 4
    }
}
