/*
 * A plain enumeration with values 0 through 5. None is 0, the default value of the type.
 */
namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// WinHTTP Error Result
    /// </summary>
    public enum WinHttpRequestErrorResult
    {
        None = 0,

        ReceiveResponse = 1,

        QueryDateAvailable = 2,

        ReadData = 3,

        WriteData = 4,

        SendRequest = 5
    }
}
