namespace MivoRia.Agent.Monitor.Sdk.Utilities
{
    /// <summary>
    /// The phases of a timed mail-server connect, as keys of the timings it reports.
    /// </summary>
    public enum MailKitTimeSpecs
    {
        DnsTime,
        ConnectTime,
        WaitTime
    }

    /// <summary>
    /// A result that may be missing: <see cref="HasResult"/> tells whether <see cref="Result"/>
    /// was set.
    /// </summary>
    public class OptionalOut<T>
    {
        public OptionalOut()
        {
        }

        public OptionalOut(T result)
        {
            Result = result;
            HasResult = true;
        }

        public T Result { get; }

        public bool HasResult { get; }
    }
}
