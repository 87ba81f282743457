/*
 * Each value is taken from the same-named AvailableObjectType member, so an int cast between the
 * two enums keeps the level.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableLevelType {
        System = (int)AvailableObjectType.System,
        Reseller = (int)AvailableObjectType.Reseller,
        Client = (int)AvailableObjectType.Client,
        Division = (int)AvailableObjectType.Division
    }
}
