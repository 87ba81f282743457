/*
 * Filter scopes with non-consecutive values; a stored 16 converts to Reseller.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableFilterType
    {
        None = 0,
        System = 5,
        Reseller = 16,
        Client = 17,
        Division = 18
    }
}
