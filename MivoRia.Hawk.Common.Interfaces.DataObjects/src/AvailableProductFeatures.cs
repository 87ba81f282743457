/*
 * Features combine as bits of a 64-bit mask. Bit 0 is never used, the division options take bits 2
 * to 5, and EnforceAllocations stands alone far above them.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableProductFeatures : Int64
    {
        None = 0,
        TestDataWebhookEnabled = 1L << 1,

        #region Per Division Configuration
        DisableCaptureSnapshotFilmStrip = 1L << 2,
        DisableCaptureSnapshotFinal = 1L << 3,
        DisableCaptureHeaders = 1L << 4,
        DisableCaptureResponseContent = 1L << 5,
        #endregion

        EnforceAllocations = 9007199254740992L, // 1L << 53
    }
}
