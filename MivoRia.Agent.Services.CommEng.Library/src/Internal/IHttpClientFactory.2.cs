/*
 * Creates HttpClient instances. This internal interface has the same name as the framework's
 * factory interface.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Internal;

internal interface IHttpClientFactory
{
    HttpClient Create();
}
