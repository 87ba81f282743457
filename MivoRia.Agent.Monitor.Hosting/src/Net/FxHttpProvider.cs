using System;

using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
    /// <summary>
    /// Provider implementation for Type 1 assemblies (i.e. referencing .NET Core/Framework).
    /// </summary>
    public class FxHttpProvider : IHttpServicesProvider
    {
        #region IHttpServices implementation
        /// <summary>
        /// Each call returns a new wrapper around its own HttpWebRequest, so request state is never
        /// shared between calls.
        /// </summary>
        public IWebRequest CreateWebRequest(Uri requestUrl) => new FxHttpWebRequestWrapper(requestUrl);
        public IWebRequest CreateWebRequest(string requestUrlString) => new FxHttpWebRequestWrapper(requestUrlString);
        #endregion
    }
}
