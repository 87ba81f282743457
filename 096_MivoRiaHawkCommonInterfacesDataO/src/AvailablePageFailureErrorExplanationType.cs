/*
 * Three-value kind for a page-failure error explanation; the zero default is Unknown.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePageFailureErrorExplanationType
    {
        Unknown = 0,
        Node    = 1,
        Target  = 2,
    }
}
