/*
 * Exception for a failed child-process wait, with the usual constructors plus one that takes a
 * native error code, stores it and writes it into the message.
 */
namespace MivoRia.Agent.Diagnostics.CpuUsageProbe.Exceptions;

/// <summary>
/// Indicates that waiting for a child process failed.
/// </summary>
public sealed class ChildProcessWaitException : Exception
{
    public ChildProcessWaitException()
    {
    }

    public ChildProcessWaitException(string message)
        : base(message)
    {
    }

    public ChildProcessWaitException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public ChildProcessWaitException(int nativeErrorCode)
        : base($"Unable to wait for the child process. " +
              $"Native error code: {nativeErrorCode}.")
    {
        NativeErrorCode = nativeErrorCode;
    }

    /// <summary>
    /// Zero unless the error-code constructor was used.
    /// </summary>
    public int NativeErrorCode { get; }
}
