namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// EnforceHttp3 (3) and EnableHttp3 (4) are separate values and not combinable bits.
    /// </summary>
    public enum AvailableHttpTestSettings
    {
        None = 0,
        EnforceHttp1 = 1,
        EnableHttp2 = 2,
        EnforceHttp3 = 3,
        EnableHttp3 = 4,
        // HTTP/1.0, which 076's capabilities read; the Hawk settings have no value for it
        http10 = 5
    }
}
