/*
 * Read-only view of dynamic config state: the encoded version bytes, a legacy JSON response string
 * and the binary response bytes.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Interfaces.Entities;

public interface IDynamicConfigState
{
    IReadOnlyList<byte> EncodedVersionInfoData { get; }

    string LegacyJsonResponseData { get; }

    IReadOnlyList<byte> BinaryResponseData { get; }
}
