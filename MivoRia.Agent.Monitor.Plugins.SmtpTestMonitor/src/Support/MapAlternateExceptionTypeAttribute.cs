using System;

namespace MivoRia.Agent.Monitor.Domain.Attributes
{
    /// <summary>
    /// Declares on a class that an exception of one type escaping it stands for another exception
    /// type with the given result error code.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    internal sealed class MapAlternateExceptionTypeAttribute : Attribute
    {
        public MapAlternateExceptionTypeAttribute(Type exceptionType, Type alternateExceptionType, string errorCode)
        {
            ExceptionType = exceptionType ?? throw new ArgumentNullException(nameof(exceptionType));
            AlternateExceptionType = alternateExceptionType ?? throw new ArgumentNullException(nameof(alternateExceptionType));
            ErrorCode = errorCode;
        }

        public Type ExceptionType { get; }

        public Type AlternateExceptionType { get; }

        public string ErrorCode { get; }
    }

    /// <summary>
    /// A test operation failed; <see cref="ErrorCode"/> is the result error code it reports.
    /// </summary>
    internal class TestOperationException : Exception
    {
        public TestOperationException(string errorCode, string message, Exception innerException = null)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }
}
