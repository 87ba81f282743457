/*
 * Enabled is 0, so an unset field reads as Enabled.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableProxySetting
    {
        Enabled,
        Disabled
    }
}
