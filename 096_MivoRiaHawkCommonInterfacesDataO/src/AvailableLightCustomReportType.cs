/*
 * Two report types numbered by position: Synthetic is 0 and Glimpse is 1.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableLightCustomReportType {
        Synthetic,
        Glimpse
    }
}
