namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// HTTP status codes of a WinHttp response (WinHttp.ReturnCode) that callers test by name.
    /// </summary>
    public enum WinHttpReturnCode : ushort
    {
        None = 0,
        Redirect_0300_MultipleChoices = 300,
        Redirect_0301_MovedPermanently = 301,
        Redirect_0302_Found = 302,
        Redirect_0303_SeeOther = 303,
        Redirect_0305_UseProxy = 305,
        Redirect_0307_TemporaryRedirect = 307,
        ClientError_FirstErrorValue = 400,
    }
}
