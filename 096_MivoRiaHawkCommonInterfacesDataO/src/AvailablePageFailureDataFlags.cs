/*
 * Bit flags naming extra page-failure data; only bit 0, ScreenshotCapture, is defined.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailablePageFailureDataFlags
    {
        None              = 0x00000000,
        ScreenshotCapture = 0x00000001,
    }
}
