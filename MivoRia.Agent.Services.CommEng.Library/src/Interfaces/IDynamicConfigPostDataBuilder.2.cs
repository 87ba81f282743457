/*
 * Exposes the encoded post data bytes for a dynamic config request.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

public interface IDynamicConfigPostDataBuilder
{
    IReadOnlyList<byte> EncodedPostData { get; }
}
