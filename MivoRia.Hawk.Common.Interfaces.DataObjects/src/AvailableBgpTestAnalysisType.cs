namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the test analysis-type options that can be attributed to a bgp test.
/// </summary>
public enum AvailableBgpTestAnalysisType : byte
{
/// <summary>
/// Only member, so the zero default of any byte field reads as SubnetAnalysis.
/// </summary>
SubnetAnalysis = 0,
        // members the BackEndDataObjects code (022/084) uses
        BestPath = 1
    }
}
