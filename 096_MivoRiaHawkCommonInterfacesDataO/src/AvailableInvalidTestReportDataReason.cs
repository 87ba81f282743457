/*
 * Reason codes. Internal is 0, so an unset reason reads as Internal.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableInvalidTestReportDataReason {
        Internal = 0,
        ClientRequest = 1,
    }

}
