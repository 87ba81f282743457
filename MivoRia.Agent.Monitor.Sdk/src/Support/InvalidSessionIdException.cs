/*
 * Signals a WebDriver "invalid session id" error with status 404 for a session id that is not
 * active or does not exist.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using MivoRia.Agent.Monitor.Sdk.DataTypes;

namespace MivoRia.Agent.Monitor.Sdk.Support
{

// https://developer.mozilla.org/en-US/docs/Web/WebDriver/Errors
[Serializable]
public class InvalidSessionIdException: WebDriverCommandException
{
  public InvalidSessionIdException( string monitorName, WebDriverSessionId sessionId )
    : base( monitorName,
            404,
            "invalid session id",
            $"session id \"{sessionId}\" is not active or does not exist" )
  {
    // Stores the id's string form under "sessionId", which is the same text shown in the message.
    this.Data[ "sessionId" ] = sessionId.ToString();
  }

  protected InvalidSessionIdException( SerializationInfo info, StreamingContext context ) : base( info, context )
  { }
}

}
