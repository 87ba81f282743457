/*
 * Base contract for test results: error code, name and settable total time, plus alert calls
 * taking a feeder alert group item that answer whether a response is allowed and give a response
 * time, possibly null.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    public interface ITestResultsData : IResultsData
    {
        bool CheckAlertResponseAllowed(FeederAlertGroupItem alertGroupItem);
        int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue);
        int ErrorCode { get; }
        string Name { get; }
        int TotalTimeMSec { get; set; }
    }
}
