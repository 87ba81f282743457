namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Implicit values from 0; append new members at the end.
    /// </summary>
    public enum AvailableRoundRobinType
    {
        Location,
        City,
        ISP,
        // members the BackEndDataObjects code (022/084) uses
        Disabled = 0,
        InternetServiceProvider = 1,
        LocationFacility = 2,
        NetworkSkip = 3,
        None = 4,
        Sequential = 5,
        SyntheticLocation = 6,
        Unknown = 7
    }
}
