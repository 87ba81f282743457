// ScriptUnresolvedPromisesException, taken from 050 Support/Support.cs (that file repeats the other 051 classes).
using System;
using System.Runtime.Serialization;

namespace MivoRia.Agent.Monitor.Sdk.Support
{

[Serializable]
public class ScriptUnresolvedPromisesException: WebDriverCommandException
{
  /// <summary>
  /// The status is always 500 with the same error and message text; only the monitor name varies.
  /// </summary>
  public ScriptUnresolvedPromisesException( string monitorName )
    : base( monitorName, 500, "session not available.", "One or more promises were unfulfilled. Await keywords may be missing." )
  {
  }

  protected ScriptUnresolvedPromisesException( SerializationInfo info, StreamingContext context ) : base( info, context )
  {
  }
}

}
