/*
 * Contract types start at 1, so an unset field's 0 matches no member.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableLicenseContractType {
        Glimpse = 1,
        Enterprise = 2
    }
}
