namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// Backbone is zero and so is the default; Any is an ordinary value, not a flag combination.
    /// </summary>
    public enum AvailableSyntheticNetworkType : int
    {
        /// <summary>
        /// A node that has no network type from the core yet and runs nothing.
        /// </summary>
        OffLine = -1,
        Backbone = 0,
        LastMile = 1,
        Wireless = 2,
        Private = 3,
        Enterprise = 4,
        PublicCloud = 5,
        Any = 6,
        Bgp = 7,
        WebPageTest = 8,
        EnterpriseLight = 9,
        // used by the CommEng test query balancer (098); values not known from the tree
        BackboneTraceRoute = 10,
        CloudBackboneTraceRoute = 11,
        // node kinds TestEng's capacity managers and outage detection check (023); values not known from the tree
        NodeGroup = 12,
        VirtualMachineClusterNodeGroup = 13,
        EntGenA = 14,
        EnterpriseServers = 15,
        EnterpriseAgent = 16,
        Sc2012Consolidation = 17,
        Satellite = 18,
        FixedWireless = 19,
        Cellular = 20,
        // node kinds TestEng's (086) outage detection leaves off; values not known from the tree
        CloudSynthetic = 21, Gooners = 22, SatelliteNetwork = 23
    }
}
