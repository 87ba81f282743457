/*
 * Defines the abstract base for WebDriver command errors. Each subclass passes a status code and
 * an error string, which become Status and Error, while the monitor name goes into Data.
 * GetObjectData writes Error and Status, and the serialization constructor reads them back under
 * the same keys, so the two must change together.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace MivoRia.Agent.Monitor.Sdk.Support
{

[Serializable]
public abstract class WebDriverCommandException: ApplicationException
{
  public string Error { get; }

  public int Status { get; }

  public WebDriverCommandException( string monitorName, int status, string error, string message )
    : this( monitorName, status, error, message, null )
  { }

  public WebDriverCommandException( string monitorName, int status, string error, string message, Exception innerEx )
    : base( message, innerEx )
  {
    this.Status = status;
    this.Error = error;
    this.Data[ "monitorName" ] = monitorName;
  }

  public override void GetObjectData( SerializationInfo info, StreamingContext context )
  {
    base.GetObjectData( info, context );
    info.AddValue( "Error", this.Error );
    info.AddValue( "Status", this.Status );
  }

  protected WebDriverCommandException( SerializationInfo info, StreamingContext context ) : base( info, context )
  {
    // These keys must match those written in GetObjectData, because a missing key makes
    // deserialization throw.
    this.Error = info.GetString( "Error" );
    this.Status = info.GetInt32( "Status" );
  }
}

}
