/*
 * User agent detail categories numbered zero to four, with None as the default.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableGlimpseUserAgentDetailCategory
    {
        None = 0,
        Browser = 1,
        OS = 2,
        MobileDevice = 3,
        MobileBrand = 4
    }
}
