/*
 * List filter choices numbered zero to three, with None as the default.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableGlimpseListFilter
    {
        None = 0,
        PageGroup = 1,
        Variation = 2,
        Location = 3
    }
}
