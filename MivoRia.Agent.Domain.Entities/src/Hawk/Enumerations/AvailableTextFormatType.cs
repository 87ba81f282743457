/*
 * Encodings a text value can be written in: plain text, hexadecimal or Base64.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableTextFormatType
    {
        Text = 0x00000000,
        Hex = 0x00000001,
        Base64 = 0x00000002,
    }
}
