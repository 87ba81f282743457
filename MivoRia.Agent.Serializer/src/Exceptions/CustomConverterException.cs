namespace MivoRia.Agent.Serializer.Exceptions;

/// <summary>
///     The exception the issue happen when convert
/// </summary>
/// <seealso cref="ApplicationException" />
public class CustomConverterException : ApplicationException
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="CustomConverterException" /> class.
    /// </summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public CustomConverterException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
