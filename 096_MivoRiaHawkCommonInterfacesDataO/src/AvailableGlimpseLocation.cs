/*
 * Location levels numbered from Continent at one to City at four, with None at zero.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableGlimpseLocation
    {
        None = 0,
        Continent = 1,
        Country = 2,
        Region = 3,
        City = 4
    }
}
