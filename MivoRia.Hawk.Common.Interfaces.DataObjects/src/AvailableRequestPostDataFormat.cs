/*
 * Encoding of request post data: PlainText = 0, HEX = 1, Base64 = 2.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableRequestPostDataFormat
    {
        PlainText,
        HEX,
        Base64
    }
}
