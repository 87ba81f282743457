/*
 * Byte-sized analysis kinds with one member, SubnetAnalysis, at 0.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableBgpTestAnalysisType : byte
    {
        SubnetAnalysis
    }
}
