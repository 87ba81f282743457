/*
 * Three redirect policy choices, numbered 0 through 2, not declared as flags.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public enum WinHttpOptionRedirectPolicy
    {
        Never = 0,
        DisallowHttpsToHttp = 1,
        Always = 2
    }
}
