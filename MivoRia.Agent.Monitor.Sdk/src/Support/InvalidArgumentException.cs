/*
 * Signals a WebDriver "invalid argument" error with status 400 and records the offending argument
 * names.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace MivoRia.Agent.Monitor.Sdk.Support
{

// https://developer.mozilla.org/en-US/docs/Web/WebDriver/Errors
[Serializable]
public class InvalidArgumentException: WebDriverCommandException
{
  public InvalidArgumentException( string monitorName, params string[] argumentNames )
    : base( monitorName,
            400,
            "invalid argument",
            "one or more command arguments are malformed or invalid" )
  {
    // Joins the names with ", ", so ("a", "b", "c") becomes "a, b, c". Aggregate has no seed here,
    // so it throws InvalidOperationException when no names are passed.
    this.Data[ "arguments" ] = argumentNames.Aggregate( ( arg1_, arg2_ ) => arg1_ + ", " + arg2_ );
  }

  protected InvalidArgumentException( SerializationInfo info, StreamingContext context ) : base( info, context )
  { }
}

}
