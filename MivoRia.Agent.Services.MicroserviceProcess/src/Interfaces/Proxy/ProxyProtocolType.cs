/*
 * Lists the protocols used as keys in the fixed proxy table: HTTP, HTTPS, FTP.
 */
namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy
{
  public enum ProxyProtocolType
  {
    Http,
    Https,
    Ftp
  }
}
