namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Backbone is zero and so is the default; Any is an ordinary value, not a flag combination.
    /// </summary>
    public enum AvailableSyntheticNetworkType : int
    {
        Backbone = 0,
        LastMile = 1,
        Wireless = 2,
        Private = 3,
        Enterprise = 4,
        PublicCloud = 5,
        Any = 6,
        Bgp = 7,
        WebPageTest = 8,
        EnterpriseLight = 9
    }
}
