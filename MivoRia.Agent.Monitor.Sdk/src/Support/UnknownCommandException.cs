/*
 * Signals a WebDriver "unknown command" error with status 404 for a command that the test monitor
 * does not implement.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace MivoRia.Agent.Monitor.Sdk.Support
{

// https://developer.mozilla.org/en-US/docs/Web/WebDriver/Errors

[Serializable]
public class UnknownCommandException: WebDriverCommandException
{
  public UnknownCommandException( string monitorName, string commandName )
    : base( monitorName,
            404,
            "unknown command",
            $"command \"{commandName}\" not implemented by the test monitor" )
  {
    // Keeps the bare command name under "command", apart from the formatted message.
    this.Data[ "command" ] = commandName;
  }

  protected UnknownCommandException( SerializationInfo info, StreamingContext context ) : base( info, context )
  { }
}

}
