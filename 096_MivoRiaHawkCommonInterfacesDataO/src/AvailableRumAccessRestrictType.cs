/*
 * Restriction scope: All is 0 and therefore the default, and Site is 1.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableRumAccessRestrictType
    {
        All = 0,
        Site = 1
    }
}
