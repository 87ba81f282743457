/*
 * Provides web requests by wrapping a Uri or a URL string in an FxHttpWebRequestWrapper.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
    public class FxHttpProvider : IHttpServicesProvider
    {
        public IWebRequest CreateWebRequest(Uri requestUrl)
                            => new FxHttpWebRequestWrapper(requestUrl);
        public IWebRequest CreateWebRequest(string requestUrlString)
                            => new FxHttpWebRequestWrapper(requestUrlString);
    }
}
