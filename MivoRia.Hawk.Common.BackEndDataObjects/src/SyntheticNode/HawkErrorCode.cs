using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Error codes the back end sets on the final page metric when an HTTP-requests alert is
    /// treated as a page failure; they are the matching "Other" WinHttp error codes, so the
    /// metric's error classification applies to them.
    /// </summary>
    public enum HawkErrorCode : ushort
    {
        SyntheticTransaction_RequestsThresholdTriggered = (ushort)WinHttpErrorCode.OtherContentCountRequestsFailure,
        SyntheticTransaction_QuotaTriggered = (ushort)WinHttpErrorCode.OtherTooManyUrls,
    }
}
