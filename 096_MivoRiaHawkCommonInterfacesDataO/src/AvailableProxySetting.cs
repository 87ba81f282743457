/*
 * Proxy setting where Enabled is 0, so the default value means Enabled.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableProxySetting
    {
        Enabled = 0,
        Disabled = 1,
    }
}
