/*
 * Event duration states stored in a byte, from None at zero to Finish at six.
 */
using System.ComponentModel.DataAnnotations;
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableGlimpseEventDurationStatus : byte
    {
        None = 0,
        Start = 1,
        Continue = 2,
        Pause = 3,
        Resume = 4,
        Cancel = 5,
        Finish = 6
    }
}
