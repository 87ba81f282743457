/*
 * Port numbers for requests: Default is 0, Http is 80 and Https is 443, the standard TCP ports for
 * these schemes.
 */
namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// Win HttpRoutes
    ///     See
    ///     https://learn.microsoft.com/en-us/windows/win32/winhttp/default-port-values
    ///     http://en.wikipedia.org/wiki/List_of_TCP_and_UDP_port_numbers
    /// </summary>
    public enum WinHttpServerPort
    {
        Default = 0,
        Http = 80,
        Https = 443,
    }
}
