/*
 * HTTP versions as ordinals, so Http2Dot0 stores 3, not 2.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableHttpVersion
    {
        None = 0,
        Http1Dot0 = 1,
        Http1Dot1 = 2,
        Http2Dot0 = 3
    }
}
