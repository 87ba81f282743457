#nullable enable
using System.Net;
using Newtonsoft.Json;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// An interface that encapsulates a factory object that creates <see cref="JsonConverter{IPAddress}"/> objects.
/// </summary>
internal interface IIPAddressJsonConverterFactory
{
    /// <summary>
    /// Creates an object that is suitable to convert objects to and from a JSON representation using the <see cref="IPAddress"/> type.
    /// </summary>
    /// <returns>
    /// An object that is used to convert a type hierarchy into a JSON representation.
    /// </returns>
    JsonConverter<IPAddress> Create();
}
