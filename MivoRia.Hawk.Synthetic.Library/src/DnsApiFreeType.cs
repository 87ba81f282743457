/*
 * Enumeration of three kinds with default int values 0, 1 and 2, in declaration order.
 */
namespace MivoRia.Hawk.Synthetic.Library
{
    public enum DnsApiFreeType
    {
        Flat,
        RecordList,
        ParsedMessageFields
    }
}
