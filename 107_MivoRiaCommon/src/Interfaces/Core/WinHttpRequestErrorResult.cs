/*
 * Members are unnumbered, so None is 0 and SendRequest is 5.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public enum WinHttpRequestErrorResult
    {
        None,
        ReceiveResponse,
        QueryDateAvailable,
        ReadData,
        WriteData,
        SendRequest,
    }
}
