namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// DNS resource-record type of a query (the RFC 1035 numbers).
    /// </summary>
    public enum AvailableDnsRecordType : ushort
    {
        A = 1,
    }
}
