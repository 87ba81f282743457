/*
 * Operating system types with explicit values. None, at 0, is the unset default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableOperatingSystemType {
        None = 0,
        Windows = 1,
        Linux = 2,
        Mac = 3,
        iPhone = 4,
        Android = 5
    }
}
