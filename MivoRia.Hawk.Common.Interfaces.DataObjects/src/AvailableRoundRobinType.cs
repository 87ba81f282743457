/*
 * Round-robin modes; Location, City and ISP take 0 to 2, the rest are explicit from 3 to 10, with
 * None at 7 rather than 0.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableRoundRobinType
    {
        Location,
        City,
        ISP,
        // members the BackEndDataObjects code (022/084) uses
        Disabled = 3,
        InternetServiceProvider = 4,
        LocationFacility = 5,
        NetworkSkip = 6,
        None = 7,
        Sequential = 8,
        SyntheticLocation = 9,
        Unknown = 10
    }
}
