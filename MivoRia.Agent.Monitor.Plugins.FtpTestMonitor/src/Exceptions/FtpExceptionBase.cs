namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Exceptions
{
    /// <summary>
    /// FTP exception base
    /// </summary>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <seealso cref="System.ApplicationException" />
    internal abstract class FtpExceptionBase<TResult> : System.ApplicationException
    {
        public TResult IncrementalResult { get; }

        /// <summary>
        /// The message is always empty; details come from the inner exception and the partial
        /// result rather than from Message.
        /// </summary>
        protected FtpExceptionBase(TResult incrementalResult, System.Exception innerException) : base(string.Empty, innerException)
        {
            this.IncrementalResult = incrementalResult;
        }
    }
}
