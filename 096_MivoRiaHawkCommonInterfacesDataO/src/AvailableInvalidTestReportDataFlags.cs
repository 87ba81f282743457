/*
 * Declares two parallel enums whose members have identical values: None is 0 and
 * CleanupHardFailuresOnly is 1.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableInvalidTestReportDataFlags {
        None = 0,
        CleanupHardFailuresOnly = 1,
    }

    public enum AvailableInvalidTestReportDataFlagsBitwise {
        None = 0,
        CleanupHardFailuresOnly = 1,
    }

}
