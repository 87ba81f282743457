/*
 * Encodings for text values: plain, hexadecimal or Base64. Text is the default.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableTextFormatType
    {
        Text = 0,
        Hex = 1,
        Base64 = 2
    }
}
