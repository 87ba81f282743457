/*
 * HTTP verbs for a test; 0 to 6 match WinHttpMethod's Get through Trace, so casting between the
 * two keeps the verb.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableTestHttpMethod
    {
        Get = 0x00000000,
        Post = 0x00000001,
        Head = 0x00000002,
        Delete = 0x00000003,
        Options = 0x00000004,
        Put = 0x00000005,
        Trace = 0x00000006,
    }
}
