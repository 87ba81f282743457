// TestErrorException, taken from 050 Support/Support.cs (that file repeats the other 051 classes).
using System;
using System.Runtime.Serialization;

namespace MivoRia.Agent.Monitor.Sdk.Support
{

[Serializable]
public class TestErrorException: UnsupportedOperationException
{
  public string ErrorCode { get; }

  /// <summary>
  /// Message has the form "TestErrorException:code=details"; the error code is also kept separately
  /// for callers.
  /// </summary>
  public TestErrorException( string monitorName, string errorCode, string errorDetails )
    : base( monitorName, $"{nameof( TestErrorException )}:{errorCode}={errorDetails}" )
  {
    ErrorCode = errorCode;
  }

  protected TestErrorException( SerializationInfo info, StreamingContext context ) : base( info, context )
  {
  }
}

}
