#nullable enable
using Newtonsoft.Json;
using HttpMethod = System.Net.Http.HttpMethod;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// An interface that encapsulates a factory object that creates <see cref="JsonConverter{HttpMethod}"/> objects.
/// </summary>
internal interface IHttpMethodJsonConverterFactory
{
    /// <summary>
    /// Creates an object that is suitable to convert objects to and from a JSON representation using the <see cref="HttpMethod"/> type.
    /// </summary>
    /// <returns>
    /// An object that is used to convert a type hierarchy into a JSON representation.
    /// </returns>
    JsonConverter<HttpMethod> Create();
}
