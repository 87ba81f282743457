/*
 * Update option flags stored in a uint. SecurityUseDefault is zero, and each other named value is
 * a single bit, so options combine with bitwise OR.
 */
namespace MivoRia.Hawk.Synthetic.Library
{
    public enum DnsApiUpdateOption : uint
    {
        SecurityUseDefault = 0x00000000,
        SecurityOff = 0x00000010,
        SecurityOn = 0x00000020,
        SecurityOnly = 0x00000100,
        CacheSecurityContext = 0x00000200,
        TestUseLocalSystemAccount = 0x00000400,
        ForceSecurityNegotiation = 0x00000800,
        TryAllMasterServers = 0x00001000,
        SkipNoUpdateAdapters = 0x00002000,
        RemoteServer = 0x00004000,
        /// <summary>
        /// Reserved is the upper sixteen bits, above every named option.
        /// </summary>
        Reserved = 0xffff0000
    }
}
