/*
 * RUM access scope: All = 0, the value of an unset field, and Site = 1.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableRumAccessRestrictType
    {
        All,
        Site
    }
}
