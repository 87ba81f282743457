/*
 * DNS query option flags stored in a uint. Standard is zero and means no option is set. Each other
 * named value is one bit, so options combine with bitwise OR. The type has no Flags attribute, so
 * a combined value prints as a number.
 */
namespace MivoRia.Hawk.Synthetic.Library
{
    public enum DnsApiQueryOptions : uint
    {
        Standard = 0x00000000,
        AcceptTruncatedResponse = 0x00000001,
        UseTcpOnly = 0x00000002,
        NoRecursion = 0x00000004,
        BypassCache = 0x00000008,
        NoWireQuery = 0x00000010,
        NoLocalName = 0x00000020,
        NoHostsFile = 0x00000040,
        NoNetBT = 0x00000080,
        WireOnly = 0x00000100,
        ReturnMessage = 0x00000200,
        MulticastOnly = 0x00000400,
        NoMulticast = 0x00000800,
        TreatAsFqdn = 0x00001000,
        DoNotResetTimeToLiveValues = 0x00100000,
        /// <summary>
        /// Reserved covers the top eight bits, above every named option.
        /// </summary>
        Reserved = 0xff000000,
    }
}
