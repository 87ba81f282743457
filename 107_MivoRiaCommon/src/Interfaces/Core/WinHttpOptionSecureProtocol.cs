/*
 * Single-bit protocol values; All ORs all five: 8+32+128+512+2048 = 2728.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public enum WinHttpOptionSecureProtocol
    {
        Ssl2 = 8,
        Ssl3 = 32,
        Tls1 = 128,
        Tls1_1 = 512,
        Tls1_2 = 2048,

        All = Ssl2 | Ssl3 | Tls1 | Tls1_1 | Tls1_2,
    }
}
