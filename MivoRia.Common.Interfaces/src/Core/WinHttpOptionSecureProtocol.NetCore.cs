/*
 * Protocol bits. All is their OR: 0x8 | 0x20 | 0x80 | 0x200 | 0x800 = 0xAA8.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public enum WinHttpOptionSecureProtocol
    {
        Ssl2 = 0x00000008,

        Ssl3 = 0x00000020,

        Tls1 = 0x00000080,

        Tls1_1 = 0x00000200,

        Tls1_2 = 0x00000800,

        All = Ssl2 | Ssl3 | Tls1 | Tls1_1 | Tls1_2
    }
}
