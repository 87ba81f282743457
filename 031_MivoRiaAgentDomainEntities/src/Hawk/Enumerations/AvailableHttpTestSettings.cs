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
        EnableHttp3 = 4
    }
}
