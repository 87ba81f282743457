/*
 * Flag set of reasons a response stopped; reasons combine, so
 * SystemLimitRecords|TopRecordsExceeded is 5.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableOrchestraResponseStopReason
    {
        None                = 0b_0000,
        SystemLimitRecords  = 0b_0001,
        SystemLimitBytes    = 0b_0010,
        TopRecordsExceeded  = 0b_0100,
        TopDimensionsExceeded = 0b_1000
    }
}
