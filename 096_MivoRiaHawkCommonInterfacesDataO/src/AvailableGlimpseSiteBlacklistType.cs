/*
 * Blacklist kinds: None at zero and UserAgent at one.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableGlimpseSiteBlacklistType
    {
        None = 0,
        UserAgent = 1
    }
}
