/*
 * Extends IWebProxy with a CredentialsChanged event that subscribers can observe.
 */
using System;
using System.Net;

namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy
{
  public interface IWebProxyNotifyCredentialChanged : IWebProxy
  {
    event EventHandler CredentialsChanged;
  }
}
