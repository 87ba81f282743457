namespace MivoRia.Common.Interfaces.Orchestra
{
    /// <summary>
    /// Extended version of IOrchestraReportData that assists downstream components
    /// with handling restricted cardinality with IP addresses. 
    /// </summary>
    public interface IOrchestraRestrictedIPData
    {
        /// <summary>
        /// Only shown members; the interface itself does not extend IOrchestraReportData.
        /// </summary>
        string AddressWithCidrBitsString { get; }
        bool IsIPv4 { get; }
        bool IsIPv6 { get; }
    }
}
