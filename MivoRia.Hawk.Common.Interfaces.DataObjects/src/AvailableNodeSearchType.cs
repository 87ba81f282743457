namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// defines the node search type.
    /// </summary>
    public enum AvailableNodeSearchType
    {
        /// <summary>
        /// Node searches against all nodes (geo+isp)
        /// </summary>
        All,
        /// <summary>
        /// Node searches against geo only.
        /// </summary>
        Geo,

        /// <summary>
        /// Implicitly 2, after All=0 and Geo=1. It searches nodes by ISP.
        /// </summary>
        ISP
    }
}
