namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// WinHTTP Authentication Target
    /// </summary>
    public enum WinHttpAuthTarget
    {
        /// <summary>
        /// Selects whether credentials apply to the origin server or to the proxy.
        /// </summary>
        Server = 0,

        Proxy = 1
    }
}
