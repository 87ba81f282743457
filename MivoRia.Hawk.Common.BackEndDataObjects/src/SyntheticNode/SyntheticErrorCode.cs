using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Error codes the back end sets on a waterfall metric when an alert is treated as a page
    /// failure; they are the matching "Other" WinHttp error codes, so the metric's error
    /// classification applies to them.
    /// </summary>
    public enum SyntheticErrorCode : ushort
    {
        GeneralResponseContentMatch = (ushort)WinHttpErrorCode.OtherContentCompareFileFailure,
        GeneralResponseContentRegexMatch = (ushort)WinHttpErrorCode.OtherContentCompareRegexFailure,
        GeneralObjectSizeLimit = (ushort)WinHttpErrorCode.OtherContentSizeTestUrlFailure,
        GeneralResponseContentSizeLimit = (ushort)WinHttpErrorCode.OtherContentSizePageFailure,
        GeneralSyntheticAddressMismatch = (ushort)WinHttpErrorCode.OtherAddressFailure,
        GeneralResponseCodeMatch = (ushort)WinHttpErrorCode.OtherContentCompareHttpResponseCode,
        GeneralResponseHeadersMatch = (ushort)WinHttpErrorCode.OtherContentCompareHttpResponseHeaders,
        GeneralTransactionUrlMatch = (ushort)WinHttpErrorCode.OtherTransactionStepItemFailure,
    }
}
