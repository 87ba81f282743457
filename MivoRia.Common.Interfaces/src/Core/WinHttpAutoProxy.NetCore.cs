namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// WinHTTP Auto Proxy
    /// </summary>
    public enum WinHttpAutoProxy
    {
        /// <summary>
        /// Bit values that can be combined, for example AutoDetect | ConfigUrl = 3, although the
        /// enum carries no Flags attribute.
        /// </summary>
        AutoDetect = 1,

        /// <summary>
        /// indicates that the autoconfiguration URL is being used
        /// </summary>
        ConfigUrl = 2
    }
}
