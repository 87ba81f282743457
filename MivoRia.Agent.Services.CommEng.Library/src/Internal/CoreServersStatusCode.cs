namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    /// <summary>
    /// Invalid is 0, so an uninitialized status reads as Invalid, never as Valid.
    /// </summary>
    internal enum CoreServersStatusCode
    {
        Invalid = 0,
        Valid = 1,

        /// <summary>
        /// HTTP request wasn't successful, but retries are considered pointless.
        /// Means that worker should "escalate" to Files instead, using primary server.
        /// </summary>
        InvalidDoNotRetry = 2
    }
}
