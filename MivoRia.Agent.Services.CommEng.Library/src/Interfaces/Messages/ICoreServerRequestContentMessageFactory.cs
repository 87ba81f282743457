using MivoRia.Agent.Services.Messages.Interfaces.CommEng;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces.Messages;

/// <summary>
/// Creates request-content messages for the Core servers: the general request factory plus the
/// machine name and machine identity headers every Core request carries.
/// </summary>
public interface ICoreServerRequestContentMessageFactory
{
    IRequestContentMessage Create(Uri[] providerEndpoints,
        KeyValuePair<string, string>[][] providerEndpointHeaders,
        IReadOnlyList<IReadOnlyList<byte>> providerEndpointSendData);
}
