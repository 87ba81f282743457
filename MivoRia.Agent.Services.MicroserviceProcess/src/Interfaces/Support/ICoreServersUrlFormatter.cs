/*
 * Defines how a host or base URL and a path are combined into an endpoint base Uri.
 */
using System;
using MivoRia.Agent.Services.MicroserviceProcess.Extensions;

namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Support
{
  public interface ICoreServersUrlFormatter
  {
    Uri MakeEndpointBaseUrl( string hostOrBaseUrl, string path );
  }
}
