/*
 * Desktop app probe error codes with explicit values 0–5; codes 1–3 reappear, offset by 35, as
 * statuses 36–38 in AvailableGlimpseLogServerFailureStatus.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableGlimpseEndpointDesktopAppErrorCode
    {
        None                          = 0,
        NprobeInputOutputError        = 1,
        NprobeStorageError            = 2,
        NprobeRequiredDataNotFoundError = 3,
        NprobeAuthenticationError     = 4,
        NprobeParsingError            = 5,
    }
}
