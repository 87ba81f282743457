/*
 * Post data formats; SyntheticNodeTestValidator bounds several fields to None through Csv.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableApiPostFormatType
    {
        None = 0,
        Json = 1,
        Xml = 2,
        Custom = 3,
        Csv = 4,
    }
}
