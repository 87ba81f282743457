/*
 * Signals a WebDriver "unknown error" with status 500 and carries the caller's message unchanged.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace MivoRia.Agent.Monitor.Sdk.Support
{

// https://developer.mozilla.org/en-US/docs/Web/WebDriver/Errors
[Serializable]
public class UnknownErrorException: WebDriverCommandException
{
  /// <summary>
  /// Adds no Data entry beyond the monitor name set by the base class.
  /// </summary>
  public UnknownErrorException( string monitorName, string message )
    : base( monitorName,
            500,
            "unknown error",
            message )
  {}

  protected UnknownErrorException( SerializationInfo info, StreamingContext context ) : base( info, context )
  { }
}

}
