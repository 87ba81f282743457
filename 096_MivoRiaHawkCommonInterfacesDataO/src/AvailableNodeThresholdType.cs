/*
 * Threshold modes numbered by position, 0 to 2; reordering the members changes their values.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableNodeThresholdType {
        NodeAgainstTotalAverage,
        AverageAcrossNodes,
        NodeAgainstNodeAverage
    }
}
