using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Application-level error codes kept in a page metric's ErrorCode beside the WinHttp codes.
    /// ResourceValidationFailed marks a rejected first (login) request, the authorization failure code.
    /// </summary>
    public enum AvailableApplicationErrorCode : ushort
    {
        None = 0,
        ResourceValidationFailed = (ushort)WinHttpErrorCode.OtherAuthorizationFailure
    }
}
