namespace MivoRia.Agent.Services.CommEng.Internal.Temporary;

/// <summary>
/// Declares no members, so it holds neither state nor behaviour.
/// </summary>
internal class HttpClientService
{
}
