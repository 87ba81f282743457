/*
 * The enum has no [Flags] attribute, and DefaultDashboard (3) equals SLA | Overview, so each value
 * stands alone.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableLightCustomReportRequestDisplayDataViewTypeFlags {
        None = 0,
        SLA = 1,
        Overview = 2,
        DefaultDashboard = 3
    }
}
