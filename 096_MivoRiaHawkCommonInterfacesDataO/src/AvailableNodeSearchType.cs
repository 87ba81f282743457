/*
 * Node search modes. All is 0, so an unset value means All.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableNodeSearchType {
        All = 0,
        Geo = 1,
        ISP = 2
    }
}
