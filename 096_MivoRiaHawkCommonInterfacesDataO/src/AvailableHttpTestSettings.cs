/*
 * HTTP version choices numbered 0–4; None is 0 and therefore the default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableHttpTestSettings
    {
        None,
        EnforceHttp1,
        EnableHttp2,
        EnforceHttp3,
        EnableHttp3
    }
}
