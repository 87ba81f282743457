/*
 * Defines the exception for a fatal failure in a plugin monitor. It records the monitor name in
 * the exception's Data dictionary and can carry a test id. Every public constructor chains to the
 * four-argument one, so the name and id are always stored the same way. Overloads without a test
 * id use TestId.Invalid, and overloads without a message or inner exception pass null.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Monitor.Sdk.Support
{
  [Serializable]
  public class FatalPluginMonitorException: ApplicationException
  {
    /// <summary>
    /// Holds TestId.Invalid when the exception was built without a test id.
    /// </summary>
    public TestId TestId { get; }


    public FatalPluginMonitorException( string monitorName, TestId testId, string message, Exception innerException )
      : base( message, innerException )
    {
      // The "monitorName" key is the same one WebDriverCommandException uses, so handlers can read
      // the name from either exception family.
      this.Data[ "monitorName" ] = monitorName;
      this.TestId = testId;
    }

    public FatalPluginMonitorException( string monitorName, string message )
      : this( monitorName, TestId.Invalid, message, null )
    { }

    public FatalPluginMonitorException( string monitorName, TestId testId, string message )
      : this( monitorName, testId, message, null )
    { }

    public FatalPluginMonitorException( string monitorName, TestId testId, Exception innerException )
      : this( monitorName, testId, null, innerException )
    { }

    public FatalPluginMonitorException( string monitorName, string message,
                                        Exception innerException )
      : this( monitorName, TestId.Invalid, message, innerException )
    { }

    protected FatalPluginMonitorException( SerializationInfo info, StreamingContext context )
      : base( info, context ) { }
  }
}
