/*
 * The two IP ECN bits: ECT(0) is 2 and ECT(1) is 1, listed out of numeric order, and CE is 3.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableIpEcn
    {
        NotEcn = 0,
        Ect0 = 2,
        Ect1 = 1,
        Ce = 3
    }
}
