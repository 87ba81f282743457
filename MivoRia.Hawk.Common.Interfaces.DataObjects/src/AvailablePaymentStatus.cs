/*
 * Lists account payment states numbered from Paid = 0 in order; TrialExpired (4) is marked
 * Obsolete, so any use of it draws a compiler warning.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePaymentStatus
    {
        Paid,
        Trial,
        Late,
        Overdue,
        [Obsolete("TrialExpired is deprecated")]
        TrialExpired,
        Internal,
        PaidTrial,
        Free,
        OutOfContract,
        LateContract
    }
}
