namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// WinHttp Access Type
    /// </summary>
    public enum WinHttpAccessType
    {
        /// <summary>
        /// Values match the native WinHTTP access-type constants, so they can be passed straight to
        /// the native API; 2 is not used.
        /// </summary>
        DefaultProxy = 0,

        NoProxy = 1,

        NamedProxy = 3,

        AutomaticProxy = 4
    }
}
