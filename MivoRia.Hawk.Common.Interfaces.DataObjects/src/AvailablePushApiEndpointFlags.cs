/*
 * Endpoint options are powers of two, so they combine with bitwise OR; for example 4 | 16 = 20
 * sets UseCompressionGzip and UseJsonNewline.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailablePushApiEndpointFlags
    {
        None = 0,
        AttachDataAlerts = 1,
        DivisionLevel = 2,
        UseCompressionGzip = 4,
        UseActiveFtp = 8,
        UseJsonNewline = 16,
    }
}
