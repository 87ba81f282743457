/*
 * Lists ClickHouse table subtypes with implicit values from None at zero, so inserting or
 * reordering members shifts later numbers.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum ClickHouseTableSubType
    {
        None,
        RumWebAjax,
        RumWebError,
        RumWebProduct,
        RumWebZone,
        SyntheticHttpHost,
        SyntheticHttpStackMap,
        SyntheticHttpZone,
        SyntheticPingStackMap
    }
}
