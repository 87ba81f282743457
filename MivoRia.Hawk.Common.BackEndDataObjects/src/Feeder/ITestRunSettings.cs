/*
 * Run settings shared by tests: cross-level test flags, round-robin type and amount, run-minute
 * bit flags and a synthetic network type id, all settable.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public interface ITestRunSettings
    {
        int CrossLevelTestBitFlags { get; set; }
        byte RoundRobinAmount { get; set; }
        AvailableRoundRobinType RoundRobinType { get; set; }
        long RunMinuteBitFlags { get; set; }
        byte SyntheticNetworkTypeId { get; set; }
    }
}
