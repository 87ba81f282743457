namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Numbers match AvailableMobileSimulateType for the same device names, for example Android=3
    /// and Nexus6=20. Declaration order is not numeric order, so always set new values explicitly.
    /// </summary>
    public enum AvailableMobilePlaybackSourceType
    {
        /// <summary>
        /// Har=0 has no counterpart in AvailableMobileSimulateType.
        /// </summary>
        Har = 0,
        /// <summary>
        /// Android
        /// </summary>
        Android = 3,
        /// <summary>
        /// iPhone
        /// </summary>
        IPhone = 4,
        /// <summary>
        /// IOS Simulator - Ipad 2 
        /// </summary>
        IPad2 = 5,
        /// <summary>
        /// Kindle fire
        /// </summary>
        KindleFire = 6,
        /// <summary>
        /// Galaxy tab
        /// </summary>
        GalaxyTab = 7,
        /// <summary>
        /// Iphone legacy - bulk deprecate
        /// </summary>
        IPhone5 = 8,
        /// <summary>
        /// Explicit value that breaks numeric order; it equals IPhone6s in
        /// AvailableMobileSimulateType.
        /// </summary>
        IPhone6s = 21,
        /// <summary>
        /// IOS Simulator - Ipad mini
        /// </summary>
        IPadMini = 9,
        /// <summary>
        /// Galaxy note
        /// </summary>
        GalaxyNote = 10,
        /// <summary>
        /// GalaxyS6, Nexus7 and Nexus6 keep the same numbers as in AvailableMobileSimulateType.
        /// </summary>
        GalaxyS6=22,
        /// <summary>
        /// Nexus7 is 11 and is declared before Nexus6, which is 20.
        /// </summary>
        Nexus7 = 11,
        /// <summary>
        /// Matches Nexus6=20 in AvailableMobileSimulateType.
        /// </summary>
        Nexus6 = 20,
        /// <summary>
        /// Nexus 4
        /// </summary>
        Nexus4 = 12,
    }
}
