namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    using System.Net.Http;

    /// <summary>
    /// Provides an interfaces that all http client factories must implement.
    /// </summary>
    internal interface IHttpClientFactory
    {
        /// <summary>
        /// Creates an HttpClient instance.
        /// </summary>
        /// <returns>A new instance HttpClient of existing instance of HttpClient with custom handlers.</returns>
        HttpClient Create();
    }
}
