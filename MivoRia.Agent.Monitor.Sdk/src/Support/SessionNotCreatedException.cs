/*
 * Signals a WebDriver "session not created" error with status 500 and passes the caller's message
 * on unchanged.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace MivoRia.Agent.Monitor.Sdk.Support
{

// https://developer.mozilla.org/en-US/docs/Web/WebDriver/Errors
[Serializable]
public class SessionNotCreatedException: WebDriverCommandException
{
  /// <summary>
  /// Adds no Data entry, so only the monitor name set by the base constructor is recorded.
  /// </summary>
  public SessionNotCreatedException( string monitorName, string message )
    : base( monitorName,
            500,
            "session not created",
            message )
  {}

  protected SessionNotCreatedException( SerializationInfo info, StreamingContext context ) : base( info, context )
  { }
}

}
