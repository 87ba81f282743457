/*
 * Names the node threshold types as explicit ids 0 to 3; 0, NodeAgainstTotalAverage, is the
 * default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableNodeThresholdType
    {
        NodeAgainstTotalAverage = 0,
        AverageAcrossNodes = 1,
        NodeAgainstNodeAverage = 2,
        // members the BackEndDataObjects code (022/084) uses
        NotUsed = 3
    }
}
