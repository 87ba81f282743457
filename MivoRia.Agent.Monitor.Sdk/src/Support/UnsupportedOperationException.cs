/*
 * Signals a WebDriver "unsupported operation" error with status 500 and carries the caller's
 * message unchanged.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace MivoRia.Agent.Monitor.Sdk.Support
{

// https://developer.mozilla.org/en-US/docs/Web/WebDriver/Errors
[Serializable]
public class UnsupportedOperationException: WebDriverCommandException
{
  /// <summary>
  /// Adds no Data entry beyond the monitor name stored by the base constructor.
  /// </summary>
  public UnsupportedOperationException( string monitorName, string message )
    : base( monitorName,
            500,
            "unsupported operation",
            message )
  {}

  protected UnsupportedOperationException( SerializationInfo info, StreamingContext context ) : base( info, context )
  { }
}

}
