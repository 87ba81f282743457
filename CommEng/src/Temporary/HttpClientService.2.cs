/*
 * Defines an internal class with an empty parameterless constructor and no other members.
 */
using System.Net.Http;

namespace MivoRia.Agent.Services.CommEng.Internal.Temporary
{
    internal class HttpClientService
    {
        public HttpClientService()
        {
        }
    }
}
