/*
 * Time-part tokens numbered 0 to 6, from YYYY down to MSC.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum MacroKeywordTimeFormat
    {
        YYYY = 0,
        MM = 1,
        DD = 2,
        HH = 3,
        MI = 4,
        SS = 5,
        MSC = 6
    }
}
