/*
 * Integration choices with explicit values. None, at 0, is what an unset field holds.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableIntegrationType {
        None = 0,
        AppDynamics = 1,
        DynatraceAppMon = 2
    }
}
