namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Exceptions;

/// <summary>
/// A host name could not be resolved or is invalid; the message is the result error code.
/// </summary>
internal class DnsException : Exception
{
    public DnsException(string errorCode) : base(errorCode) { }
}

/// <summary>
/// A certificate could not be converted between PEM, PFX and X509 forms.
/// </summary>
internal class CertificateException : Exception
{
    public CertificateException(string message) : base(message) { }

    public CertificateException(string message, Exception innerException) : base(message, innerException) { }
}

/// <summary>
/// The CRL revocation check could not be completed; callers treat the certificate as not revoked.
/// </summary>
internal class CrlRevocationCheckException : Exception
{
    public CrlRevocationCheckException(string message, Exception innerException) : base(message, innerException) { }
}

/// <summary>
/// kinit/klist rejected the principal or its password.
/// </summary>
internal class KerberosAuthenticationException : Exception
{
    public KerberosAuthenticationException(string message) : base(message) { }
}

/// <summary>
/// The KDC could not be reached, or kinit did not finish in time.
/// </summary>
internal class KerberosConnectionException : Exception
{
    public KerberosConnectionException(string message) : base(message) { }
}

/// <summary>
/// The response headers of a step exceeded the policy limit.
/// </summary>
internal class TooManyBytesHeaderException : Exception
{
}

/// <summary>
/// The content downloaded for one request (step) exceeded the policy limit.
/// </summary>
internal class TooManyBytesRequestException : Exception
{
}

/// <summary>
/// The content downloaded for the whole test exceeded the policy limit.
/// </summary>
internal class TooManyBytesTestException : Exception
{
}
