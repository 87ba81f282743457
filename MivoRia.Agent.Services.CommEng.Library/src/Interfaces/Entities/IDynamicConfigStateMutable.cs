/*
 * Settable form of the dynamic config state. The JSON array processor casts the read-only state to
 * this type to store its legacy JSON.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Interfaces.Entities;

public interface IDynamicConfigStateMutable
{
    IReadOnlyList<byte> EncodedVersionInfoData { get; set; }

    string LegacyJsonResponseData { get; set; }

    IReadOnlyList<byte> BinaryResponseData { get; set; }
}
